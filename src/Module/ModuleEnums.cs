using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Module
{
	// Module/Calp: if these lists are enumerated as below, they need to be tight-and-right.
	#region Common
	/// <summary>
	/// Common interrupt event masks.
	/// </summary>
	[Flags]
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonEventBits
	{
		/// <summary>
		/// Analog bus operation has completed.
		/// </summary>
		ABusComplete = 0x00000001,
		/// <summary>
		/// Slug Flash operation has completed.
		/// </summary>
		SlugFlashComplete = 0x00000002,
		/// <summary>
		/// High Speed Flash operation has completed.
		/// </summary>
		FlashComplete = 0x00000004,
		/// <summary>
		/// The user triggered a timer event.
		/// </summary>
		UserEvent = 0x00001000,
		/// <summary>
		/// Timer 1 has expired.
		/// </summary>
		Timer = 0x00002000,
		/// <summary>
		/// Timer 2 has expired.
		/// </summary>
		Timer2 = 0x00004000,
		/// <summary>
		/// Timer 3 has expired.
		/// </summary>
		Timer3 = 0x00008000,
		/// <summary>
		/// Timer 4 has expired.
		/// </summary>
		Timer4 = 0x00010000,

		/// <summary>
		/// One of the 10 cascade triggers has been received.
		/// </summary>
		Cascade = 0x00100000,
		/// <summary>
		/// Trigger pulse 4 has been received on the PXI ECL_TRIGGER or SYNC port configured as the trigger input.
		/// </summary>
		Trig4 = 0x04000000,
		/// <summary>
		/// Trigger pulse 3 has been received on the PXI ECL_TRIGGER or SYNC port configured as the trigger input.
		/// </summary>
		Trig3 = 0x08000000,
		/// <summary>
		/// Trigger pulse 2 has been received on the PXI ECL_TRIGGER or SYNC port configured as the trigger input.
		/// </summary>
		Trig2 = 0x10000000,
		/// <summary>
		/// Trigger pulse 1 has been received on the PXI ECL_TRIGGER or SYNC port configured as the trigger input.
		/// </summary>
		Trig1 = 0x20000000,


		/// <summary>
		/// One of the plug-in cards in the instrument have one of these four status fault indications:
		///
		///			Thermal Shutdown - indicates that the FPGA has deteted an overtemperature condition and disabled the RF output
		///			VCXO Unlocked - If this event is detected the module is running in open loop mode
		///			Calibration Data Corrupted - Indicates to the calibration manager during instrument startup
		///							that the calibration data is corrupted. A calibration can be successfully done
		///							because invalid reference values are detected.
		///							recommended that he user perform a self calibration and store the results.
		///			Unsettled - The hardware could not reach the programmed state in the allowed time (timeout)
		/// </summary>
		SlugError = 0x40000000,
		/// <summary>
		/// Error event.
		/// </summary>
		Error = -2147483648 // 0x80000000
	};
	
	/// <summary>
	/// Common error bit field.
	/// </summary>
	[Flags]
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonErrorBits
	{
		/// <summary>
		/// One of the plug-in cards have a flash error.
		/// </summary>
		SlugFlashError = 0x00000001,
		/// <summary>
		/// A high speed flash error has occurred.
		/// </summary>
		FlashError = 0x00000002,
		/// <summary>
		/// The high speed flash is currently being written.
		/// </summary>
		FlashLocked = 0x00000004,
		/// <summary>
		/// A backup EEProm error has occurred. Consider returning unit for service.
		/// </summary>
		Eeprom1Error = 0x00000010,
		/// <summary>
		/// A primary EEProm error has occurred. Consider returning unit for service.
		/// </summary>
		Eeprom2Error = 0x00000020,
	};

	/// <summary>
	/// Common command masks.
	/// </summary>
	[Flags]
	public enum Commands
	{
		/// <summary>
		/// User event command.
		/// </summary>
		UserEvent = -2147483648 // 0x80000000
	};

	/// <summary>
	/// Common carrier buffers.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum ComCarrBuf
	{
		/// <summary>
		/// Buffer indexes for the common carrier; each value selects one buffer, so existing values
		/// stay fixed.
		/// </summary>
		SlugFlash		= 0,
		/// <summary>
		/// Index 1, the high speed flash buffer, distinct from the plug-in slug flash buffer at 0.
		/// </summary>
		Flash			= 1,
		/// <summary>
		/// Index 2, used when flash reads go by DMA rather than through the Flash buffer.
		/// </summary>
		FlashRdDma		= 2,
		/// <summary>
		/// Index 3, the analog bus buffer.
		/// </summary>
		ABus			= 3,
		/// <summary>Flash readback buffer, the same buffer as Flash.</summary>
		FlashReadback	= Flash,
		/// <summary>Plug-in flash readback buffer, the same buffer as SlugFlash.</summary>
		PlugInReadback	= SlugFlash,
		/// <summary>Flash DMA read buffer, the same buffer as FlashRdDma.</summary>
		FlashDMA		= FlashRdDma
	};

	#endregion

	#region Bit Offsets
	#region Control Register
	/// <summary>
	/// Control Register bit offsets.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonControlBF
	{
		/// <summary>
		/// Green LED.
		/// </summary>
		LedGreen		= 0,
		/// <summary>
		/// Red LED.
		/// </summary>
		LedRed			= 1,
		/// <summary>
		/// Set to send signal to LEDs.
		/// </summary>
		LedStatus		= 2,
		/// <summary>
		/// Enable JTAG.
		/// </summary>
		JtagEnable		= 3
	};

	#endregion
	
	#region Command Register
	/// <summary>
	/// Command Register bit offsets.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonCommandBF
	{
		/// <summary>
		/// Trigger an ABus read.
		/// </summary>
		SlugRegRead		= 0,
		/// <summary>
		/// Increment a data common data address to the next entry.
		/// </summary>
		ABusNext		= 1, // Auto-incrementing addresss is used by common to control memory read
		/// <summary>
		/// Trigger an analog bus operation.
		/// </summary>
		ABusStart		= 2,
		/// <summary>
		/// Terminate an analog bus operation in progress.
		/// </summary>
		ABusAbort		= 3,
		/// <summary>
		/// Send.
		/// </summary>
		ABusCtrl		= 4,
		/// <summary>
		/// Halt the current command operation.
		/// </summary>
		CmdAbort		= 5,
		/// <summary>
		/// Trigger an interrupt with the User Event mask.
		/// </summary>
		UserEvent		= 6,
		/// <summary>
		/// Trigger a register read - slug 2?
		/// </summary>
		Slug2RegRead	= 7,	// Trigger a register read...
		/// <summary>
		/// Bit offset 8 in the command register, following the slug register reads at 0 and 7.
		/// </summary>
		ExtenderRegRead	= 8,
		/// <summary>
		/// Bit offset 9; slug register read triggers are spread over 0, 7 and 9, not kept adjacent.
		/// </summary>
		Slug3RegRead	= 9,
	};

	#endregion

	#region Status Register
	/// <summary>
	/// Status Register bit offsets.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonStatusBF
	{
		/// <summary>
		/// Status register bit offsets; each value is a field index, not a mask.
		/// </summary>
		SlugPresent		= 0,
		/// <summary>
		/// Bit 1, busy while the plug-in shadow registers are updating.
		/// </summary>
		SlugShadowBusy	= 1,
		/// <summary>
		/// Bit 2, busy during a slug flash operation; complete is reported by the SlugFlashComplete
		/// event bit.
		/// </summary>
		SlugFlashBusy	= 2,
		/// <summary>
		/// Bit 3, busy during a high speed flash operation.
		/// </summary>
		FlashBusy		= 3,
		/// <summary>
		/// Bit 4, busy while an analog bus operation runs, until ABusComplete fires.
		/// </summary>
		ABusBusy		= 4,
		/// <summary>
		/// Bit 5, set when thermal shutdown is asserted.
		/// </summary>
		ThermalShutdown	= 5,
	};

	#endregion
	
	#region Error Register
	/// <summary>
	/// Error Register bit offsets.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonErrorBF
	{
		/// <summary>
		/// Slug Flash error bit.
		/// </summary>
		SlugFlashError	= 0,
		/// <summary>
		/// Flash error bit.
		/// </summary>
		FlashError		= 1,
		/// <summary>
		/// Flash locked bit.
		/// </summary>
		FlashLocked		= 2,
		/// <summary>
		/// Bit offset 3 sits between FlashLocked and Eeprom1Error, so the EEProm bits stay at 4 and
		/// 5.
		/// </summary>
		BlazeError		= 3,
		/// <summary>
		/// EEProm 1 error bit.
		/// </summary>
		Eeprom1Error	= 4,
		/// <summary>
		/// EEProm 2 error bit.
		/// </summary>
		Eeprom2Error	= 5,
	};
	
	#endregion
	
	#region Event Register
	/// <summary>
	/// Event Register bit offsets.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonEventBF
	{
		/// <summary>
		/// Slug error event.
		/// </summary>
		SlugError		= 0,
		/// <summary>
		/// System error event.
		/// </summary>
		Error			= 1,
		/// <summary>
		/// Slug flash done.
		/// </summary>
		SlugFlashComplete= 2,
		/// <summary>
		/// Analog bus done.
		/// </summary>
		ABusComplete	= 3,
		/// <summary>
		/// Flash done.
		/// </summary>
		FlashComplete	= 4,
		/// <summary>
		/// User event.
		/// </summary>
		UserEvent		= 5,
		/// <summary>
		/// User timer.
		/// </summary>
		Timer			= 6,
		/// <summary>
		/// Timer 2.
		/// </summary>
		Timer2			= 7,
		/// <summary>
		/// Timer 3.
		/// </summary>
		Timer3			= 8,
		/// <summary>
		/// Timer 4.
		/// </summary>
		Timer4			= 9,

		/// <summary>
		/// Trigger 4 received.
		/// </summary>
		Trig4			= 10,
		/// <summary>
		/// Trigger 3 received.
		/// </summary>
		Trig3			= 11,
		/// <summary>
		/// Trigger 2 received.
		/// </summary>
		Trig2			= 12,
		/// <summary>
		/// Trigger 1 received.
		/// </summary>
		Trig1			= 13,
		/// <summary>
		/// Cascade trigger received.
		/// </summary>
		CascadeEvent	= 14
	};
	/// <summary>
	/// Cascade event register bit offsets. External trigger for syncronization.
	/// </summary>
	[Flags]
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonCascadeEventBits
	{
		/// <summary>
		/// External trigger 10.
		/// </summary>
		Trig10		= 0x02000000,
		/// <summary>
		/// External trigger 9.
		/// </summary>
		Trig9		= 0x01000000,
		/// <summary>
		/// External trigger 8.
		/// </summary>
		Trig8		= 0x00800000,
		/// <summary>
		/// External trigger 7.
		/// </summary>
		Trig7		= 0x00400000,
		/// <summary>
		/// External trigger 6.
		/// </summary>
		Trig6		= 0x00200000,
		/// <summary>
		/// External trigger 5.
		/// </summary>
		Trig5		= 0x00100000,
		/// <summary>
		/// External trigger 4.
		/// </summary>
		Trig4		= 0x00080000,
		/// <summary>
		/// External trigger 3.
		/// </summary>
		Trig3		= 0x00040000,
		/// <summary>
		/// External trigger 2.
		/// </summary>
		Trig2		= 0x00020000,
		/// <summary>
		/// External trigger 1.
		/// </summary>
		Trig1		= 0x00010000,
		/// <summary>
		/// Internal timer 4.
		/// </summary>
		Timer4		= 0x00000008,
		/// <summary>
		/// Internal timer 3.
		/// </summary>
		Timer3		= 0x00000004,
		/// <summary>
		/// Internal timer 2.
		/// </summary>
		Timer2		= 0x00000002,
		/// <summary>
		/// Internal timer 1.
		/// </summary>
		Timer1		= 0x00000001,
	};
	/// <summary>
	/// Cascade event register bit offsets. External trigger for syncronization.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonCascadeEventBF
	{
		/// <summary>
		/// External trigger 10.
		/// </summary>
		Trig10		= 0,
		/// <summary>
		/// External trigger 9.
		/// </summary>
		Trig9		= 1,
		/// <summary>
		/// External trigger 8.
		/// </summary>
		Trig8		= 2,
		/// <summary>
		/// External trigger 7.
		/// </summary>
		Trig7		= 3,
		/// <summary>
		/// External trigger 6.
		/// </summary>
		Trig6		= 4,
		/// <summary>
		/// External trigger 5.
		/// </summary>
		Trig5		= 5,
		/// <summary>
		/// External trigger 4.
		/// </summary>
		Trig4		= 6,
		/// <summary>
		/// External trigger 3.
		/// </summary>
		Trig3		= 7,
		/// <summary>
		/// External trigger 2.
		/// </summary>
		Trig2		= 8,
		/// <summary>
		/// External trigger 1.
		/// </summary>
		Trig1		= 9,
		/// <summary>
		/// Internal timer 4.
		/// </summary>
		Timer4		= 10,
		/// <summary>
		/// Internal timer 3.
		/// </summary>
		Timer3		= 11,
		/// <summary>
		/// Internal timer 2.
		/// </summary>
		Timer2		= 12,
		/// <summary>
		/// Internal timer 1.
		/// </summary>
		Timer1		= 13,
	};
	#endregion
	
	#region AnalogBus Registers
	/// <summary>
	/// ABus control register bit offsets.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonABusCntrlBF
	{
		/// <summary>
		/// ABus control field offsets; each value is a field index, not a bit mask.
		/// </summary>
		ADCPwrDown				= 0,
		/// <summary>
		/// Field 1 chooses the ADC.
		/// </summary>
		ADCSelection			= 1,
		/// <summary>
		/// Field 2 chooses the plug-in board.
		/// </summary>
		PluginSelection			= 2,
		/// <summary>
		/// Field 3 chooses the measured node on the selected plug-in.
		/// </summary>
		NodeSelection			= 3,
		/// <summary>
		/// Field 4 is the Select field.
		/// </summary>
		Select					= 4,
		/// <summary>
		/// Field 5 holds the sample count for the operation.
		/// </summary>
		SmplCount				= 5
	};
	
	/// <summary>
	/// Field offsets for the ABus sample period register.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonABusSmplPerBF
	{
		/// <summary>
		/// Field 0 is the summation count.
		/// </summary>
		SumCount	 			= 0,
		/// <summary>
		/// Field 1 is the period between samples.
		/// </summary>
		Period		 			= 1
	};
	#endregion

	#region Flash Data Registers
	/// <summary>
	/// Flash command register bit offsets.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonFlashCmdBF
	{
		/// <summary>
		/// Flash command.
		/// </summary>
		Cmd				= 0,
		/// <summary>
		/// Byte address for starting read or write.
		/// </summary>
		ByteAddr		= 1,
		/// <summary>
		/// Read destination as a DMA address.
		/// </summary>
		RdDestDMA		= 2,
		/// <summary>
		/// Not yet implemented.
		/// </summary>
		ExtendedAddr0	= 3,
		/// <summary>
		/// Not yet implemented.
		/// </summary>
		ExtendedAddr	= 4
	}

	/// <summary>
	/// Flash image register bit offsets.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonFlashImageBF
	{
		/// <summary>
		/// Flash image field offsets: field 0 reports whether the factory image is loaded.
		/// </summary>
		IsFactoryImage				= 0,
		/// <summary>
		/// Field 1 reports whether the application image is running in factory mode.
		/// </summary>
		IsApplicationRunningInFactory = 1,
		/// <summary>
		/// Field 2 is written to select the factory image.
		/// </summary>
		SelectFactoryImage			= 2
	}

	/// <summary>
	/// JTAG FPGA TCK register bit offsets.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonJtagTCKBF
	{
		/// <summary>
		/// Field 0 drives the TCK line, with ShiftDir at field 1 in the same register.
		/// </summary>
		TCK					= 0,
		/// <summary>
		/// Shift direction register.
		/// </summary>
		ShiftDir			= 1,
	}

	/// <summary>
	/// Module's inherent ID.
	/// </summary>
	public enum ModuleNameDeviceID
	{
		/// <summary>
		/// M0001A
		/// </summary>
		M0001A_MockModule = 0x1,
		/// <summary>
		/// Digitizer
		/// </summary>
		M9214A_Digitizer	= 0x123B,
		/// <summary>
		/// Wideband Digitizer
		/// </summary>
		M9218A_WidebandDigitizer	= 0x130A,
		/// <summary>
		/// Quad Downconverter
		/// </summary>
		M9362AD01_QuadDownConverter = 0x0805,
		/// <summary>
		/// Reference
		/// </summary>
		M9300A_Reference	= 0x1239,
		/// <summary>
		/// Reference
		/// </summary>
		M9043A_Reference	= 0x1341,

		/// <summary>
		/// Synthesizer
		/// </summary>
		M9301A_Synthesizer	= 0x1231,
		/// <summary>
		///  Synthesizer
		/// </summary>
		M9303A_Synthesizer	= 0x12F8,
		/// <summary>
		///  Digital Synthesizer
		/// </summary>
		M9305A_DigitalSynthesizer = 0x1289,
		/// <summary>
		/// A second device ID for the same model, so both 0x1289 and 0x12EF identify an M9305A.
		/// </summary>
		M9305A_DigitalSynthesizer2 = 0x12EF,
		/// <summary>
		/// Fracn
		/// </summary>
		M9306A_LOCleanup = 0x128A,
		/// <summary>
		/// Multiplier
		/// </summary>
		M9307A_FrequencyMultiplier = 0x128B,
		/// <summary>
		/// 0x12C3; the B model uses a different ID, 0x12E3.
		/// </summary>
		M9308A_Synthesizer	= 0x12C3,
		/// <summary>
		/// Synthesizer
		/// </summary>
		M9308B_Synthesizer	= 0x12E3,

		/// <summary>
		/// RF Output
		/// </summary>
		M9310A_RFOutput		= 0x1232,

		/// <summary>
		/// Donwconverter
		/// </summary>
		M9350A_DownConverter = 0x123A,

		/// <summary>
		/// Up Conditioner
		/// </summary>
		M9311A_Modulator	= 0x1233,
		/// <summary>
		/// Up Conditioner
		/// </summary>
		M9311B_Modulator	= 0x12E2,

		/// <summary>
		/// P-Series Source
		/// </summary>
		M9312A_SourceOutput	= 0x128C,

		/// <summary>
		/// M-Series Source
		/// </summary>
		M9314A_SourceOutput	= 0x12FF,

		/// <summary>
		/// 0x12E0, next to the M9311B at 0x12E2.
		/// </summary>
		M9319A_Modulator	= 0x12E0,

		/// <summary>
		/// Clock Generator
		/// </summary>
		M9304A_ClockGenerator	= 0x1290,
		
		/// <summary>
		/// Wideband Conditioner
		/// </summary>
		M9365A_WidebandDownConverter	= 0x12A0,

		/// <summary>
		/// Optical Transmitter plug-in module (mod# = 0x1298)
		/// </summary>
		M9403A_OpticalTransmitter = 0x1298,

		/// <summary>
		/// Optical Receiver plug-in module (mod# = 0x1299)
		/// </summary>
		M9404A_OpticalReceiver = 0x1299,

		/// <summary>
		/// Module IDs from 0x129A to 0x129D run on in sequence from the optical transmitter and
		/// receiver at 0x1298 and 0x1299.
		/// </summary>
		M9405A_Amplifier = 0x129A,
		/// <summary>
		/// 0x129B.
		/// </summary>
		M9406A_OpticalConverter = 0x129B,
		/// <summary>
		/// 0x129C.
		/// </summary>
		M9407A_QuadOpticalConverter = 0x129C,
		/// <summary>
		/// 0x129D.
		/// </summary>
		M9408A_DualReflectometer = 0x129D,
		
		/// <summary>
		/// Cornerstone development kit
		/// </summary> 
		CornerstoneDevKit = 0x1237,
		/// <summary>
		/// Cornerstone chassis
		/// </summary>
		[Obsolete("Please use 'Cornerstone_Module' instead")]
		Cornerstone		= 0x12A3,
		/// <summary>
		/// Same value as the obsolete Cornerstone member, so converting 0x12A3 to a string may
		/// yield either name; compare values, not names.
		/// </summary>
		Cornerstone_Module = 0x12A3,
		/// <summary>
		/// 0x12A4.
		/// </summary>
		TrussXdma2ch_Module = 0x12A4,
		/// <summary>
		/// 0x12A7.
		/// </summary>
		M9195A_DigitalStimulusResponse = 0x12A7,

		/// <summary>
		/// 0x1323; IDs are not ordered by model number.
		/// </summary>
		M9335A_AwgComms = 0x1323,
		/// <summary>
		/// 0x12AA.
		/// </summary>
		M9336A_AwgComms = 0x12AA,
		/// <summary>
		/// 0x12D5.
		/// </summary>
		M9169E_Attenuator = 0x12D5,
		/// <summary>
		/// 0x12DF.
		/// </summary>
		M9346A_Multiplier = 0x12DF,
		/// <summary>
		/// 0x12E4.
		/// </summary>
		M9451A_MeasurementAccelerationModule = 0x12E4,
		/// <summary>
		/// 0x12E6.
		/// </summary>
		M9xxxx_Module			= 0x12E6,
		/// <summary>
		/// 0x12F2, distinct from the M9218A wideband digitizer at 0x130A.
		/// </summary>
		M9212A_WidebandDigitizer = 0x12F2,
		/// <summary>
		/// 0x12F3.
		/// </summary>
		M9260A_AudioAnalyzer	= 0x12F3,

		/// <summary>
		/// The obsolete alias keeps the same value as Breckenridge_Module, so both names compare
		/// equal.
		/// </summary>
		[Obsolete("Please use 'Breckenridge_Module' instead")]
		Breckenridge			= 0x12F9,
		/// <summary>
		/// 0x12F9, the preferred name for this value.
		/// </summary>
		Breckenridge_Module		= 0x12F9,
		/// <summary>
		/// The obsolete M9161A name and M9111A share 0x12FB; the ID did not change with the model
		/// number.
		/// </summary>
		[Obsolete("Please use 'M9111A_SourceMeasurementUnit' instead (model # change)")]
		M9161A_SourceMeasurementUnit = 0x12FB,
		/// <summary>
		/// 0x12FB, the preferred name.
		/// </summary>
		M9111A_SourceMeasurementUnit = 0x12FB,
		/// <summary>
		/// 0x1302.
		/// </summary>
		M9460A_OpticalLink		= 0x1302,
		/// <summary>
		/// 0x130E.
		/// </summary>
		M9320A_Module			= 0x130E,

		/// <summary>
		/// Switch plug-in module (mod# = 0x123F)
		/// </summary> 
		M9155C_MicrowaveSwitch = 0x123F,

		/// <summary>
		/// IDs 0x1315 to 0x131A are consecutive.
		/// </summary>
		M9347A_DualDDS			= 0x1315,
		/// <summary>
		/// 0x1316.
		/// </summary>
		M9348A_IQModulator_6GHZ = 0x1316,
		/// <summary>
		/// 0x1317.
		/// </summary>
		M9349A_IQModulator_20GHz = 0x1317,
		/// <summary>
		/// 0x1318.
		/// </summary>
		M9317A_Upconverter_70GHz = 0x1318,
		/// <summary>
		/// 0x1319.
		/// </summary>
		RPM_DevKit				= 0x1319,
		/// <summary>
		/// 0x131A.
		/// </summary>
		RPM_Module				= 0x131A,
		/// <summary>
		/// 0x130B.
		/// </summary>
		M9379A_RFAmplifier		= 0x130B,
		/// <summary>
		/// 0x1320; the A model transmitter is 0x1298.
		/// </summary>
		M9403B_OXITransmitter	= 0x1320,
		/// <summary>
		/// 0x1321; the A model receiver is 0x1299.
		/// </summary>
		M9404B_OXIReceiver		= 0x1321,
		/// <summary>
		/// 0x1322.
		/// </summary>
		M9470A_Sidecar			= 0x1322,
		/// <summary>
		/// 0x132C; the A model is 0x128C.
		/// </summary>
		M9312B_SourceOutput		= 0x132C,
		/// <summary>
		/// 0x133B.
		/// </summary>
		M9410A_2SlotVectorTransceiver = 0x133B,
		/// <summary>
		/// 0x133C.
		/// </summary>
		M9411A_3SlotVectorTransceiver = 0x133C,
		/// <summary>
		/// 0x133F.
		/// </summary>
		M9339A_BasebandAwg		= 0x133F,
		/// <summary>
		/// 0x1344.
		/// </summary>
		M9323A_Amplifier		= 0x1344,
		/// <summary>
		/// 0x1345; the A model is 0x12FF.
		/// </summary>
		M9314B_SourceOutput		= 0x1345,

		/// <summary>
		/// The module ID, 0x1324, and the boot ID, 0x1325, differ for the same product, so both
		/// must be recognised.
		/// </summary>
		M980x_Module			= 0x1324,
		/// <summary>
		/// 0x1325, the boot ID.
		/// </summary>
		M980x_Boot				= 0x1325,

		/// <summary>
		/// 0x1349, paired with the boot ID 0x134A.
		/// </summary>
		M982x_Module			= 0x1349,
		/// <summary>
		/// 0x134A, the boot ID.
		/// </summary>
		M982x_Boot				= 0x134A,

		/// <summary>
		/// 0x6001, outside the 0x12xx and 0x13xx ranges used by most other entries.
		/// </summary>
		P9336A_Awg				= 0x6001,

		/// <summary>
		/// 0x6101.
		/// </summary>
		P50xx_Module			= 0x6101,
	};

	/// <summary>
	/// PlugIn IDs
	/// </summary>
	public enum BoardID_PlugIn
	{
		/// <summary>
		/// Zero is the value when no board ID matched; the other IDs are not contiguous or in
		/// order.
		/// </summary>
		BoardID_Not_Recognized	= 0,
		/// <summary>
		/// Synthesizer
		/// </summary>
		M9301A_Synthesizer		= 2,
		/// <summary>
		/// RF Output
		/// </summary>
		M9310A_RFOutput			= 3,
		/// <summary>
		/// Modulator
		/// </summary>
		M9311A_Modulator		= 5,
		/// <summary>
		/// Reference
		/// </summary>
		M9300A_Reference		= 6,
		/// <summary>
		/// Frac-N
		/// </summary>
		M9306A_LOCleanup		= 17,
		/// <summary>
		/// Frequency Multiplier
		/// </summary>
		M9307A_FrequencyMultiplier = 7,
		/// <summary>
		/// Up-converter
		/// </summary>
		M9311B_Modulator		= 18,
		/// <summary>
		/// Downconverter
		/// </summary>
		M9350A_DownConverter	= 8,
		/// <summary>
		/// Source Output
		/// </summary>
		M9312A_SourceOutput		= 19,
		/// <summary>
		/// Conditioner
		/// </summary>
		M9311B_Conditioner		= 10,
		/// <summary>
		/// Unused. Typo caught and corrected post-release. Duplicate of M9314A
		/// </summary>
		MXXXXX_UNUSED			= 16,
		/// <summary>
		/// Synthesizer
		/// </summary>
		M9308A_Synthesizer = 20,
	}
	
	/// <summary>
	/// Single-board FPGA model-type.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonFpgaModelTypes
	{
		/// <summary>
		/// GX model type.
		/// </summary>
		GX = 0x1,
		/// <summary>
		/// GT model type.
		/// </summary>
		GT = 0x2
	};

	#endregion

	#region general trigger register
	/// <summary>
	/// Synchronization control register bit offsets. Used to initiate hardware synchronization of LO.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonSyncCntrlBF
	{
		/// <summary>
		/// Sync port mask.
		/// </summary>
		SyncMask		= 0,
		/// <summary>
		/// Trigger sync port. Takes synchronization masks as an input.
		/// </summary>
		SyncIn			= 1,
		/// <summary>
		/// Inroduces a trigger into the sync port.
		/// </summary>
		SyncOut			= 2,
		/// <summary>
		/// Mask and Load or Mask Only behavior
		/// </summary>
		SyncMode		= 3
	};

	/// <summary>
	/// Trigger register bit offsets. Fundamental building block for all hardware triggers.
	/// </summary>
#pragma warning disable 1591
	[System.Reflection.Obfuscation(Exclude=true)]
#pragma warning restore 1591
	public enum CommonTrigBF
	{
		/// <summary>
		/// Defines the duration of the hardware trigger.
		/// </summary>
		Duration		= 0,
		/// <summary>
		/// Field 1, between Duration and Invert.
		/// </summary>
		Exp				= 1,

		/// <summary>
		/// Inverts trigger logic. Trigger starts on high if 'true' or low if 'false'.
		/// </summary>
		Invert			= 2,

		/// <summary>
		/// Selects leading edge (low-to-high) or trailing edge (high-to-low).
		/// </summary>
		EdgeNeg			= 3,

		/// <summary>
		/// Mode level. 'true' for level-sensitive modes.
		/// </summary>
		ModeLevel		= 4,

		/// <summary>
		/// Trigger output select. 'false' for PXIeTTL, 'true' for Sync.
		/// </summary>
		TrigOutSelect	= 5,

		/// <summary>
		/// Trigger output drive (actually this is drive enable). ECL port cannot be active low and all other ports will generate an internal interrupt event when changed.
		/// </summary>
		OutputDriveEnabled = 6,

		/// <summary>
		/// PXI trigger select
		/// </summary>
		PxiTrigSelect = 7,

		/// <summary>
		/// Timeout workaround. Some Keysight instruments have a bug where they will time out if they do not see a rising trigger edge on a falling trigger edge.
		/// </summary>
		TimeoutEnabled	= 8,

		/// <summary>
		/// Trigger direction 'out' if 'true'.
		/// </summary>
		DirectionOut	= 9,

		/// <summary>
		/// Field 10 selects 50 ohm input termination.
		/// </summary>
		TrigInTerm50Ohms = 10,
	};

	/// <summary>
	/// Trigger register bit offsets.
	/// </summary>
#pragma warning disable 1591
	[System.Reflection.Obfuscation(Exclude=true)]
#pragma warning restore 1591
	public enum CommonTrigDirectionTermBF
	{
		/// <summary>
		/// Trigger direction 'out' if 'true'.
		/// </summary>
		Trig10Dir		= 00,
		/// <summary>
		/// Direction bits run in reverse: Trig10 is bit 0 and Trig1 is bit 9.
		/// </summary>
		Trig9Dir		= 01,
		/// <summary>
		/// Bit 2.
		/// </summary>
		Trig8Dir		= 02,
		/// <summary>
		/// Bit 3.
		/// </summary>
		Trig7Dir		= 03,
		/// <summary>
		/// Bit 4.
		/// </summary>
		Trig6Dir		= 04,
		/// <summary>
		/// Bit 5.
		/// </summary>
		Trig5Dir		= 05,
		/// <summary>
		/// Bit 6.
		/// </summary>
		Trig4Dir		= 06,
		/// <summary>
		/// Bit 7.
		/// </summary>
		Trig3Dir		= 07,
		/// <summary>
		/// Bit 8; the leading zero has no effect on the value.
		/// </summary>
		Trig2Dir		= 08,
		/// <summary>
		/// Bit 9.
		/// </summary>
		Trig1Dir		= 09,

		/// <summary>
		/// Termination bits are held only for Trig2 and Trig1, at bits 10 and 11.
		/// </summary>
		Trig2TermIn50Ohms = 10,
		/// <summary>
		/// Bit 11.
		/// </summary>
		Trig1TermIn50Ohms = 11,

		/// <summary>
		/// Sync override bits at 12 and 13 apply to Trig1 and Trig2 only.
		/// </summary>
		Trig1SyncOverride = 12,
		/// <summary>
		/// Bit 13.
		/// </summary>
		Trig2SyncOverride = 13
	};

	/// <summary>
	/// Trigger threshold bit offsets.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonTrigThreshldBF
	{
		/// <summary>
		/// Buffer (?)
		/// </summary>
		Buf		= 0,
		/// <summary>
		/// Pulse or Data
		/// </summary>
		PDmode	= 1,
		/// <summary>
		/// Threshold value (from -255 to 255)
		/// </summary>
		N		= 2
	};
	#endregion

	#region allowable variable types for registers

	/// <summary>
	/// Registers allowed to be written as 12 bits.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum DAC12BF
	{
		/// <summary>
		/// Single field at offset 0 that covers the 12-bit value.
		/// </summary>
		DAC12Bit = 0,
	};

	/// <summary>
	/// Registers allowed to be written as 16 bits.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum DAC16BF
	{
		/// <summary>
		/// Single field at offset 0 that covers the 16-bit value.
		/// </summary>
		DAC16Bit = 0
	};

	/// <summary>
	/// Registers allowed to be written as 8 bits.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum DAC8BF
	{
		/// <summary>
		/// Single field at offset 0 that covers the 8-bit value.
		/// </summary>
		DAC8Bit = 0
	};

	/// <summary>
	/// Registers allowed to be written as up to 64 bits.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum All64BF
	{
		/// <summary>
		/// Single field at offset 0 that covers up to 64 bits.
		/// </summary>
		All64 = 0
	};

	#endregion
	
	#region PlugIn Flash registers

	/// <summary>
	/// Command register bit offsets for PlugIn flash operations.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonPluginFlashCmdBF
	{
		/// <summary>
		/// Plug-in flash command field 0.
		/// </summary>
		Cmd						= 0,
		/// <summary>
		/// Field 1 gives a word address, as an alternative to the byte address at field 2.
		/// </summary>
		WordAddr				= 1,
		/// <summary>
		/// Field 2 gives a byte address.
		/// </summary>
		ByteAddr				= 2
	};
	#endregion
	
	#region PlugIn FPGA Version

	/// <summary>
	/// FPGA version bit offsets for PlugIns.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonPluginFpgaVerBF
	{
		/// <summary>
		/// Plug-in version field 0 is the board ID, compared against BoardID_PlugIn.
		/// </summary>
		BoardID			= 0,
		/// <summary>
		/// Field 1 flags the factory image.
		/// </summary>
		FactoryImage	= 1,
		/// <summary>
		/// Fields 2 to 4 are major, minor and revision.
		/// </summary>
		Major			= 2,
		/// <summary>
		/// Field 3.
		/// </summary>
		Minor			= 3,
		/// <summary>
		/// Field 4.
		/// </summary>
		Rev				= 4
	};
	#endregion
	
	#region Version register for Carrier Slot IDs

	/// <summary>
	/// FPGA board version bit offsets for localized PlugIn FPGA version information.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CommonVersionSlotBF
	{
		/// <summary>
		/// Here version fields come first, at 0 to 2, with board ID and slot after them, unlike
		/// CommonPluginFpgaVerBF.
		/// </summary>
		Major			= 0,
		/// <summary>
		/// Field 1.
		/// </summary>
		Minor			= 1,
		/// <summary>
		/// Field 2.
		/// </summary>
		Rev				= 2,
		/// <summary>
		/// Field 3.
		/// </summary>
		BoardID			= 3,
		/// <summary>
		/// Field 4 identifies the carrier slot.
		/// </summary>
		Slot			= 4
	};
	#endregion
	#endregion

	/// <summary>
	///  A enumeration class that summarizes all the commonly used physical registers. 
	/// </summary>
	/// <remarks>Common registers include:
	/// -events and commands
	/// -notes on carriers and plug-ins
	/// -localized version information
	/// -general flash
	/// -unusual FPGA enumeration
	/// -analog bus commands
	/// -trigger, sync, and cascade control
	/// </remarks>
	[ComVisible(true)]
	[System.Reflection.Obfuscation(Exclude=true)]
	public interface ICoreModule : IModule, IInstrument
		{
		#region Common methods and properties

			/// <summary>
			/// The API session for this module.
			/// </summary>
			Keysight.ModularInstruments.Core.Utility.IApiSession ApiSession{get;}

		/// <summary>
		/// Most instruments only have one physical register interface at a time because it has just one BAR0.
		/// Theoretically, they could have more than one physical register interface if they were cascades,
		/// so to carry out any operation, the first thing done is to figure out which register interface is the one
		/// to use.
		/// </summary>
		Keysight.ModularInstruments.Core.Register.IRegDriver ActiveDriver{get;}

		/// <summary>
		/// Returns the device level (non-board specific) RegDriver.
		/// </summary>
		Keysight.ModularInstruments.Core.Register.IRegDriver RegDriver{get;}

		/// <summary>
		/// Returns the Physical RegDriver dependent upon the register.
		/// </summary>
		Keysight.ModularInstruments.Core.Register.IRegDriver[] RegDrivers{get;}

		/// <summary>
		/// Use this instead of <see cref="RecordingRole"/> outside of COM contexts.  More efficient.
		/// </summary>
		[ComVisible(false)]
		RecordingRole RecordingDriverRole{get;}

		/// <summary>
		/// This should not be called by any user.
		/// It's a place for recording registers, which implements interface IRecordingDriver.    
		/// </summary>
		/// <value></value>
		Keysight.ModularInstruments.Core.Recording.IRecordingDriver RecordingDriver{get;}

		/// <summary>
		/// This should not be called by any user.
		/// It's a place for recording registers, which implements interface IRecordingDriver.    
		/// </summary>
		/// <value></value>
		void CreateRecordingDriver(Keysight.ModularInstruments.Core.Recording.IRecordingDriver master);

		/// <summary>
		/// A place to tell a module to start or stop.
		/// It's a place for recording registers, which implements interface IRecordingControl.    
		/// </summary>
		/// <value></value>
		Keysight.ModularInstruments.Core.Recording.IRecordingControl RecordingControl{get;}

		/// <summary>
		/// This assumes only one register manager per module.
		/// </summary>
		Keysight.ModularInstruments.Core.Register.IRegManager RegManager{get;}
		/// <summary>
		/// Typed access to the common register map.
		/// </summary>
		CommonReg CommonReg { get; }

		/// <summary>
		/// One PXI session per region.
		/// </summary>
		Keysight.ModularInstruments.Common.IO.ISession[] PxiSessions{get;}
		/// <summary>
		/// The BAR0 session, used by ReadOffsetBAR0.
		/// </summary>
		Keysight.ModularInstruments.Common.IO.ISession PxiSessionBAR0{get;}

		/// <summary>
		/// Read from a specific offset location from Bar0 memory space (like Slot 1).
		/// (ex. read xx34 (specific chassis addess)).
		/// The driver has an option to do a NI-specific function call or a MemRd32.
		/// </summary>
		/// <param name="?">Some 4-Byte aligned location.</param>
		int ReadOffsetBAR0(int Offset);

		/// <summary>
		/// Read from a specific offset location from Bar1 memory space.
		/// (ex. read 234 (specific chassis addess)).
		/// The driver has an option to do a NI-specific function call or a MemRd32.
		/// </summary>
		/// <param name="?">Some 4-Byte aligned location.</param>
		int ReadOffsetBAR1(int Offset);

		/// <summary>
		/// Read register values.
		/// </summary>
		void RegRefresh(Keysight.ModularInstruments.Core.Register.IRegister[] regArray);
		/// <summary>
		/// Read register values.
		/// </summary>
		void RegRefresh(Keysight.ModularInstruments.Core.Register.IRegister[] regArray, int startIndex, int endIndex);

		/// <summary>
		/// Writes the registers to hardware; ForceApply writes them even when their values are
		/// unchanged.
		/// </summary>
		void RegApply(Keysight.ModularInstruments.Core.Register.IRegister[] regArray, bool ForceApply);
		/// <summary>
		/// Same as the overload without a driver, but goes through the given driver rather than the
		/// active one.
		/// </summary>
		void RegApply(Keysight.ModularInstruments.Core.Register.IRegDriver driver, Keysight.ModularInstruments.Core.Register.IRegister[] regArray, bool ForceApply);
		/// <summary>
		/// Applies only entries from startIndex to endIndex of regArray.
		/// </summary>
		void RegApply(Keysight.ModularInstruments.Core.Register.IRegister[] regArray, int startIndex, int endIndex, bool ForceApply);
		/// <summary>
		/// Range form of the overload that takes an explicit driver.
		/// </summary>
		void RegApply(Keysight.ModularInstruments.Core.Register.IRegDriver driver, Keysight.ModularInstruments.Core.Register.IRegister[] regArray, int startIndex, int endIndex, bool ForceApply);

		/// <summary>
		/// Called back by CobraIOV3.RfsaUtility and may be overriden in derived class and called after additional checks have been made.
		/// </summary>
		ModuleErrors ValidateModule(ModuleErrors ThrowExceptionOn);

		/// <summary>
		/// Called by CobraRFSA_x dll constructor and may be overriden in derived class and called after additional checks have been made.
		/// The derived class my want to do additional checks on whether bit file is an appropriate one.
		/// If derived class wants to check bit file, after Open PxiSession, can do Chassis.LoadBitFile() which will not cause
		/// FPGA configuration if the bit file was already loaded.
		/// ExceptionRaised would  
		/// </summary>
		ModuleErrors ValidateModule(Keysight.ModularInstruments.Core.Board.ICoreBoard PlugIn, ModuleErrors ThrowExceptionOn);

		/// <summary>
		/// Called by the DynaPoint framework during root module construction. Performs standard checks for module compatibility with the 
		/// current FPGA configuration. This method calls RunPowerOnTest once per module - not once per method call
		/// </summary>
		/// <param name="ThrowExceptionOn"></param>
		ModuleErrors ValidateFpgaSource(string SourceFile, ModuleErrors throwExceptionOn);

		#endregion Common methods and properties

		#region Child properties

		/// <summary> The device name. </summary>
		/// <value></value>
		string ModuleName{get;}

		/// <summary> The device model, e.g. M9502A.</summary>
		/// <value></value>
		string ModuleType {get;}

		/// <summary>
		/// The error log for this module
		/// </summary>
		Keysight.ModularInstruments.Core.Utility.IErrorLog ErrorLog {get;}

		/// <summary>
		/// The event-handling instance for this modulue.
		/// </summary>
		Keysight.ModularInstruments.Core.Events.ICoreEvents CoreEvents { get;}

		/// <summary>
		/// The ABus object for this module
		/// </summary>
		/// <value></value>
		Keysight.ModularInstruments.Core.ABus.IABusAccess ABus {get;}

		/// <summary> Get the Board for the specified index</summary>
		/// <value></value>
		Keysight.ModularInstruments.Core.Board.ICoreBoard GetBoard(int BoardIndex);

		/// <summary> Get the Board for the specified index</summary>
		/// <value></value>
		Keysight.ModularInstruments.Core.Board.ICoreBoard GetBoard(CoreBoardIndex BoardIndex);

		/// <summary> Returns true if and only if a PlugIn is present. </summary>
		/// <value></value>
		bool PlugInPresent{get;}

		/// <summary>
		/// True while register recording is active.
		/// </summary>
		bool IsRecording { get; }

		/// <summary>
		/// Completes setup; IsFinishedConstruction reports whether it succeeded.
		/// </summary>
		void FinishConstruction();

		/// <summary>True after successful module construction.</summary>
		bool IsFinishedConstruction { get; set;}

		/// <summary>
		/// Marks this module active or inactive.
		/// </summary>
		void SetActive(bool IsActive);

		#endregion Child Properties

		#region Field Calibration

			/// <summary>
			/// Settable, so the manager can be attached after construction.
			/// </summary>
			Keysight.ModularInstruments.Calibration.IFieldCalibrationManager FieldCalibrationManager {get; set;}

			/// <summary>
			/// Called for all Field calibration events, baaed on regsitration with the Instrument (root or child)
			/// </summary>
			void OnFieldCalibrationEvent(object Sender, Keysight.ModularInstruments.Calibration.FieldCalibrationEventArgs Args);

		#endregion Field Calibration
	}

	/// <summary> 
	/// A list of all the errors a module may have.
	/// </summary>
	[ComVisible(true)]
	[Flags]
	public enum ModuleErrors
	{
		/// <summary>
		/// Clear all errors. 
		/// </summary>
		/// <remarks> To clear an individual error, use:
		/// <code>ModuleErrors &= ~[fault to remove]</code></remarks>
		None = 0,
		/// <summary>
		/// User created module that does not match the plug-in that is in the carrier slot.
		/// </summary>
		DeviceIdCreatedModuleMismatch = 0x00000001,
		/// <summary>
		/// Plug-in is missing from carrier slot.
		/// </summary>
		PlugInNotPresent = 0x00000002,
		/// <summary>
		/// Carrier does not match module.
		/// </summary>
		PlugInCarrierMismatch = 0x00000004,
		/// <summary>
		/// FPGA on module is not programmed and configured.
		/// </summary>
		PlugInFpgaNotConfigured = 0x00000008,
		/// <summary>
		/// Flash non-volatile memory does not contain a bit file for the user module.
		/// </summary>
		InvalidBitFileInPlugInFlash = 0x00000010,
		/// <summary>
		/// FPGA on module is programmed with an inappropriate bit file. It must be the same bit file used to construct the user modle at runtime.
		/// </summary>
		InvalidBitFileForModule = 0x00000020,
		/// <summary>
		/// All supported error conditions: DeviceIdCreatedModuleMismatch, PlugInNotPresent, PlugInCarrierMismatch, 
		/// PlugInFpgaNotConfigured, InvalidBitFileInPlugInFlash, InvalidBitFileForModule
		/// </summary>
		All = 0x3F,
	};

	///<summary>Define boards WRT carrier or plugin</summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum CoreBoardIndex
	{
		/// <summary>Carrier</summary>
		Carrier = 0,
		/// <summary>PlugIn (PlugIn1)</summary>
		PlugIn = PlugIn1,
		/// <summary>PlugIn in primary slot</summary>
		PlugIn1 = 1,
		/// <summary>PlugIn2</summary>
		PlugIn2 = 2,
		/// <summary>PlugIn3</summary>
		PlugIn3 = 3
	};

	/// <summary>
	/// JTAG Registers
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public enum JtagReg
		{
		/// <summary>
		/// JTAG TCK register.
		/// </summary>
		JtagTCK			= 0

		///<summary>JTAG TMS register. NOTE current RegMap only supports BUILD-specific TMS registers.</summary>
		,JtagTMS			= 1

		/// <summary>
		/// JTAG TDI register.
		/// </summary>
		,JtagTDI			= 2

		/// <summary>
		/// JTAG TDO register.
		/// </summary>
		,JtagTDO			= 3
		/// <summary>First register written for a JTAG shift (TCK).</summary>
		,JtagWr_DataShift	= JtagTCK
		/// <summary>Last register written for a JTAG shift (TDI); TDO is only read.</summary>
		,JtagCmd			= JtagTDI
		};

	/// <summary>
	/// PXI IDs supported for checking PXI device ID.
	/// </summary>
	public enum DeviceIdType
	{
		/// <summary>
		/// PCI Device Id
		/// </summary>
		PciDeviceId,
		/// <summary>
		/// USX Product Id
		/// </summary>
		UsbProductId,
	}

	/// <summary>
	/// Where to put a BreakPoint, or write a trace in UpdateHwRegister, ApplyHwRegValsOnly.
	/// </summary>
	[Flags]
	public enum DebugTrigger
	{
		/// <summary>
		/// None
		/// </summary>
		Off = 0x0,
		/// <summary>
		/// In UpdateHwRegister
		/// </summary>
		At_Begin_UpdateRegVals = 0x1,
		/// <summary>
		/// ApplyHwRegValsOnly
		/// </summary>
		At_Begin_ApplyRegVals = 0x2,
		/// <summary>
		/// In UpdateHwRegister
		/// </summary>
		At_End_UpdateRegVals = 0x4,
		/// <summary>
		/// ApplyHwRegValsOnly
		/// </summary>
		At_End_ApplyRegVals = 0x8
	}

	/// <summary>
	/// Whether an instrument is a master or a slave for recording purposes.
	/// </summary>
	[ComVisible(false)]
	public enum RecordingRole
	{
		/// <summary>
		/// Recording is not active.
		/// </summary>
		Slave,
		
		/// <summary>
		/// Recording is active.
		/// </summary>
		Master
	};

}

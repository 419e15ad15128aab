namespace Keysight.ModularInstruments.Core.Fpga
{
	/// <summary>
	/// JTAG Port Lookup
	/// </summary>
	public enum JtagPortState
	{
		/// <summary>
		/// Jtag Port - Zero
		/// </summary>
		Zero	= 0,

		/// <summary>
		/// Jtag Port - One
		/// </summary>
		One,
	}

	/// <summary>
	///  Interface for accessing the JTAG port of a module
	/// </summary>
	public interface IJtagXsvfPort
	{
		/// <summary>
		/// Configure FPGA and open session to read data.
		/// </summary>
		void Open();

		/// <summary>
		/// Close session for reading and stop the configuration process.
		/// </summary>
		void Close();

		/// <summary>
		/// Set TCK port state - Zero or One
		/// </summary>
		void SetTck(JtagPortState PortState);

		/// <summary>
		/// Set TMS port state - Zero or One
		/// </summary>
		void SetTms(JtagPortState PortState);

		/// <summary>
		/// Set TDI port state - Zero or One
		/// </summary>
		void SetTdi(JtagPortState PortState);

		/// <summary>
		/// Causes a rising edge on the TCK port 
		/// </summary>
		void PulseClock();

		/// <summary>
		/// Get the bit from the TDO port 
		/// </summary>
		/// <returns>JtagPortState.Zero / JtagPortState.One is returned</returns>
		JtagPortState ReadTdoBit();

		/// <summary>
		/// Synchronously waits for specified time in microseconds
		/// </summary>
		void WaitTime(int Microseconds);
	}
}

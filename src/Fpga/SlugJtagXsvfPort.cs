/*
 * Implements IJtagXsvfPort by driving each JTAG line through its own bit field: SetTck writes
 * straight out, while SetTms and SetTdi only set Value. Open and Close must be paired, since Open
 * saves the PCIe register write delay and sets it to 0, and Close restores it.
 */
using System;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Module;

namespace Keysight.ModularInstruments.Core.Fpga
{
    /// <summary>
    /// JTAG port driven bit by bit through register bit fields.
    /// </summary>
    public class SlugJtagXsvfPort : IJtagXsvfPort
    {
        #region Private Data Members (m...)
		private readonly IBitField  mTckBF, mTmsBF, mTdiBF, mTdoBF;
        private readonly IBitField  mJtagFESelBF;
        double mWriteDelay;
        #endregion Private Data Members
		public SlugJtagXsvfPort(IBitField JtagFESelBF, IBitField TckBF, IBitField TmsBF, IBitField TdoBF, IBitField TdiBF)
		{
			mJtagFESelBF            = JtagFESelBF;
            mTckBF                  = TckBF;
			mTmsBF                  = TmsBF;
			mTdoBF                  = TdoBF;
			mTdiBF                  = TdiBF;
		}

        private SlugJtagXsvfPort()
        {
        }

		#region IJtagXsvfPort Members

		public void Open()
		{
            mWriteDelay = PCIeRegDriver.WriteDelay;
            PCIeRegDriver.WriteDelay = 0;
            // Open stages the select value and low TCK and TDI, then applies them; TMS is left as
            // it was.
            mJtagFESelBF.Value = 0x0002;
            mTckBF.Value = 0;
            mTdiBF.Value = 0;
            mJtagFESelBF.Apply(false);
            mTckBF.Apply(false);
            mTdiBF.Apply(false);
		}

		public void Close()
		{
            mJtagFESelBF.Value = 0x0000;
			mTckBF.Value = 0;
			mTmsBF.Value = 0;
			mTdiBF.Value = 0;
            mJtagFESelBF.Apply(false);
            mTckBF.Apply(false);
			mTmsBF.Apply(false);
			mTdiBF.Apply(false);
            PCIeRegDriver.WriteDelay = mWriteDelay;
		}

		public void SetTck(JtagPortState PortState)
		{
			mTckBF.Write((int)PortState);
		}

		public void SetTms(JtagPortState PortState)
		{
			// Only Value is set; unlike SetTck there is no Write or Apply.
			mTmsBF.Value = (int)PortState;
		}

		public void SetTdi(JtagPortState PortState)
		{
			mTdiBF.Value = (int)PortState;
		}

		public void PulseClock()
		{
			SetTck(JtagPortState.Zero);
			SetTck(JtagPortState.One);
		}

		public JtagPortState ReadTdoBit()
		{
			if (mTdoBF.Read() != 0)
				return JtagPortState.One;
			else
				return JtagPortState.Zero;
		}

        public void WaitTime(Int32 Microseconds)
        {
            // Pulses at least Microseconds times and until that many microseconds have passed;
            // only the time is capped, at 10 s. Example: 50 gives at least 50 pulses lasting at
            // least 50 µs.
            Int32 LoopCount = Microseconds;
            Microseconds = Math.Min(10000000, Microseconds);
            double ticks_to_wait = (System.Diagnostics.Stopwatch.Frequency * Microseconds)*(1e-6);
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            for (int i = 0; i < LoopCount || sw.ElapsedTicks < ticks_to_wait; i++)
            {
                PulseClock();
            }
            sw.Stop();
        }
        #endregion
    }
}

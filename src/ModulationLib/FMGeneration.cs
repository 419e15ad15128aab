/*
 * Builds FM baseband waveforms. Generate checks Depth (peak deviation in Hz) and Rate against
 * limits derived from MaxSampleRate, then picks a builder for the chosen shape. That builder fills
 * a phase waveform, either one period long or one common period long for dual-sine, and settles
 * SampleRate. Each builder's output is phase per hertz of deviation, so Generate multiplies it by
 * 2π·Depth and turns each sample into a cos/sin pair in InterleavedIQ. SampleRate is shared state:
 * the builders set it or leave it from their base helper, and Generate reads it afterwards for its
 * limit check. ValidWaveform is cleared on entry and set only at the very end.
 */
using System;
using System.Linq;

using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.ModulationLib
{
    /// <summary>
    /// This class contains the FM modulation generation functions
    /// </summary>
    sealed class FMGeneration : ModulationGenerator
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorLog">The error log handler</param>
        public FMGeneration(IErrorLog errorLog)
            : base("FM", InternalModulationTypes.FM, errorLog)
        {
        }

        #region Constants
        /// <summary>
        /// Lower bound for Rate and for the dual-sine Rate2; it also keeps 1.0 / Rate finite when
        /// the arb time is computed.
        /// </summary>
        const double MIN_FM_RATE = 1.0;
        /// <summary>
        /// Depth below zero is rejected. Zero deviation is allowed and gives a phase of zero
        /// everywhere, so every IQ pair starts as (1, 0) before normalization.
        /// </summary>
        const double MIN_FM_DEVIATION = 0.0;

        /// <summary>
        /// The maximum FM rate
        /// </summary>
        double MaxFmRate { get { return MaxSampleRate / 2.0; } }

        /// <summary>
        /// The maximum FM sine rate
        /// </summary>
        double MaxFmSinRate { get { return MaxFmRate; } }

        /// <summary>
        /// The maximum deviation for FM sinewave modulation functions
        /// </summary>
        double MaxDevSine { get { return MaxFmRate / 2.0; } }

        /// <summary>
        /// The maximum FM deviation
        /// </summary>
        double MAX_FM_DEVIATION { get { return MaxSampleRate / 8.0; } }

        /// <summary>
        /// The maximum rate for FM triangle modulation functions
        /// </summary>
        double MAX_FM_TRIANGLE_RATE { get { return MaxSampleRate / 8.0; } }

        /// <summary>
        /// The maximum deviation for FM triangle modulation functions
        /// </summary>
        double MAX_FM_TRIANGLE_DEVIATION { get { return MaxSampleRate / 8.0; } }

        /// <summary>
        /// The maximum rate for FM square wave modulation functions
        /// </summary>
        double MAX_FM_SQUARE_RATE { get { return MaxSampleRate / 16.0; } }

        /// <summary>
        /// The maximum deviation for FM square wave modulation functions
        /// </summary>
        double MAX_FM_SQUARE_DEVIATION { get { return MaxSampleRate / 8.0; } }

        /// <summary>
        /// The maximum rate for FM ramp modulation functions
        /// </summary>
        double MAX_FM_RAMP_RATE { get { return MaxSampleRate / 8.0; } }

        /// <summary>
        /// The maximum deviation for FM ramp modulation functions
        /// </summary>
        double MAX_FM_RAMP_DEVIATION { get { return MaxSampleRate / 8.0; } }
        #endregion

        /// <summary>
        /// Generate an FM modulation waveform
        /// </summary>
        /// <returns>True if successful</returns>
        public override bool Generate()
        {
            // Get the relevant modulation parameters
            double FMDeviation = this.Depth;
            // Cleared before any check, so a call that stops early leaves ValidWaveform false;
            // only the last step sets it back to true.
            base.ValidWaveform = false;

            // Check for valid FM deviation 
            if (FMDeviation < MIN_FM_DEVIATION || FMDeviation > MAX_FM_DEVIATION)
            {
                string message = string.Format("For FM, Depth (FM Deviation) must be " + "between {0} and {1} MHz.", MIN_FM_DEVIATION, MAX_FM_DEVIATION / 1e6);
                this.ErrorLog.ThrowException(new InvalidParameterException(message));
            }

            // Check for valid FM rate
            if (this.Rate < MIN_FM_RATE || this.Rate > MaxFmRate)
            {
                string message = string.Format("For FM, Rate must be at least {0} Hz and at most {1} MHz ", MIN_FM_RATE, MaxFmRate / 1e6);
                this.ErrorLog.ThrowException(new InvalidParameterException(message));
            }

            // One modulation period; the sine, triangle, square and ramp builders receive this
            // span as their arb length.
            double arbTime = 1.0 / this.Rate;
            // Smallest sample rate that is a whole multiple of Rate and at least 8 × (1 +
            // deviation), so one period holds an integer number of samples. Example: Rate 1 kHz
            // and deviation 10 kHz give ceil(10001 / 1000) = 11, so the rate is 8 × 11 × 1000 = 88
            // kHz.
            double minSampleRate = 8.0 * Math.Ceiling((1.0 + FMDeviation) / Rate) * Rate;

            double[] modulatingWaveform;
            // Fallbacks for the dual-sine case, a second-tone weight of 0.5 and a second-tone rate
            // of 10 kHz, handed to SearchParams below.
            double a1 = 0.5;
            double f2 = 10e3;

            switch (ModulatingWaveform)
            {
                case ModulatingWaveforms.Sinewave:
                    {
                        if (FMDeviation > MaxDevSine)
                        {
                            string message = string.Format("For FM with sine, Depth (FM Deviation) must less than {0} Hz.", MaxDevSine);
                            this.ErrorLog.ThrowException(new InvalidParameterException(message));
                        }
                        if (Rate > MaxFmSinRate)
                        {
                            string message = string.Format("For FM with sine, Rate must be less than {0} MHz", MaxFmSinRate / 1e6);
                            this.ErrorLog.ThrowException(new InvalidParameterException(message));
                        }
                        // Passes a π/2 phase offset and both sample-rate bounds. SampleRate is
                        // read after the switch, so it must reflect what this call chose.
                        CreateSine(this.Rate, (Math.PI / 2.0), arbTime, minSampleRate, MaxSampleRate, out modulatingWaveform);
                        // Divides by 2π·Rate so that, once Generate multiplies by 2π·deviation,
                        // the phase amplitude is deviation / Rate times the sine's amplitude.
                        // Example: deviation 5 kHz at Rate 1 kHz gives a peak phase of 5 rad for a
                        // unit sine.
                        double scaling = 1 / (2 * Math.PI * Rate);
                        for (uint i = 0; i < modulatingWaveform.Length; i++)
                        {
                            modulatingWaveform[i] = modulatingWaveform[i] * scaling;
                        }
                    }
                    break;

                case ModulatingWaveforms.DualSine:
                    {
                        // Optional second-tone amplitude and rate, with the local defaults passed
                        // in as the fallback values.
                        a1 = SearchParams(ModulationParameters.Amplitude2, a1);
                        f2 = SearchParams(ModulationParameters.Rate2, f2);

                        if (FMDeviation > MaxDevSine)
                        {
                            string message = string.Format("For FM with dual-sine, Depth (FM Deviation) must less than {0} Hz.", MaxDevSine);
                            this.ErrorLog.ThrowException(new InvalidParameterException(message));
                        }

                        if (Rate > MaxFmSinRate)
                        {
                            string message = string.Format("For FM with dual-sine, Rate must be less than {0} MHz", MaxFmSinRate / 1e6);
                            this.ErrorLog.ThrowException(new InvalidParameterException(message));
                        }

                        if (f2 < MIN_FM_RATE)
                        {
                            string message = string.Format("For FM with dual-sine, Rat2e must be at least {0} Hz ", MIN_FM_RATE);
                            this.ErrorLog.ThrowException(new InvalidParameterException(message));
                        }

                        if (f2 > MaxFmSinRate)
                        {

                            string message = string.Format("For FM with dual-sine, Rate2 must be less than {0} MHz", MaxFmSinRate / 1e6);
                            this.ErrorLog.ThrowException(new InvalidParameterException(message));
                        }

                        // Amplitude2 is a weight: CreateDualSineFM gives the first tone 1 − a1 and
                        // the second tone a1.
                        if (a1 < 0.0 || a1 > 1.0)
                        {

                            string message = string.Format("For FM with dual-sine, Amplitude2 must be  between 0 and 1");
                            this.ErrorLog.ThrowException(new InvalidParameterException(message));
                        }

                        double f1 = Math.Max(Rate, f2);
                        // Recomputed from the faster tone, so the rate is a whole multiple of it
                        // and at least 8 × (1 + deviation).
                        minSampleRate = 8.0 * Math.Ceiling((1.0 + FMDeviation) / f1) * f1;
                        // Low rates get extra oversampling: ×16 below 100 kHz, ×8 below 1 MHz, and
                        // no change above that. Example: Rate 1 kHz, Rate2 10 kHz and deviation 5
                        // kHz give 8 × ceil(5001 / 10000) × 10000 = 80 kHz, which becomes 1.28
                        // MHz.
                        if (minSampleRate < 100e3)
                        {
                            minSampleRate = minSampleRate * 16;
                        }
                        else if (minSampleRate < 1e6)
                        {
                            minSampleRate = minSampleRate * 8;
                        }
                        // Builds its own arb length from the common period of both tones instead
                        // of arbTime. It is not given MaxSampleRate, so only the check after the
                        // switch bounds the resulting SampleRate.
                        CreateDualSineFM(this.Rate, f2, a1, minSampleRate, out modulatingWaveform);
                    }
                    break;

                // Triangle rate and triangle deviation are both capped at MaxSampleRate / 8.
                case ModulatingWaveforms.Triangle:
                    if (Rate > MAX_FM_TRIANGLE_RATE)
                    {
                        string message = string.Format("For FM with triangle, Rate must be less than {0} MHz", MAX_FM_TRIANGLE_RATE / 1e6);
                        this.ErrorLog.ThrowException(new InvalidParameterException(message));
                    }

                    if (FMDeviation > MAX_FM_TRIANGLE_DEVIATION)
                    {
                        string message = string.Format("For FM with triangle wave, Depth (FM Deviation) must be less than {0} MHz.", MAX_FM_TRIANGLE_DEVIATION / 1e6);
                        this.ErrorLog.ThrowException(new InvalidParameterException(message));
                    }

                    CreateFMTriangleWave(this.Rate, arbTime, minSampleRate, MaxSampleRate, out modulatingWaveform);
                    break;

                // The square wave has the lowest rate cap, MaxSampleRate / 16, while its deviation
                // cap stays at / 8.
                case ModulatingWaveforms.Square:
                    if (FMDeviation > MAX_FM_SQUARE_DEVIATION)
                    {
                        string message = string.Format("For FM with square wave, Depth (FM Deviation) must be less than {0} MHz.", MAX_FM_SQUARE_DEVIATION / 1e6);
                        this.ErrorLog.ThrowException(new InvalidParameterException(message));
                    }

                    if (Rate > MAX_FM_SQUARE_RATE)
                    {
                        string message = string.Format("For FM with square wave, Rate must be less than {0} MHz  ", MAX_FM_SQUARE_RATE / 1e6);
                        this.ErrorLog.ThrowException(new InvalidParameterException(message));
                    }

                    CreateFMSquareWave(this.Rate, arbTime, minSampleRate, MaxSampleRate, out modulatingWaveform);

                    break;
                // Ramp up and ramp down share the same limits and the same builder; only the
                // trueForUp argument differs.
                case ModulatingWaveforms.RampUp:
                    if (FMDeviation > MAX_FM_RAMP_DEVIATION)
                    {
                        string message = string.Format("For FM with ramp, Depth (FM Deviation) must be less than {0} MHz.", MAX_FM_RAMP_DEVIATION / 1e6);
                        this.ErrorLog.ThrowException(new InvalidParameterException(message));
                    }

                    if (Rate > MAX_FM_RAMP_RATE)
                    {
                        string message = string.Format("For FM with ramp, Rate must be less than {0} MHz  ", MAX_FM_RAMP_RATE / 1e6);
                        this.ErrorLog.ThrowException(new InvalidParameterException(message));
                    }

                    CreateFMRampUp(this.Rate, arbTime, minSampleRate, MaxSampleRate, true, out modulatingWaveform);
                    break;

                case ModulatingWaveforms.RampDown:
                    if (FMDeviation > MAX_FM_RAMP_DEVIATION)
                    {
                        string message = string.Format("For FM with ramp, Depth (FM Deviation) must be less than {0} MHz.", MAX_FM_RAMP_DEVIATION / 1e6);
                        this.ErrorLog.ThrowException(new InvalidParameterException(message));
                    }

                    if (Rate > MAX_FM_RAMP_RATE)
                    {
                        string message = string.Format("For FM with ramp, Rate must be less than {0} MHz  ", MAX_FM_RAMP_RATE / 1e6);
                        this.ErrorLog.ThrowException(new InvalidParameterException(message));
                    }

                    // Passing false makes CreateFMRampUp negate its integration step, which gives
                    // the mirror-image ramp.
                    CreateFMRampUp(this.Rate, arbTime, minSampleRate, MaxSampleRate, false, out modulatingWaveform);
                    break;

                default:
                    // Unlike the parameter checks, an unsupported shape throws directly instead of
                    // going through ErrorLog.
                    throw new NotSupportedException("The modulating waveform is not supported for FM.");
            }

            // Check for valid sample rate
            if (SampleRate > MaxSampleRate)
            {
                // SampleRate here is the value the chosen builder settled on, not minSampleRate.
                string message = string.Format("For FM, computed sample rate was {0} MHz, which is greater " + "than the max {1} MHz. Reduce Rate(s), or decrease resolution on " + "Rate(s).", SampleRate / 1e6, MaxSampleRate / 1e6);
                this.ErrorLog.ThrowException(new InvalidParameterException(message));
            }

            // The sample count is checked after synthesis, so an oversize waveform has already
            // been allocated once by this point.
            if (modulatingWaveform.Length > MAX_NUM_SAMPLES)
            {
                string message = string.Format("For FM, computed number of samples was {0}e6, which is " + "greater than the max {1}e6 samples. Increase Rate(s), or " + "decrease resolution on Rate(s).", modulatingWaveform.Length / 1e6, ((double)MAX_NUM_SAMPLES) / 1e6);
                this.ErrorLog.ThrowException(new InvalidParameterException(message));
            }

            // Create the waveform
            this.InterleavedIQ = new double[2 * modulatingWaveform.Length];

            // Converts phase per hertz into radians: phase = sample × 2π × deviation.
            double dc = 2 * Math.PI * (double)FMDeviation;
            unsafe
            {
                fixed (double* pIQ = InterleavedIQ)
                {
                    double* pi = pIQ;
                    for (int i = 0; i < modulatingWaveform.Length; ++i)
                    {
                        double arg = modulatingWaveform[i] * dc;
                        *pi++ = Math.Cos(arg);
                        *pi++ = Math.Sin(arg);
                    }
                }
            }
            RMS = this.ComputeRmsAndNormalize();
            ScaleFactor = 0.5;
            EnsureWaveformSizeConformance();

            // Reached only when no branch above has exited; this is the single place that marks
            // the waveform valid.
            ValidWaveform = true;
            return true;
        }

        /// <summary>
        /// This function creates the dual sine waveform for FM
        /// </summary>
        /// <param name="Rate1">The first rate</param>
        /// <param name="Rate2">The second rate</param>
        /// <param name="AltAmp">The relative amplitude of the second tone</param>
        /// <param name="MinSampleRate">The minimum allowed sample rate</param>
        /// <param name="waveform">The dual sine waveform</param>
        /// <returns>TRUE for success</returns>
        unsafe public bool CreateDualSineFM(double Rate1, double Rate2, double AltAmp, double MinSampleRate, out double[] waveform)
        {
            // determine the arb time
            int[] p1 = PrimeFactors((int)Rate1);
            // Prime factors of the rates truncated to whole hertz; any fractional part is dropped
            // before the common period is found.
            int[] p2 = PrimeFactors((int)Rate2);
            // Holds the shared prime factors. Setting lenp[0] = 1 makes the later product equal 1
            // when the rates share no factor.
            int[] lenp = new int[Math.Max(p1.Length, p2.Length)];
            int n;
            int k = 0;
            int l = 0;
            lenp[0] = 1;
            for (n = 0; n < p1.Length; n++)
            {
                // Searches p2 for p1[n] starting at k, one slot past the last match, so each entry
                // of p2 is used at most once and repeated primes are matched by count. This
                // matching relies on both factor lists being in ascending order.
                int i = Array.IndexOf(p2, p1[n], k);
                if (i >= 0)
                {
                    lenp[l++] = p1[n];
                    k = i + 1;
                    // Stops once p2 is used up, since no further match is possible.
                    if (k >= p2.Length)
                    {
                        break;
                    }
                }
            }
            // The product of the matched factors is the greatest common divisor. Example: 1000 =
            // 2³·5³ and 10000 = 2⁴·5⁴ share 2³·5³, so gcd = 1000.
            double gcd = lenp[0];
            for (n = 1; n < l; n++)
            {
                gcd *= lenp[n];
            }
            // 1 / gcd is the shortest span that holds a whole number of periods of both tones. In
            // the example it is 1 ms: 1 cycle of 1 kHz and 10 cycles of 10 kHz.
            double arbTime = 1.0 / gcd;
            // Starts at 8 samples per common period, then rises to the smallest multiple of gcd
            // that reaches MinSampleRate. Example: ceil(1.28e6 × 0.001) / 0.001 = 1.28 MHz, which
            // gives an integer sample count of 1280.
            SampleRate = 8 / arbTime;
            if (SampleRate < MinSampleRate)
            {
                SampleRate = Math.Ceiling(MinSampleRate * arbTime) / arbTime;
            }

            int arbSize = (int)Math.Round(arbTime * SampleRate);
            // Time is centred on zero and runs from −arbTime / 2.
            double tstart = (-1 * arbTime) / 2.0;

            double dt = 1.0 / SampleRate;

            // compute the waveform
            double w1 = 2 * Math.PI * Rate1;
            double w2 = 2 * Math.PI * Rate2;
            // The coefficients are integrals of the weighted sines: the sample's derivative is (1
            // − AltAmp)·sin(w1 t) + AltAmp·sin(w2 t), whose peak is at most 1. Generate's
            // 2π·deviation factor therefore keeps the instantaneous frequency offset within
            // ±deviation.
            double a1 = (-1 * (1 - AltAmp) / Rate1) / 2 / Math.PI;
            double a2 = (AltAmp / Rate2) / 2 / Math.PI;
            double t = tstart;
            waveform = new double[arbSize];
            fixed (double* pmod = waveform)
            {
                double* pm = pmod;
                for (uint i = 0; i < arbSize; i++)
                {
                    *pm++ = (a1 * Math.Cos(w1 * t)) - (a2 * Math.Cos(w2 * t));
                    t = t + dt;
                }
            }
            return true;
        }

        /// <summary>
        /// This function creates a FM triangle wave.
        /// </summary>
        /// <param name="rate">The triangle function frequency</param>
        /// <param name="arbTime">The duration of the arb waveform (sec)</param>
        /// <param name="minSampleRate">The minimum allowed sample rate</param>
        /// <param name="maxSampleRate">The maximum allowed sample rate</param>
        /// <param name="waveform">The normalized FM triangle wave</param>
        /// <returns>TRUE for success</returns>
        public bool CreateFMTriangleWave(double rate, double arbTime, double minSampleRate, double maxSampleRate, out double[] waveform)
        {
            // Aims for 128 samples per period, then clamps into [minSampleRate, maxSampleRate]
            // while staying a whole multiple of rate. If the two bounds conflict, the upper one
            // wins. Example: rate 1 kHz with a minimum of 88 kHz gives 128 kHz.
            SampleRate = 128 * rate;
            if (SampleRate < minSampleRate)
            {
                SampleRate = Math.Ceiling(minSampleRate / rate) * rate;
            }

            if (SampleRate > maxSampleRate)
            {
                SampleRate = Math.Floor(maxSampleRate / rate) * rate;
            }

            int arbSize = (int)Math.Round(arbTime * SampleRate);
            double tstart = (-1 * arbTime) / 2.0;
            double dt = 1.0 / SampleRate;

            double t = tstart;
            waveform = new double[arbSize];

            unsafe
            {
                fixed (double* pmod = waveform)
                {
                    double* pm = pmod;
                    int i = 0;
                    // First half (t ≤ 0): the derivative 1 + 4·rate·t rises from −1 at −T/2 to +1
                    // at 0, where T = 1/rate, and each sample is its integral. The switch point
                    // follows the accumulated t, not an index count.
                    while (t <= 0)
                    {
                        *pm++ = t + 2.0 * t * t * rate;
                        t += dt;
                        i++;
                    }
                    // Second half: the derivative 1 − 4·rate·t falls back to −1, so frequency
                    // traces a triangle. Phase is 0 at −T/2, at 0 and at T/2 (for example −T/2 +
                    // 2·rate·T²/4 = 0), so repeated periods join without a step.
                    for (; i < arbSize; i++)
                    {
                        *pm++ = t - 2.0 * t * t * rate;
                        t += dt;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// This function creates a FM square wave.
        /// </summary>
        /// <param name="rate">The square wave frequency</param>
        /// <param name="arbTime">The duration of the arb waveform</param>
        /// <param name="minSampleRate">The minimum allowed sample rate</param>
        /// <param name="maxSampleRate">The maximum allowed sample rate</param>
        /// <param name="waveform">The FM square wave</param>
        /// <returns>TRUE for success</returns>
        public bool CreateFMSquareWave(double rate, double arbTime, double minSampleRate, double maxSampleRate, out double[] waveform)
        {
            // The base helper supplies the square frequency shape; the SampleRate it leaves is
            // read next to get dt.
            CreateSquareWave(rate, arbTime, minSampleRate, maxSampleRate, out waveform);
            double integrator = 0;
            double dt = 1.0 / SampleRate;
            unsafe
            {
                fixed (double* pfm = waveform)
                {
                    double* pf = pfm;
                    for (int index = 0; index < waveform.Length; index++)
                    {
                        // Running sum times dt integrates frequency into phase (rectangle rule),
                        // which turns a piecewise-constant wave into a piecewise-linear phase with
                        // the per-hertz units Generate expects.
                        integrator = integrator + (*pf) * dt;
                        *pf = integrator;
                        pf++;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// This function creates a FM ramp up or ramp down waveform
        /// </summary>
        /// <param name="rate">The ramp frequency</param>
        /// <param name="arbTime">The duration of the ramp waveform</param>
        /// <param name="minSampleRate">The minimum allowed sample rate</param>
        /// <param name="maxSampleRate">The maximum allowed sample rate</param>
        /// <param name="trueForUp">True for ramp up, false for ramp down</param>
        /// <param name="waveform">The FM ramp waveform</param>
        /// <returns>TRUE for success</returns>
        public bool CreateFMRampUp(double rate, double arbTime, double minSampleRate, double maxSampleRate, bool trueForUp, out double[] waveform)
        {
            // The base helper supplies the ramp frequency shape; the SampleRate it leaves sets dt.
            CreateRampUp(rate, arbTime, minSampleRate, maxSampleRate, out waveform);
            double integrator = 0;
            double dt = 1.0 / SampleRate;
            if (!trueForUp)
                dt = -dt;   // RampDown
            unsafe
            {
                fixed (double* pfm = waveform)
                {
                    double* pf = pfm;
                    for (int index = 0; index < waveform.Length; index++)
                    {
                        // Integrates frequency into phase in the same way as the square-wave
                        // builder.
                        integrator = integrator + (*pf) * dt;
                        *pf = integrator;
                        pf++;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// This function creates a FM ramp up waveform
        /// </summary>
        /// <param name="rate">The ramp frequency</param>
        /// <param name="arbTime">The duration of the ramp waveform</param>
        /// <param name="minSampleRate">The minimum allowed sample rate</param>
        /// <param name="maxSampleRate">The maximum allowed sample rate</param>
        /// <param name="waveform">The FM ramp up waveform</param>
        /// <returns>TRUE for success</returns>
        public bool CreateFMRampUpNoFilter(double rate, double arbTime, double minSampleRate, double maxSampleRate, out double[] waveform)
        {
            // Aims for 200 samples per period. Unlike the triangle builder, the lower clamp uses
            // minSampleRate as is, so SampleRate need not be a multiple of rate and arbSize is
            // rounded.
            const double sr2 = 200.0;

            // Create the sample rate
            SampleRate = sr2 * rate;
            if (SampleRate < minSampleRate)
            {
                SampleRate = minSampleRate;
            }
            if (SampleRate > maxSampleRate)
            {
                SampleRate = Math.Floor(maxSampleRate / rate) * rate;
            }

            // Synthesize the arb waveform, rate is in Hz
            int arbSize = (int)Math.Round(arbTime * SampleRate);
            waveform = new double[arbSize];
            double tstart = (-1 * arbTime) / 2.0;
            double dt = 1.0 / SampleRate;

            double t = tstart;
            // rate·t² − 0.25/rate has derivative 2·rate·t, a linear frequency ramp from −1 to +1
            // over t in [−T/2, T/2]. The offset makes the phase 0 at both ends, because rate·T²/4
            // = 0.25/rate.
            double dc = .25 / rate;
            unsafe
            {
                fixed (double* pmod = waveform)
                {
                    double* pm = pmod;
                    for (int i = 0; i < arbSize; i++)
                    {
                        *pm++ = rate * t * t - dc;
                        t += dt;
                    }
                }
            }

            return true;
        }
    }
}

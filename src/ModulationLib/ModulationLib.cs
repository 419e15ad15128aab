namespace Keysight.ModularInstruments.Core.ModulationLib
{
    using System;
    using System.Drawing.Design;
    using System.Linq;
    using System.Xml.Serialization;

    using Keysight.ModularInstruments.Core.Utility;
    using Keysight.ModularInstruments.Source;

    /// <summary>
    /// Multitone generator
    /// </summary>
    internal sealed class MultitoneGenerator : ModulationGenerator
    {
        /// <summary>
        /// Minimum spacing between tones in Hz.
        /// </summary>
        private const double MIN_TONE_SPACING = 100.0d;

        /// <summary>
        /// minimum number of tones.
        /// </summary>
        private const int MIN_NUMBER_OF_TONES = 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultitoneGenerator"/> class.
        /// </summary>
        /// <param name="errorLog">
        /// Error Log for the device
        /// </param>
        public MultitoneGenerator(IErrorLog errorLog)
            : base("Multitone", InternalModulationTypes.MultiTone, errorLog)
        {
        }

        /// <summary>
        /// Gets the maximum frequency of the highest tone in Hz.
        /// </summary>
        private double MAX_FREQ_FOR_HIGHEST_TONE
        {
            get { return this.MaxSampleRate / 2; }
        }

        #region Methods

        /// <summary>
        /// Computes the modulation.
        /// </summary>
        /// <returns>
        /// True for success.
        /// </returns>
        public unsafe override bool Generate()
        {
            // Generates, sets Samplerate, InterleavedIQ, and Markers, if any
            double tone_spacing = this.Rate;  ////Rate is spacing

            this.ValidWaveform = false;

            if (tone_spacing < MIN_TONE_SPACING)
            {
                var msg = string.Format(
                    "Multitone spacing must be at least {0} Hz and at most {1} MHz ",
                    MIN_TONE_SPACING,
                    this.MaxSampleRate / 1e6);
                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            int number_of_tones = (int)this.SearchParams(ModulationParameters.NumberOfTones, /* default = */ (int)4);

            if (number_of_tones < MIN_NUMBER_OF_TONES)
            {
                var msg = string.Format("Multitone: number of tones must be at least {0}.", MIN_NUMBER_OF_TONES);
                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            // The tones are centered on 0 Hz, so the outermost tone sits at half the total span.
            // For example, 4 tones at 1 kHz spacing reach ±1.5 kHz.
            double max_freq = tone_spacing * (number_of_tones - 1) / 2;

            if (max_freq > this.MAX_FREQ_FOR_HIGHEST_TONE)
            {
                var msg = string.Format(
                    "Multitone: at this spacing, number of tones must be less than {0}.",
                    (number_of_tones - (2 * Math.Ceiling((max_freq - this.MAX_FREQ_FOR_HIGHEST_TONE) / tone_spacing))));
                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            // Once the check above passes, this condition can never be true; the message also
            // reports SampleRate before it has been computed here.
            if ((max_freq * 2) > this.MaxSampleRate)
            {
                var msg = string.Format(
                    "Multitone: computed sample rate was {0} MHz, " + 
                    "which is greater than max of {1} MHz. " +
                    "Reduce spacing or number of tones.",
                    this.SampleRate / 1e6,
                    this.MaxSampleRate / 1e6);

                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            // initial guess, we need to zero pad to satisfy the sample rate.
            // min num samples so that phases like 00000...ph . fph . ph...
            //           can invert and cancel.
            double num_periods_side_band = 1 / this.Rate;

            // Instead of 2 periods on each side, we try to achieve the minimum sample rate
            // that the DC Block can resolve. We can do this find the numSamples
            // so that SampleRate < maxRate. To do this, let:
            //      numSample = N * Fj / gcd(Fs,Fj), for some N.
            //      Fs = 4*w2
            //      Fj = Rate
            // where, w2 is the tone (couple) at max frequency.
            //        Fs is sample rate.
            //        Fj is the offset or spacing (jump) between tones.
            this.SampleRate = 4 * max_freq;
            if (this.SampleRate > this.MaxSampleRate)
            {
                this.SampleRate = this.MaxSampleRate;   
                // When the rate is clamped, the duration is stretched to a common period of both
                // rates so the record still holds whole tone cycles at the reduced sample rate.
                double common_prod = this.ComputeCommonProduct(this.SampleRate, this.Rate);
                num_periods_side_band = Math.Max(1 / common_prod, num_periods_side_band);
            }

            // With an even tone count, every tone lies on an odd multiple of half the spacing, so
            // the record is doubled to cover a full cycle of 2/Rate.
            if ((number_of_tones & 0x1) == 0)
            {
                num_periods_side_band *= 2;
            }

            int num_samples = (int)Math.Round(num_periods_side_band * this.SampleRate);
            if (num_samples > MAX_NUM_SAMPLES)
            {
                var msg = string.Format(
                    "Multitone: computed number of samples was {0}e6, " + 
                    "which is greater than max {1}e6 samples. " +
                    "Reduce spacing or number of tones.",
                    num_samples / 1e6,
                    MAX_NUM_SAMPLES / 1e6);

                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            this.InterleavedIQ = new double[2 * num_samples];

            int tone_index;
            double first_tone = -1 * max_freq;
            // Time runs symmetrically about 0, from -T/2 to T/2.
            double start_time = -1 * num_periods_side_band / 2;
            double dt = 1.0f / this.SampleRate;

            //// default for up to number of tones == 16.
            double[] phase = new double[]
                {   5.3451853757, 3.5220993861, 5.8409047730, 4.3772891185, 
                    3.6617836295, 5.1232917787, 5.5230072502, 6.2135149363,
                    0.0032821812, 5.4377110393, 3.8488686407, 6.2200405873, 
                    3.3155116586, 3.0129342884, 5.0350155010, 1.431579386,
                };
            // Fixed phases spread the tone peaks apart to limit the crest factor; above 16 tones,
            // seeded random phases keep the output the same on every run.
            if (number_of_tones > phase.Length)
            {
                phase = new double[number_of_tones];
                var pr = new Random(12345678); // fixed seed gives repeatable phase
                for (tone_index = 0; tone_index < phase.Length; tone_index++)
                {
                    phase[tone_index] = 2 * Math.PI * pr.NextDouble(); // uniformly distributed 0 to 2 Pi
                }
            }

            fixed (double* pIQ = this.InterleavedIQ)
            {
                // Each tone is added into the buffer in place, which relies on the new array
                // starting at zero.
                for (tone_index = 0; tone_index < number_of_tones; tone_index++)
                {
                    double tone_frequency = first_tone + (tone_index * tone_spacing);
                    double w = 2 * Math.PI * tone_frequency;
                    double t = start_time;
                    double phi = phase[tone_index];

                    double* p = pIQ;
                    for (int sample_index = 0; sample_index < num_samples; ++sample_index)
                    {
                        double angle = (t * w) + phi;
                        *p++ += Math.Cos(angle);
                        *p++ += Math.Sin(angle);
                        t += dt;
                    }
                }
            }

            this.RMS = this.ComputeRmsAndNormalize(0, 0);
            // The scale factor is set after normalization, and the peak is backed off to 0.8.
            this.ScaleFactor = 0.8;

            this.EnsureWaveformSizeConformance();

            this.ValidWaveform = true;
            return true;
        }
        #endregion Methods
    }



    /// <summary>
    /// PM generator. See Help file for theory of the generator.
    /// </summary>
    internal sealed class PMGenerator : ModulationGenerator
    {
        /// <summary>
        /// Minimum PM rate in Hertz.
        /// 2 is the minimum but this is limited by Rate2 or RampWidth 
        /// - any value less ramps have undesired output
        /// </summary>
        private const double MIN_PM_RATE = 1.0d;

        /// <summary>
        /// Minimum deviation in radians.
        /// </summary>
        private const double MIN_DEVIATION = 0.0d;

        /// <summary>
        /// The maximum deviation in radians. Extending this value is harmless.
        /// </summary>
        private const double MAX_DEVIATION = 10.0d;

        /// <summary>
        /// Initializes a new instance of the <see cref="PMGenerator"/> class.
        /// </summary>
        /// <param name="errorLog">
        /// Error Log for the device
        /// </param>
        public PMGenerator(IErrorLog errorLog)
            : base("PM", InternalModulationTypes.PM, errorLog)
        {
        }

        /// <summary>
        /// Gets the maximum PM rate in Hz.
        /// </summary>
        private double MAX_PM_RATE
        {
            get { return this.MaxSampleRate / 2; }
        }

        /// <summary>
        /// Gets the maximum triangle rate.
        /// </summary>
        private double MAX_PM_TRIANGLE_RATE
        {
            get { return this.MaxSampleRate / 8; }
        }

        /// <summary>
        /// Gets the maximum square rate.
        /// </summary>
        private double MAX_PM_SQUARE_RATE
        {
            get { return this.MaxSampleRate / 16; }
        }

        /// <summary>
        /// Gets the maximum ramp rate in Hz.
        /// </summary>
        private double MAX_PM_RAMP_RATE
        {
            get { return this.MaxSampleRate / 16; }
        }

        /// <summary>
        /// Computes the modulation.
        /// </summary>
        /// <returns>
        /// True for success.
        /// </returns>
        public unsafe override bool Generate()
        {
            // Generates, sets Samplerate, InterleavedIQ, and Markers, if any
            var deviation = this.Depth;

            this.ValidWaveform = false;
            double[] phase;

            if (deviation < MIN_DEVIATION || deviation > MAX_DEVIATION)
            {
                var msg = string.Format(
                    "For PM, phase deviation must be between {0} and {1} radians.",
                    MIN_DEVIATION,
                    MAX_DEVIATION);

                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            if (this.Rate < MIN_PM_RATE || this.Rate > this.MAX_PM_RATE)
            {
                var msg = string.Format(
                    "For PM, Rate must be at least {0} Hz and at most {1} MHz ",
                    MIN_PM_RATE,
                    this.MAX_PM_RATE / 1e6);

                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            // initial guess, seems we need this for second order cases
            double num_period_side_band = 1 / this.Rate;

            // Sample rate grows with the deviation, but is at least 8 times the rate.
            double sample_rate = 4 * Math.Ceiling(1 + deviation) * this.Rate;
            if (sample_rate < 8 * this.Rate)
            {
                sample_rate = 8 * this.Rate;
            }

            double rate2 = 10000;
            double ramp_time = 0.5;

            ModulatingWaveforms shape = this.ModulatingWaveform;
            switch (shape)
            {
                case ModulatingWaveforms.Sine:
                    this.CreateSine(this.Rate, Math.PI / 2.0, num_period_side_band, sample_rate, this.MaxSampleRate, out phase);
                    break;

                case ModulatingWaveforms.DualSine:
                    ramp_time = this.SearchParams(ModulationParameters.RampWidth, ramp_time);
                    rate2 = this.SearchParams(ModulationParameters.Rate2, rate2);
                    if (rate2 < MIN_PM_RATE || rate2 > this.MAX_PM_RATE)
                    {
                            var msg = string.Format(
                            "For PM with dual-sine, Rate2 must be at least {0} Hz and at most {1} MHz ",
                            MIN_PM_RATE,
                            this.MAX_PM_RATE / 1e6);

                         this.ErrorLog.ThrowException(new InvalidParameterException(msg));
                    }

                    // ramp_time comes from RampWidth and must lie in [0, 1].
                    if (ramp_time < 0 || ramp_time > 1)
                    {
                            var msg = string.Format(
                            "For PM with dual-sine, Amplitude2 must be between 0 and 1");

                         this.ErrorLog.ThrowException(new InvalidParameterException(msg));
                    }

                    // The faster of the two rates sets the sample rate, with twice the factor used
                    // for a single sine.
                    double temp_rate2 = this.Rate > rate2 ? this.Rate: rate2;
                    sample_rate = 8 * Math.Ceiling(1 + deviation) * temp_rate2;
                    this.CreateDualSine(this.Rate, rate2, ramp_time, sample_rate, out phase);
                    break;

                case ModulatingWaveforms.Triangle:
                    if (this.Rate > this.MAX_PM_TRIANGLE_RATE)
                    {
                            var msg = string.Format(
                            "For PM with triangle, Rate must be less than {0} MHz",
                            this.MAX_PM_TRIANGLE_RATE / 1e6);

                         this.ErrorLog.ThrowException(new InvalidParameterException(msg));
                    }

                    this.CreateTriangleWave(this.Rate, num_period_side_band, sample_rate, this.MaxSampleRate, out phase);
                    break;

                case ModulatingWaveforms.Square:
                    if (this.Rate > this.MAX_PM_SQUARE_RATE)
                    {
                            var msg = string.Format(
                            "For PM with square, Rate must be less than {0} MHz",
                            this.MAX_PM_SQUARE_RATE / 1e6);

                         this.ErrorLog.ThrowException(new InvalidParameterException(msg));
                    }

                    this.CreateSquareWave(this.Rate, num_period_side_band, sample_rate, this.MaxSampleRate, out phase);
                    break;

                case ModulatingWaveforms.RampUp:
                    if (this.Rate > this.MAX_PM_RAMP_RATE)
                    {
                            var msg = string.Format(
                            "For PM with Ramp, Rate must be less than {0} MHz",
                            this.MAX_PM_RAMP_RATE / 1e6);

                         this.ErrorLog.ThrowException(new InvalidParameterException(msg));
                    }

                    this.CreateRampUp(this.Rate, num_period_side_band, sample_rate, this.MaxSampleRate, out phase);
                    break;

                case ModulatingWaveforms.RampDown:
                    if (this.Rate > this.MAX_PM_RAMP_RATE)
                    {
                        var msg = string.Format(
                            "For PM with Ramp, Rate must be less than {0} MHz",
                            this.MAX_PM_RAMP_RATE / 1e6);

                        this.ErrorLog.ThrowException(new InvalidParameterException(msg));
                    }

                    // The ramp down is the ramp up with the phase negated, so both share the same
                    // rate limit and length.
                    this.CreateRampUp(this.Rate, num_period_side_band, sample_rate, this.MaxSampleRate, out phase);
                    for (int i = 0; i < phase.Length; i++)
                    {
                        phase[i] *= -1;
                    }

                    break;

                default:
                    throw new NotSupportedException("For PM, the modulating waveform is not supported.");
            }

            // This checks the SampleRate property, which the Create helpers are expected to set;
            // the local sample_rate is only their requested input.
            if (this.SampleRate > this.MaxSampleRate)
            {
                var msg = string.Format(
                    "For PM, computed sample rate was {0} MHz, " +
                    "which is greater than max {1} MHz. " +
                    "Reduce Rate(s), or reduce resolution on Rate(s).",
                    this.SampleRate / 1e6,
                    this.MaxSampleRate / 1e6);

                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            if (phase.Length > MAX_NUM_SAMPLES)
            {
                var msg = string.Format(
                    "For PM, computed number of samples was  {0}e6, " +
                    "which is greater than max {1}e6 samples. " +
                    "Increase Rate(s), or reduce resolution on Rate(s).",
                    phase.Length / 1e6,
                    MAX_NUM_SAMPLES / 1e6);

                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            this.InterleavedIQ = new double[2 * phase.Length];
            fixed (double* pIQ = this.InterleavedIQ)
            {
                double* np = pIQ;
                for (int i = 0; i < phase.Length; i++)
                {
                    // The phase has constant magnitude, so every I/Q sample lies on the unit
                    // circle before normalization.
                    double val = deviation * phase[i];
                    *np++ = Math.Cos(val);
                    *np++ = Math.Sin(val);
                }
            }

            this.RMS = this.ComputeRmsAndNormalize(0, 0);
            // The PM output is backed off to half scale.
            this.ScaleFactor = 0.5;

            this.EnsureWaveformSizeConformance();

            this.ValidWaveform = true;
            return true;
        }
    }

    /// <summary>
    /// Pulse modulation generator.
    /// </summary>
    internal sealed class PulseModulationGeneration : ModulationGenerator
    {
        /// <summary>
        /// Minimum samples to guarantee switch to on time.
        /// and the pulses aren't too narrow.
        /// </summary>
        private const int MIN_SAMPLES_ON_TIME = 8;

        /// <summary>
        /// Minimum number of samples per period.  This is what is needed to guarantee ramping
        /// and the pulses aren't too narrow.
        /// </summary>
        private const int MIN_SAMPLES_PER_CYCLE = 9;

        /// <summary>
        /// Minimum pulse repetition rate in Hertz.
        /// </summary>
        private const double MIN_PULSE_REP_RATE = 1.0d;

        /// <summary>
        /// Maximum on-time
        /// </summary>
        private const double MAX_ON_TIME = 0.002; // 2 ms

        /// <summary>
        /// Initializes a new instance of the <see cref="PulseModulationGeneration"/> class.
        /// </summary>
        public PulseModulationGeneration(IErrorLog errorLog)
            : base("Pulse", InternalModulationTypes.Pulse, errorLog)
        {
            this.UsesMarkers = true;
            this.RfBlankMarker = Marker.Marker2;
            this.AlcHoldMarker = Marker.Marker3;
            this.WrapMarker = Marker.Marker4;
        }

        /// <summary>
        /// Gets the maximum pulse repetition rate.
        /// </summary>
        private double MAX_PULSE_REP_RATE
        {
            // This equals MaxSampleRate / 9, so at least 9 samples fit in each pulse period.
            get { return 1 / (PulseModulationGeneration.MIN_SAMPLES_PER_CYCLE / this.MaxSampleRate); }
        }

        /// <summary>
        /// Gets the minimum pulse on time.
        /// </summary>
        private double MIN_ON_TIME
        {
           // Eight sample periods at the maximum rate; for example, 80 ns at 100 MS/s.
           get { return PulseModulationGeneration.MIN_SAMPLES_ON_TIME / this.MaxSampleRate; }
        }

        /// <summary>
        /// Computes the modulation.
        /// </summary>
        /// <returns>
        /// True for success.
        /// </returns>
        public unsafe override bool Generate()
        {
            // Generates, sets Samplerate, InterleavedIQ, and Markers, if any
            this.ValidWaveform = false;

            // Linear modulation between these points
            double[] iVals = { 0.06306089, 0.31305839, 0.68694161, 0.93693911 }; 
            var count = iVals.Length;

            // if too slow makes a glitch long too.  Simple LUT for now. (Also Want the ramp to be at the maximum of FIR, so limit >= pulse time.
            if (this.Rate < MIN_PULSE_REP_RATE || this.Rate > this.MAX_PULSE_REP_RATE)
            {
                var msg = string.Format(
                    "Pulse Rate must be at least {0} Hz and at most {1} MHz ",
                    MIN_PULSE_REP_RATE,
                    this.MAX_PULSE_REP_RATE / 1e6);
                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            double period = 1.0d / this.Rate;

            double pulse_width = 100e-6;         // default 100 us is burst time.
            // The list is scanned from the end, so the last OnTime or PulseWidth entry wins.
            // OnTime is a fraction of the period, while PulseWidth is in seconds; the default
            // applies when neither is present.
            for (int i = this.ModParams.Count - 1; i >= 0; --i)
            {
                var val = this.ModParams.ElementAt(i);
                if (val.Key == ModulationParameters.OnTime)
                {
                    val = this.ModParams.ElementAt(i);
                    // An OnTime of 0.25 at a 1 kHz rate gives 250 us.
                    pulse_width = val.Value / this.Rate;
                    break;
                }
                else if (val.Key == ModulationParameters.PulseWidth)
                {
                    val = this.ModParams.ElementAt(i);
                    pulse_width = val.Value;
                    break;
                }
            }

            if (pulse_width < this.MIN_ON_TIME || pulse_width > MAX_ON_TIME)
            {
                var msg = string.Format(
                    "Pulse width must between {0} and {1} us.",
                    this.MIN_ON_TIME * 1e6,
                    MAX_ON_TIME * 1e6);
                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            if (pulse_width > period)
            {
                var msg = string.Format(
                    "Pulse width must be less than 1/Rate ({0} us).",
                    1e6 * period);
                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            // The sample rate is rounded up to a whole multiple of Rate, so one period holds an
            // integer number of samples, with at least 8 samples of on-time.
            this.SampleRate = Math.Ceiling(MIN_SAMPLES_ON_TIME / pulse_width / this.Rate) * this.Rate;
            // The floor of 9 samples per cycle matches MAX_PULSE_REP_RATE, which is
            // MaxSampleRate/9.
            if (this.SampleRate < MIN_SAMPLES_PER_CYCLE * this.Rate)
            {
                this.SampleRate = MIN_SAMPLES_PER_CYCLE * this.Rate;
            }

            // Raise low sample rates to get a longer pulse.
            if (this.SampleRate < 100000)
            {
                this.SampleRate = this.SampleRate * 16;
            }
            else if (this.SampleRate < 1000000)
            {
                this.SampleRate = this.SampleRate * 8;
            }

            if (this.SampleRate > this.MaxSampleRate)
            {
                var msg = string.Format(
                    "For Pulse, computed sample rate was {0} MHz, " +
                    "which is greater than max of {1} MHz. " +
                    "Reduce Rate, or increase pulse width.",
                    this.SampleRate / 1e6,
                    this.MaxSampleRate / 1e6);
                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            // This runs after the maximum check, so the rounded sample count below is derived from
            // the final rate.
            this.SampleRate = this.MaximizeSampleRate(this.SampleRate, period);

            int numSamples = (int)Math.Round(this.SampleRate * period);
            if (numSamples > MAX_NUM_SAMPLES)
            {
                var msg = string.Format(
                    "For Pulse, computed number of samples was {0}e6, which is greater than max {1}e6 samples. " +
                    "Increase Rate, or increase pulse width.",
                    numSamples / 1e6,
                    MAX_NUM_SAMPLES / 1e6);
                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            this.InterleavedIQ = new double[2 * numSamples];

            // Every sample after the pulse keeps marker 0 and I/Q 0.
            this.Markers = new byte[numSamples];   // start with 0 markers

            // Ideal case
            double Wc_times = pulse_width / period;
            // Because Wc_times is width/period and numSamples is period*Fs, this product is
            // width*Fs in samples. For example, 100 us at 10 MS/s gives 1000 samples.
            int ctl_width = (int)Math.Ceiling(Wc_times * numSamples);  // pulse width intended: Note this works because Wc_times = Wc/T and (T*Fs = numSamples) = Wc*Fs
            // The pulse plus the falling ramp of count samples must fit strictly inside one
            // period, or the trailing ramp written below would run past the buffer.
            if (ctl_width + count >= numSamples)
            {
                var msg = string.Format(
                    "The requested Pulse Width {0} us, is too long for the requested Rate {1} MHz. " + 
                    "Max pulse width for this rate is {2} us.",
                    pulse_width * 1e6,
                    this.Rate / 1e6,
                    (((numSamples - count - 1) / this.SampleRate) * 1e6));
                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            fixed (double* pIQ = this.InterleavedIQ)
            {
                double* pivals = pIQ;

                fixed (byte* pm = this.Markers)
                {
                    byte* pmarkers = pm;

                    int index;

                    for (index = 0; index < count; ++index)
                    {
                        *pivals++ = 1;          // I
                        *pmarkers++ = 1;        // Marker 1
                        ++pivals;
                    }

                    // Set the first sample's marker bits to 0b101.
                    this.Markers[0] = 5;

                    // The last markertime samples of the pulse drop marker 2. For example, at 100
                    // MS/s this is 300 samples, about 3 us.
                    int markertime = (int)Math.Ceiling(3e-6 * this.SampleRate);
                    // For short pulses, with fewer than 20 samples left after the hold-off, no
                    // samples drop marker 2.
                    if (ctl_width - markertime < 20)
                    {
                        markertime = 0;  // alc ok
                    }

                    int loop_end = index;
                    // The pulse spans ctl_width + count - 1 samples in total: the count ramp
                    // samples plus ctl_width - 1 flat samples.
                    for (; index < ctl_width + loop_end - markertime - 1; ++index)
                    {
                        *pivals++ = 1;     // I
                        ++pivals;
                        *pmarkers++ = 3;       // Marker 1 and Marker2
                    }

                    for (; index < ctl_width + loop_end - 1; ++index)
                    {
                        *pivals++ = 1;  // I
                        ++pivals;
                        *pmarkers++ = 1;       // Marker 1, off - this is the extra length of the pulse - alc hold off signal
                    }

                    // The rest stay 0.
                    pivals = pIQ;

                    *pivals++ = 0;    // Zero at the pulse start. This is where the filter gives an exact 0.
                    ++pivals;
                    for (index = 0; index < count; ++index)
                    {
                        *pivals++ = iVals[index];   // I
                        ++pivals;
                    }

                    // Set the last values to the symmetric values
                    pivals = pIQ;
                    // The falling ramp starts half a ramp length before the end of the flat
                    // section, so the edges are symmetric around the intended width; it is clamped
                    // so the last ramp sample is the final sample of the buffer.
                    index = (ctl_width - 1) + (count / 2);
                    if (index + count > numSamples)
                    {
                        index = numSamples - count;
                    }

                    pivals = pivals + (2 * index);

                    // The ramp values are written in reverse order so the falling edge mirrors the
                    // rising edge.
                    for (int i = count - 1; i >= 0; --i)
                    {
                        *pivals++ = iVals[i];   // I
                        ++pivals;
                    }
                }  /* fixed markers */
            } /* fixed IQ */

            this.RMS = 0;
            this.ScaleFactor = 0.5;  // required

            this.EnsureWaveformSizeConformance();

            this.ValidWaveform = true;
            return true;
        }
    }

    /// <summary>
    /// SSB generator. See help file for theory of generation.
    /// </summary>
    internal sealed class SSBGeneration : ModulationGenerator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SSBGeneration"/> class.
        /// </summary>
        public SSBGeneration(IErrorLog errorLog) :
                        base("SSB", InternalModulationTypes.SSB, errorLog)
        {
        }

        /// <summary>
        /// Gets the maximum rate.
        /// </summary>
        private double MaxRate
        {
            get { return this.MaxSampleRate / 2; }
        }
        
        /// <summary>
        /// Gets the minimum rate.
        /// </summary>
        private double MinRate
        {
            // SSB accepts a negative rate for the opposite sideband, so the allowed range is
            // symmetric about 0.
            get { return -this.MaxRate; }
        }

        /// <summary>
        /// Computes the modulation.
        /// </summary>
        /// <returns>
        /// True for success.
        /// </returns>
        public override bool Generate()
        {
            // Generates, sets Samplerate, InterleavedIQ, and Markers, if any
            // Generate sine and cosine waveform with amplitudes of SQRT(2ma) using Rate, but filtered through DCBlock
                
            this.ValidWaveform = false;

            if (this.Rate < this.MinRate || this.Rate > this.MaxRate)
            {
                var msg = string.Format(
                    "For SSB, Rate must be between {0} MHz and {1} MHz ",
                    this.MinRate / 1e6,
                    this.MaxRate / 1e6);
                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            double[] sinew;
            double[] cosw;

            // Maximize sample rate: Vary sample rate by powers of two only from this.rate's sample rate
            double abs_rate = Math.Abs(this.Rate);
            if (abs_rate > 0)
            {   // DC is an issue!  therefore use const val for DC
                double num_periods = 1 / abs_rate;
                double newrate = abs_rate;

                // Set cpd (e.g. 192 is 2^ 6 * 3) - need enough for filter (see tutor).
                while (newrate * 2 <= this.MaxSampleRate && newrate < 8 * abs_rate)
                {
                    newrate = newrate * 2;
                }

                this.CreateSine(this.Rate, Math.PI / 2.0, num_periods, newrate, this.MaxSampleRate, out cosw);
                this.CreateSine(this.Rate, 0, num_periods, newrate, this.MaxSampleRate, out sinew);
            }
            else
            {
                // At a zero rate, a constant value at the maximum rate stands in for a DC tone,
                // using NumSamplesMin samples.
                this.SampleRate = this.MaxSampleRate;
                sinew = new double[this.NumSamplesMin];
                cosw = new double[this.NumSamplesMin];
                for (int i = 0; i < cosw.Length; ++i)
                {
                        cosw[i] = Math.Sqrt(2);
                        sinew[i] = Math.Sqrt(2);
                }
            }

            // This depends on CreateSine setting SampleRate on the nonzero path.
            if (this.SampleRate > this.MaxSampleRate)
            {
                var msg = string.Format(
                    "For SSB, computed sample rate was {0} MHz, " + 
                    "which is greater than max {1} MHz. " +
                    "Reduce Rate(s), or reduce resolution on Rate(s).",
                    this.SampleRate / 1e6,
                    this.MaxSampleRate / 1e6);
                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            if (cosw.Length > MAX_NUM_SAMPLES)
            {
                var msg = string.Format(
                    "For SSB, computed number of samples was {0}e6, which is greater than max {1}e6 samples. " +
                    "Increase Rate(s), or reduce resolution on Rate(s).",
                    cosw.Length / 1e6,
                    MAX_NUM_SAMPLES / 1e6);
                this.ErrorLog.ThrowException(new InvalidParameterException(msg));
            }

            this.InterleavedIQ = new double[2 * cosw.Length];

            for (int i = 0; i < cosw.Length; ++i)
            {
                this.InterleavedIQ[2 * i] = cosw[i];
                this.InterleavedIQ[(2 * i) + 1] = sinew[i];
            }
            
            int startSample = 0;
            this.RMS = this.ComputeRmsAndNormalize(0, startSample);
            // The scale factor is set after normalization, leaving the peak just under full scale.
            this.ScaleFactor = 0.999;

            this.EnsureWaveformSizeConformance();

            this.ValidWaveform = true;
            return true;
        }

        /// <summary>
        /// Computes the root mean square and normalize the samples.
        /// SSB ignores argument for start sample and num samples and computes ave/peak, not rms/peak.
        /// </summary>
        /// <param name="startSample">
        /// The start sample. Ignored in this class.
        /// </param>
        /// <param name="numSamples">
        /// The number of samples. Ignored for SSB.
        /// </param>
        /// <returns>
        /// The root mean square.
        /// </returns>
        public override unsafe double ComputeRmsAndNormalize(int startSample, int numSamples)
        {
            // Any start below 1, including negative values, is treated as 0.
            if (startSample < 1)
            {
                startSample = 0;
            }

            if (numSamples == 0)
            {
                // Zero means "all samples from startSample to the end".
                numSamples = (this.InterleavedIQ.Length / 2) - startSample; 
            }

            // A start past the end yields 0 and leaves the buffer unnormalized.
            if (startSample > this.InterleavedIQ.Length / 2)
            { 
                return 0;
            }

            if (startSample + numSamples > this.InterleavedIQ.Length / 2)
            {
                numSamples = (this.InterleavedIQ.Length / 2) - startSample;
            }

            double aveval = 0;
            double peakval = 0;
            fixed (double* pIQ = this.InterleavedIQ)
            {
                double* np = pIQ;
                for (int i = startSample; i < startSample + numSamples; ++i)
                {
                    double val = Math.Sqrt((*np * *np++) + (*np * *np++));
                    if (val > peakval)
                    {
                        peakval = val;
                    }

                    aveval += val * val;
                }

                aveval = Math.Sqrt(aveval / numSamples);
                // A peak of zero, meaning an all-zero buffer, gives a division by zero here and in
                // the inverse below.
                aveval /= peakval;

                double peakinv = 1.0d / peakval;

                // Normalize
                np = pIQ;
                // Normalization runs over the whole buffer, not just the measured range, so every
                // sample is divided by the peak found in the window and the largest magnitude in
                // it becomes 1.
                for (int i = 0; i < this.InterleavedIQ.Length; ++i)
                {
                    *np++ *= peakinv;
                }
            }

            // The value is the ratio of RMS to peak magnitude in dB, returned as a positive
            // number; a waveform with constant magnitude, such as the DC case, gives 0 dB.
            return -20 * Math.Log10(aveval); // PAPR
        }
    }
}

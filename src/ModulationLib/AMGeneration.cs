/*
 * Builds an amplitude-modulated baseband waveform. Generate first checks Depth and Rate, then
 * picks a sample rate and fills a modulating-waveform buffer with the shared Create helpers. Each
 * buffer sample becomes an in-phase value of 1 + Depth·sample, with a quadrature value of zero, in
 * InterleavedIQ. ComputeRmsAndNormalize then scales that array to a peak magnitude of 1 and
 * returns the peak-to-RMS ratio in dB, which is stored as RMS. ValidWaveform is set true only as
 * the last step, after every check, copy and scaling step has run.
 */
using System;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.ModulationLib
{
    sealed class AMGeneration : ModulationGenerator
    {
        #region Private Definitions

        /// <summary>
        /// These rate limits scale with MaxSampleRate: sine is allowed up to half of it, triangle
        /// and ramp up to an eighth, and square up to a sixteenth. Example: a MaxSampleRate of
        /// 200e6 gives 100 MHz, 25 MHz and 12.5 MHz.
        /// </summary>
        private double MAX_AM_RATE                { get { return MaxSampleRate / 2; } }
        /// <summary>
        /// Fixed at 1e10 Hz, independent of MaxSampleRate. For Rate itself the general MAX_AM_RATE
        /// check is the tighter bound unless MaxSampleRate exceeds 2e10, so in practice this value
        /// mainly bounds Rate2.
        /// </summary>
        private double MAX_AM_RATE_DUAL_SINE      { get { return 1e10; } }
        private double MAX_AM_TRIANGLE_RATE       { get { return MaxSampleRate / 8; } }
        private double MAX_AM_SQUARE_RATE         { get { return MaxSampleRate / 16; } }
        private double MAX_AM_RAMP_RATE           { get { return MaxSampleRate / 8; } }
   
        /// <summary>
        /// Rates below 1 Hz are rejected for every modulating waveform.
        /// </summary>
        private const double MIN_AM_RATE          = 1.0;
        /// <summary>
        /// Depth is a fraction, not a percent. 0 leaves the envelope at a constant 1, and MAX_DEPTH
        /// of 100e-2 equals 1.0, which is 100 % modulation.
        /// </summary>
        private const double MIN_DEPTH            = 0.0;
        private const double MAX_DEPTH            = 100e-2;

        #endregion

        #region Construstor

        /// <summary>
        /// The base class gets the name "AM" and AmSine as the internal modulation type, whichever
        /// ModulatingWaveform is chosen later.
        /// </summary>
        public AMGeneration(IErrorLog errorLog) : base("AM", InternalModulationTypes.AmSine, errorLog) { }
        #endregion

        #region Generate

        /// <summary>
        /// Returns true only after the whole pipeline has run. Failed checks are reported through
        /// ErrorLog.ThrowException, and a waveform type without a case here throws
        /// NotSupportedException.
        /// </summary>
        public  unsafe override bool Generate()
        {
            // Cleared first, so a run that stops on an error leaves the waveform marked invalid.
            ValidWaveform = false;
            double[] samples;
            double delta;
            double sampleRate;

            // check the depth
            if (Depth <MIN_DEPTH || Depth > MAX_DEPTH)
            {
                string errorMessage = string.Format("For AM, Depth must be between {0} and {1} ({0}%-{2}%).", MIN_DEPTH, MAX_DEPTH, 100.0);
                ErrorLog.ThrowException(new InvalidParameterException(errorMessage));
            }

            // check basic frequency
            if(Rate < MIN_AM_RATE || Rate > MAX_AM_RATE)
            {
                string errorMessage = string.Format("For AM, Rate must be at least {0} Hz and at most {1} MHz ", MIN_AM_RATE, MAX_AM_RATE/1e6);
                ErrorLog.ThrowException(new InvalidParameterException(errorMessage));
            }

            // Initialize rate and sampling rate
            delta = 1.0 / Rate;
            // Example: a Rate of 1 kHz gives delta = 1 ms and 8 kHz sampling, which is eight
            // samples per modulation period.
            sampleRate = 8 * Rate; // factor 8 selected to avoid intermodulations in case of burst on/off switching

            // Halving keeps sampleRate at or below MaxSampleRate. With Rate at its limit of
            // MaxSampleRate/2, the start value of 4·MaxSampleRate halves twice to exactly
            // MaxSampleRate, leaving two samples per period.
            while(sampleRate > MaxSampleRate) //adjust number of samples
                sampleRate = sampleRate/2;

            // outputs

            double quadratureFactor=1.0/2;
            // These two defaults apply to dual-sine only: a second-tone amplitude of 0.5 and a
            // second rate of 10 kHz. They are passed to SearchParams as fallbacks for Amplitude2
            // and Rate2.
            double secondaryRate=10e3;

            // generate waveform
            switch (ModulatingWaveform)
            {
                case ModulatingWaveforms.Sine:
                    CreateSine(Rate, System.Math.PI / 2, delta, sampleRate, MaxSampleRate, out samples);
                break;

                case ModulatingWaveforms.DualSine:
                    quadratureFactor = SearchParams(ModulationParameters.Amplitude2, quadratureFactor);
                    secondaryRate = SearchParams(ModulationParameters.Rate2, secondaryRate);

                    // range check
                    if (secondaryRate < 1)
                    {
                        var errorMessage = string.Format("For AM with dual-sine, Rate2 must be at least {0} Hz  ", 1);
                        ErrorLog.ThrowException(new InvalidParameterException(errorMessage));
                    }
                    if (Rate > MAX_AM_RATE_DUAL_SINE)
                    {
                        var errorMessage = string.Format("For AM with dual-sine, Rate must be less than {0} MHz", MAX_AM_RATE_DUAL_SINE / 1e6);
                        ErrorLog.ThrowException(new InvalidParameterException(errorMessage));
                    }
                    if (secondaryRate > MAX_AM_RATE_DUAL_SINE)
                    {
                        var errorMessage = string.Format("For AM with dual-sine, Rate2 must be less than {0} MHz", MAX_AM_RATE_DUAL_SINE / 1e6);
                        ErrorLog.ThrowException(new InvalidParameterException(errorMessage));
                    }
                    if (quadratureFactor < MIN_DEPTH || quadratureFactor > MAX_DEPTH)
                    {
                        var errorMessage = string.Format("For AM with dual-sine, Amplitude2 must be  between 0 and 1");
                        ErrorLog.ThrowException(new InvalidParameterException(errorMessage));
                    }
                    
                    // determine sample rate
                    double maxRate = Rate;
                    // The dual-sine sample rate is eight times the faster of the two tones.
                    // Example: Rate 1 kHz with Rate2 10 kHz gives 80 kHz. Unlike the single-tone
                    // path, this value is not halved against MaxSampleRate.
                    if (secondaryRate > maxRate)
                        maxRate = secondaryRate;

                    sampleRate = 8 * maxRate;

                    // generate waveform
                    CreateDualSine(Rate, secondaryRate, quadratureFactor, sampleRate, out samples);
                break;

                case ModulatingWaveforms.Triangle:
                    if (Rate > MAX_AM_TRIANGLE_RATE)
                    {
                        var errorMessage = string.Format("For AM with triangle, Rate must be less than {0} MHz", MAX_AM_TRIANGLE_RATE / 1e6);
                        ErrorLog.ThrowException(new InvalidParameterException(errorMessage));
                    }
                    CreateTriangleWave(Rate, delta, sampleRate, MaxSampleRate, out samples);
                break;

                case ModulatingWaveforms.Square:
                    if (Rate > MAX_AM_SQUARE_RATE)
                    {
                        var errorMessage = string.Format("For AM with square, Rate must be less than {0} MHz", MAX_AM_SQUARE_RATE / 1e6);
                        ErrorLog.ThrowException(new InvalidParameterException(errorMessage));
                    }
                    CreateSquareWave(Rate, delta, sampleRate, MaxSampleRate, out samples);
                break;

                case ModulatingWaveforms.RampUp:
                    if (Rate > MAX_AM_RAMP_RATE)
                    {
                        var errorMessage = string.Format("For AM with Ramp, Rate must be less than {0} MHz", MAX_AM_RAMP_RATE / 1e6);
                        ErrorLog.ThrowException(new InvalidParameterException(errorMessage));
                    }
                    CreateRampUp(Rate, delta, sampleRate, MaxSampleRate, out samples);
                break;

                case ModulatingWaveforms.RampDown:
                    if (Rate > MAX_AM_RAMP_RATE)
                    {
                        var errorMessage = string.Format("For AM with Ramp, Rate must be less than {0} MHz", MAX_AM_RAMP_RATE / 1e6);
                        ErrorLog.ThrowException(new InvalidParameterException(errorMessage));
                    }
                    // Ramp-down reuses the ramp-up samples and negates them, so the envelope 1 +
                    // Depth·sample runs in the opposite direction.
                    CreateRampUp(Rate, delta, sampleRate, MaxSampleRate, out samples);
                    for (int i = 0; i < samples.Length; i++)
                        samples[i] *= -1; // flip it

                    break;

                default:
                {
                    // Any other ModulatingWaveforms value has no AM generator.
                    throw new NotSupportedException();
                }
            }

            // check computed sample counts
            if (SampleRate > MaxSampleRate)
            {
                var errorMessage = string.Format("For AM, computed sample rate was {0} MHz, which is greater than max {1} MHz. Reduce Rate(s), or reduce resolution on Rate(s).",
                                                SampleRate / 1e6, MaxSampleRate / 1e6);
                ErrorLog.ThrowException(new InvalidParameterException(errorMessage));
            }
            // This length check runs before InterleavedIQ is allocated at twice the sample count.
            if (samples.Length > MAX_NUM_SAMPLES)
            {
                var errorMessage = string.Format("For AM, computed number of samples was  {0}e6, which is greater than max {1}e6 samples. Increase Rate(s), or reduce resolution on Rate(s).",
                                                samples.Length / 1e6, MAX_NUM_SAMPLES / 1e6);
                ErrorLog.ThrowException(new InvalidParameterException(errorMessage));                
            }

            // Set up the sample array
            InterleavedIQ = new double[2 * samples.Length];

            // Copy to InterleavedIQ
            fixed (double* waveformPtr = InterleavedIQ)
            {
                var p = waveformPtr;
                // The envelope rides on a unit carrier. Example: with Depth 0.5, a sample of 1
                // gives I = 1.5 and a sample of −1 gives I = 0.5. Q is always 0, so the modulation
                // is purely in amplitude.
                for (int i = 0; i < samples.Length; ++i)
                {
                    *p++ = (1.0 + Depth * samples[i]);
					*p++ = 0.0;
                }
            }
           
            // Set the RMS
            const int start = 0;
            // A numSamples of 0 means the whole waveform from sample 0. RMS therefore covers every
            // sample, and the array ends up scaled to a peak magnitude of 1.
            RMS = ComputeRmsAndNormalize(start, 0);

            ScaleFactor = 1/2.0; // account for axial imbalance in DUC (gain of +3.5906 dB)

            EnsureWaveformSizeConformance();
            ValidWaveform = true;
            return true;
        }

        #endregion

        public override unsafe double ComputeRmsAndNormalize(int startSample, int numSamples)
        {
            // Any start below 1, including negative values, becomes 0.
            if (startSample < 1)    startSample = 0;

            // A numSamples of 0 selects every sample from startSample to the end.
            if (numSamples == 0)
                numSamples = InterleavedIQ.Length / 2 - startSample;

            // A start beyond the sample count returns 0 and leaves the data unscaled.
            if (startSample > InterleavedIQ.Length / 2)
                return (0);

            // Clamped so the measured range never runs past the last sample.
            if (startSample + numSamples > InterleavedIQ.Length / 2)
                numSamples = InterleavedIQ.Length / 2 - startSample;

            double rms = 0.0;
            double max = 0.0;

            fixed (double* waveformPtr = InterleavedIQ)
            {
                var p = waveformPtr;
                for (int i = startSample; i < startSample + numSamples; ++i)
                {
                    var I   = *p++;
                    var Q   = *p++;
                    double mag = System.Math.Sqrt(I * I + Q * Q);
                    if (mag > max)
                        max = mag;
                    // Sums magnitude squared, so this gives a true RMS level.
                    rms += mag * mag;
                }

                // normalize
                rms = System.Math.Sqrt(rms / numSamples);
                rms /= max;

                // flush
                double normalizer = 1/max;
                // The pointer is reset so the scaling pass starts again at the first double of the
                // array.
                p = waveformPtr;
                for (int i = 0; i < InterleavedIQ.Length; ++i)
                {
                    *p = *p * normalizer;
                    p++;
                }
            }

            return (-20.0 * System.Math.Log10(rms));
        }
    }
}

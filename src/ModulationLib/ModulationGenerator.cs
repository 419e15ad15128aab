using System;
using System.Collections.Generic;

using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Source;

namespace Keysight.ModularInstruments.Core.ModulationLib
{
    /// <summary>
    /// Base of the modulation generators. A caller sets Rate, Depth, ModulatingWaveform,
    /// ModParams and the limits MaxSampleRate and NumSamplesMin, then calls Generate(). A
    /// successful Generate() leaves one or more whole periods of the modulation in InterleavedIQ
    /// (I, Q, I, Q, ...) at SampleRate, normalized to a peak magnitude of 1, with RMS, ScaleFactor
    /// and, for generators that use them, Markers (one byte per sample).
    /// Parameters out of range are refused through ErrorLog.ThrowException.
    /// The waveform builders here return the modulating signal with a peak of 1: a sine, two
    /// weighted cosines, or a triangle, square or ramp from -1 to +1.
    /// </summary>
    public abstract class ModulationGenerator
    {
        #region Constants

        /// <summary>
        /// Default maximum sample rate, 100 MS/s.
        /// </summary>
        private const double DEFAULT_MAX_SAMPLE_RATE = 100e6;

        /// <summary>
        /// Largest waveform, in I/Q samples.
        /// </summary>
        protected const int MAX_NUM_SAMPLES = 16 * 1024 * 1024;

        /// <summary>
        /// Default smallest waveform, in I/Q samples.
        /// </summary>
        private const int DEFAULT_NUM_SAMPLES_MIN = 32;

        /// <summary>
        /// Samples per period the triangle, square and ramp builders aim for before the minimum
        /// and maximum sample rates are applied.
        /// </summary>
        private const double SHAPE_SAMPLES_PER_PERIOD = 128;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a generator with no optional parameters, a sine modulating waveform and the
        /// default limits.
        /// </summary>
        /// <param name="name">Name of the generator (not kept)</param>
        /// <param name="modType">The modulation the generator produces (not kept)</param>
        /// <param name="errorLog">Error log that refuses bad parameters</param>
        protected ModulationGenerator(string name, InternalModulationTypes modType, IErrorLog errorLog)
        {
            ErrorLog = errorLog;
            MaxSampleRate = DEFAULT_MAX_SAMPLE_RATE;
            NumSamplesMin = DEFAULT_NUM_SAMPLES_MIN;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Error log through which parameters out of range are refused.
        /// </summary>
        public IErrorLog ErrorLog { get; private set; }

        /// <summary>
        /// Shape of the modulating signal; a sine unless set.
        /// </summary>
        public ModulatingWaveforms ModulatingWaveform { get; set; }

        /// <summary>
        /// Optional parameters; a missing key takes the generator's default.
        /// </summary>
        public IDictionary<ModulationParameters, double> ModParams { get; } = new Dictionary<ModulationParameters, double>();

        /// <summary>
        /// Modulating rate in Hz (the tone spacing for a multitone).
        /// </summary>
        public double Rate { get; set; }

        /// <summary>
        /// AM depth (fraction), FM deviation (Hz) or PM deviation (radians).
        /// </summary>
        public double Depth { get; set; }

        /// <summary>
        /// Largest sample rate a waveform may use, in samples per second.
        /// </summary>
        public double MaxSampleRate { get; set; }

        /// <summary>
        /// Smallest waveform, in I/Q samples; shorter waveforms are repeated up to it.
        /// </summary>
        public int NumSamplesMin { get; set; }

        /// <summary>
        /// Sample rate of the generated waveform.
        /// </summary>
        public double SampleRate { get; protected set; }

        /// <summary>
        /// The generated waveform, I and Q interleaved.
        /// </summary>
        public double[] InterleavedIQ { get; protected set; }

        /// <summary>
        /// Marker bits, one byte per I/Q sample; null when the generator sets none.
        /// </summary>
        public byte[] Markers { get; protected set; }

        /// <summary>
        /// True when the generator sets Markers.
        /// </summary>
        public bool UsesMarkers { get; protected set; }

        /// <summary>
        /// Marker routed to RF blanking.
        /// </summary>
        public Marker RfBlankMarker { get; protected set; }

        /// <summary>
        /// Marker routed to ALC hold.
        /// </summary>
        public Marker AlcHoldMarker { get; protected set; }

        /// <summary>
        /// Marker that flags the start of the waveform.
        /// </summary>
        public Marker WrapMarker { get; protected set; }

        /// <summary>
        /// Value returned by ComputeRmsAndNormalize for the generated waveform, in dB.
        /// </summary>
        public double RMS { get; protected set; }

        /// <summary>
        /// Scale to apply to the normalized waveform on output.
        /// </summary>
        public double ScaleFactor { get; protected set; }

        /// <summary>
        /// True once Generate() has built the waveform; false while building and after a refusal.
        /// </summary>
        public bool ValidWaveform { get; protected set; }

        #endregion

        #region Generation

        /// <summary>
        /// Builds the waveform from the current settings.
        /// </summary>
        /// <returns>True for success</returns>
        public abstract bool Generate();

        /// <summary>
        /// Measures the RMS magnitude of numSamples I/Q samples from startSample (0 meaning to the
        /// end) relative to their peak magnitude, then divides the whole waveform by that peak.
        /// </summary>
        /// <param name="startSample">First sample measured; values below 1 mean 0</param>
        /// <param name="numSamples">Number of samples measured; 0 means to the end</param>
        /// <returns>Peak-to-RMS ratio in dB (0 for a constant magnitude); 0 if startSample is past the end</returns>
        public virtual double ComputeRmsAndNormalize(int startSample, int numSamples)
        {
            int total = InterleavedIQ.Length / 2;
            startSample = Math.Max(startSample, 0);
            if (startSample > total)
                return 0;

            if (numSamples == 0 || startSample + numSamples > total)
                numSamples = total - startSample;

            double sumOfSquares = 0.0;
            double peakSquare = 0.0;
            for (int i = startSample; i < startSample + numSamples; ++i)
            {
                double I = InterleavedIQ[2 * i];
                double Q = InterleavedIQ[2 * i + 1];
                double square = I * I + Q * Q;
                if (square > peakSquare)
                    peakSquare = square;
                sumOfSquares += square;
            }

            double peak = Math.Sqrt(peakSquare);
            double rms = Math.Sqrt(sumOfSquares / numSamples) / peak;

            double normalizer = 1.0 / peak;
            for (int i = 0; i < InterleavedIQ.Length; ++i)
                InterleavedIQ[i] *= normalizer;

            return -20.0 * Math.Log10(rms);
        }

        /// <summary>
        /// ComputeRmsAndNormalize over the whole waveform.
        /// </summary>
        /// <returns>Peak-to-RMS ratio in dB</returns>
        public double ComputeRmsAndNormalize()
        {
            return ComputeRmsAndNormalize(0, 0);
        }

        /// <summary>
        /// Repeats a waveform shorter than NumSamplesMin (with its markers) a whole number of
        /// times, so that it holds at least NumSamplesMin samples and still ends on a period
        /// boundary.
        /// </summary>
        protected void EnsureWaveformSizeConformance()
        {
            int numSamples = InterleavedIQ.Length / 2;
            if (numSamples == 0 || numSamples >= NumSamplesMin)
                return;

            int repeats = (NumSamplesMin + numSamples - 1) / numSamples;

            double[] iq = new double[InterleavedIQ.Length * repeats];
            for (int r = 0; r < repeats; r++)
                Array.Copy(InterleavedIQ, 0, iq, r * InterleavedIQ.Length, InterleavedIQ.Length);
            InterleavedIQ = iq;

            if (Markers != null)
            {
                byte[] markers = new byte[Markers.Length * repeats];
                for (int r = 0; r < repeats; r++)
                    Array.Copy(Markers, 0, markers, r * Markers.Length, Markers.Length);
                Markers = markers;
            }
        }

        /// <summary>
        /// Returns the value of an optional parameter.
        /// </summary>
        /// <param name="key">The parameter</param>
        /// <param name="defaultValue">Value returned when ModParams does not hold the key</param>
        /// <returns>The parameter's value, or defaultValue</returns>
        protected double SearchParams(ModulationParameters key, double defaultValue)
        {
            double value;
            return ModParams.TryGetValue(key, out value) ? value : defaultValue;
        }

        #endregion

        #region Sample rate arithmetic

        /// <summary>
        /// Doubles sampleRate while the doubled rate stays within MaxSampleRate and one period
        /// still fits in MAX_NUM_SAMPLES. Doubling keeps a whole number of samples per period.
        /// </summary>
        /// <param name="sampleRate">Sample rate to raise</param>
        /// <param name="period">Length of the waveform in seconds</param>
        /// <returns>The raised sample rate</returns>
        protected double MaximizeSampleRate(double sampleRate, double period)
        {
            while (sampleRate * 2 <= MaxSampleRate && Math.Round(sampleRate * 2 * period) <= MAX_NUM_SAMPLES)
                sampleRate *= 2;

            return sampleRate;
        }

        /// <summary>
        /// The largest frequency that both rates are whole multiples of (their greatest common
        /// divisor, the product of their common prime factors), taken over the integer parts of
        /// the rates. Its inverse is the shortest time holding whole cycles of both.
        /// </summary>
        /// <param name="sampleRate">First rate in Hz, at least 1</param>
        /// <param name="rate">Second rate in Hz, at least 1</param>
        /// <returns>The common frequency in Hz</returns>
        protected double ComputeCommonProduct(double sampleRate, double rate)
        {
            long a = (long)sampleRate;
            long b = (long)rate;
            while (b != 0)
            {
                long remainder = a % b;
                a = b;
                b = remainder;
            }

            return a;
        }

        /// <summary>
        /// The prime factors of a number, in ascending order, each repeated as often as it
        /// divides the number; e.g. 12 gives {2, 2, 3}.
        /// </summary>
        /// <param name="number">The number to factor</param>
        /// <returns>The factors; empty for numbers below 2</returns>
        protected int[] PrimeFactors(int number)
        {
            var factors = new List<int>();
            long remaining = number;

            for (long factor = 2; factor * factor <= remaining; factor++)
            {
                while (remaining % factor == 0)
                {
                    factors.Add((int)factor);
                    remaining /= factor;
                }
            }

            if (remaining > 1)
                factors.Add((int)remaining);

            return factors.ToArray();
        }

        /// <summary>
        /// Fills duration seconds with a shape of the given rate. SampleRate becomes
        /// SHAPE_SAMPLES_PER_PERIOD samples per period, raised to minSampleRate and then lowered to
        /// maxSampleRate, each time to a whole number of samples per period.
        /// </summary>
        /// <param name="shape">Value of sample k of a period of n samples, given (k, n)</param>
        private double[] CreateShape(double rate, double duration, double minSampleRate, double maxSampleRate, Func<int, int, double> shape)
        {
            SampleRate = SHAPE_SAMPLES_PER_PERIOD * rate;
            if (SampleRate < minSampleRate)
                SampleRate = Math.Ceiling(minSampleRate / rate) * rate;

            if (SampleRate > maxSampleRate)
                SampleRate = Math.Floor(maxSampleRate / rate) * rate;

            int samplesPerPeriod = (int)Math.Round(SampleRate / rate);
            var waveform = new double[(int)Math.Round(duration * SampleRate)];
            for (int i = 0; i < waveform.Length; i++)
                waveform[i] = shape(i % samplesPerPeriod, samplesPerPeriod);

            return waveform;
        }

        #endregion

        #region Modulating waveforms

        /// <summary>
        /// A sine sin(2*pi*rate*t + phase), t = 0, 1/SampleRate, ..., over duration seconds.
        /// Sets SampleRate to sampleRate, or, above maxSampleRate, to the largest whole multiple
        /// of |rate| within it. A negative rate gives the tone at the negative frequency.
        /// </summary>
        /// <param name="rate">Tone frequency in Hz</param>
        /// <param name="phase">Phase of the first sample in radians (pi/2 gives a cosine)</param>
        /// <param name="duration">Length in seconds</param>
        /// <param name="sampleRate">Requested sample rate</param>
        /// <param name="maxSampleRate">Largest allowed sample rate</param>
        /// <param name="waveform">The sine</param>
        protected void CreateSine(double rate, double phase, double duration, double sampleRate, double maxSampleRate, out double[] waveform)
        {
            SampleRate = sampleRate;
            if (SampleRate > maxSampleRate)
                SampleRate = Math.Floor(maxSampleRate / Math.Abs(rate)) * Math.Abs(rate);

            int numSamples = (int)Math.Round(duration * SampleRate);
            double w = 2 * Math.PI * rate / SampleRate;

            waveform = new double[numSamples];
            for (int i = 0; i < numSamples; i++)
                waveform[i] = Math.Sin(w * i + phase);
        }

        /// <summary>
        /// Two cosines, (1 - amplitude2)*cos(2*pi*rate*t) + amplitude2*cos(2*pi*rate2*t), over one
        /// common period of both rates (1 / ComputeCommonProduct), so both complete whole
        /// cycles; the peak is 1. Sets SampleRate to sampleRate, rounded up to a whole number of
        /// samples in that period; it is not limited to MaxSampleRate here.
        /// </summary>
        /// <param name="rate">First tone in Hz</param>
        /// <param name="rate2">Second tone in Hz</param>
        /// <param name="amplitude2">Relative amplitude of the second tone, 0 to 1</param>
        /// <param name="sampleRate">Requested sample rate</param>
        /// <param name="waveform">The dual sine</param>
        protected void CreateDualSine(double rate, double rate2, double amplitude2, double sampleRate, out double[] waveform)
        {
            double arbTime = 1.0 / ComputeCommonProduct(rate, rate2);
            SampleRate = Math.Ceiling(sampleRate * arbTime) / arbTime;

            int numSamples = (int)Math.Round(arbTime * SampleRate);
            double w1 = 2 * Math.PI * rate / SampleRate;
            double w2 = 2 * Math.PI * rate2 / SampleRate;

            waveform = new double[numSamples];
            for (int i = 0; i < numSamples; i++)
                waveform[i] = (1 - amplitude2) * Math.Cos(w1 * i) + amplitude2 * Math.Cos(w2 * i);
        }

        /// <summary>
        /// A triangle of the given rate over duration seconds: -1 at the start of each period,
        /// rising to +1 at its middle and falling back. SampleRate is set as for every shape (see
        /// CreateShape).
        /// </summary>
        /// <param name="rate">Triangle frequency in Hz</param>
        /// <param name="duration">Length in seconds</param>
        /// <param name="minSampleRate">Smallest allowed sample rate</param>
        /// <param name="maxSampleRate">Largest allowed sample rate</param>
        /// <param name="waveform">The triangle</param>
        protected void CreateTriangleWave(double rate, double duration, double minSampleRate, double maxSampleRate, out double[] waveform)
        {
            waveform = CreateShape(rate, duration, minSampleRate, maxSampleRate, (k, n) => 1 - 2 * Math.Abs(2.0 * k / n - 1));
        }

        /// <summary>
        /// A square wave of the given rate over duration seconds: +1 for the first half of each
        /// period, -1 for the second. SampleRate is set as for every shape (see CreateShape).
        /// </summary>
        /// <param name="rate">Square wave frequency in Hz</param>
        /// <param name="duration">Length in seconds</param>
        /// <param name="minSampleRate">Smallest allowed sample rate</param>
        /// <param name="maxSampleRate">Largest allowed sample rate</param>
        /// <param name="waveform">The square wave</param>
        protected void CreateSquareWave(double rate, double duration, double minSampleRate, double maxSampleRate, out double[] waveform)
        {
            waveform = CreateShape(rate, duration, minSampleRate, maxSampleRate, (k, n) => 2 * k < n ? 1.0 : -1.0);
        }

        /// <summary>
        /// A rising ramp of the given rate over duration seconds, from -1 to +1 in each period.
        /// Each sample takes the ramp's value at the middle of its sample interval, so a period
        /// averages 0. SampleRate is set as for every shape (see CreateShape).
        /// </summary>
        /// <param name="rate">Ramp frequency in Hz</param>
        /// <param name="duration">Length in seconds</param>
        /// <param name="minSampleRate">Smallest allowed sample rate</param>
        /// <param name="maxSampleRate">Largest allowed sample rate</param>
        /// <param name="waveform">The ramp</param>
        protected void CreateRampUp(double rate, double duration, double minSampleRate, double maxSampleRate, out double[] waveform)
        {
            waveform = CreateShape(rate, duration, minSampleRate, maxSampleRate, (k, n) => (2.0 * k + 1) / n - 1);
        }

        #endregion
    }
}

/*
 * Generates internal AM and FM modulation waveforms through ModulationFactory. Each generator is
 * capped at a 1 MHz sample rate and a 20-sample minimum length. The tests check the sample rate
 * Generate chooses, the interleaved I/Q samples, the RMS value in dB, and the rate and depth
 * limits that Generate enforces by throwing.
 */
using System;
using Keysight.ModularInstruments.Core.ModulationLib;
using Keysight.ModularInstruments.Core.Utility;
using Xunit;

namespace Core.Tests.Modulation
{
    public class ModulationTests
    {
        private static ModulationGenerator Create(InternalModulationTypes type, double rate, double depth)
        {
            // Out-of-range parameters surface as an InvalidParameterException from Generate, not
            // from the setters.
            var generator = ModulationFactory.CreateGenerator(type, new ErrorLog("Modulation"));
            generator.Rate = rate;
            generator.Depth = depth;
            generator.MaxSampleRate = 1e6;
            generator.NumSamplesMin = 20;
            return generator;
        }

        [Fact]
        public void AmSineFollowsTheEnvelopeAndIsRepeatedToTheMinimumLength()
        {
            // 1 kHz rate with a depth of 0.5.
            var am = Create(InternalModulationTypes.AM, 1e3, 0.5);

            Assert.True(am.Generate());

            // 8 samples per period at 8 kHz, repeated 3 times to reach 20 samples.
            Assert.Equal(8e3, am.SampleRate);
            Assert.Equal(2 * 24, am.InterleavedIQ.Length);
            for (int k = 0; k < 24; k++)
            {
                Assert.Equal((1 + 0.5 * Math.Cos(2 * Math.PI * k / 8)) / 1.5, am.InterleavedIQ[2 * k], 9);
                Assert.Equal(0.0, am.InterleavedIQ[2 * k + 1]);
            }
            // RMS magnitude over peak: sqrt(1 + 0.5 * 0.5 / 2) / 1.5.
            Assert.Equal(20 * Math.Log10(1.5 / Math.Sqrt(1.125)), am.RMS, 9);
            // This is expected in dB: 1.5 / sqrt(1.125) ≈ 1.414, which is about 3.01 dB. After a
            // successful Generate, ValidWaveform is true.
            Assert.True(am.ValidWaveform);
        }

        [Fact]
        public void FmSineHasConstantMagnitudeAndPeaksAtTheDeviation()
        {
            // 1 kHz rate with a 5 kHz deviation.
            var fm = Create(InternalModulationTypes.FM, 1e3, 5e3);
            fm.ModulatingWaveform = ModulatingWaveforms.Sinewave;

            Assert.True(fm.Generate());

            // 8 * ceil(5001 / 1000) * 1000 = 48 kHz, one period of 48 samples.
            Assert.Equal(48e3, fm.SampleRate);
            // 48 samples already meet the 20-sample minimum, so the single period is not repeated.
            Assert.Equal(2 * 48, fm.InterleavedIQ.Length);
            // The envelope is constant, so peak equals RMS and the ratio is 0 dB.
            Assert.Equal(0.0, fm.RMS, 9);
            double peakFrequency = 0;
            for (int k = 0; k < 48; k++)
            {
                double i = fm.InterleavedIQ[2 * k], q = fm.InterleavedIQ[2 * k + 1];
                // Every sample lies on the unit circle.
                Assert.Equal(1.0, i * i + q * q, 9);
                // n wraps to 0, so the last sample is compared with the first. This holds because
                // the buffer is exactly one period.
                int n = (k + 1) % 48;
                double step = Math.Atan2(fm.InterleavedIQ[2 * n + 1], fm.InterleavedIQ[2 * n]) - Math.Atan2(q, i);
                // A raw atan2 difference can jump by nearly 2π where the phase crosses ±π.
                // IEEERemainder folds it back into [-π, π].
                step = Math.IEEERemainder(step, 2 * Math.PI);
                peakFrequency = Math.Max(peakFrequency, Math.Abs(step) * fm.SampleRate / (2 * Math.PI));
            }
            // A 5 kHz deviation is a step of 2π * 5000 / 48000 ≈ 0.654 rad. Discrete samples can
            // miss the exact peak, so the range allows slightly less.
            Assert.InRange(peakFrequency, 4.95e3, 5e3);
        }

        [Fact]
        public void ParametersOutOfRangeAreRefusedThroughTheErrorLog()
        {
            // A depth of 1.5 is refused, and the generator is then left without a valid waveform.
            var am = Create(InternalModulationTypes.AM, 1e3, 1.5);
            Assert.Throws<InvalidParameterException>(() => am.Generate());
            Assert.False(am.ValidWaveform);

            // A 600 kHz rate is refused under the 1 MHz sample-rate cap.
            var fm = Create(InternalModulationTypes.FM, 600e3, 1e3);
            Assert.Throws<InvalidParameterException>(() => fm.Generate());
        }

        [Fact]
        public void FmRampIsLimitedToItsOwnMaximumRate()
        {
            // MaxSampleRate / 8: above the square wave's limit (/ 16), within the ramp's.
            var fm = Create(InternalModulationTypes.FM, 125e3, 10e3);
            fm.ModulatingWaveform = ModulatingWaveforms.RampDown;
            Assert.True(fm.Generate());

            // 130 kHz is above 1e6 / 8 = 125 kHz.
            fm.Rate = 130e3;
            Assert.Throws<InvalidParameterException>(() => fm.Generate());
        }
    }
}

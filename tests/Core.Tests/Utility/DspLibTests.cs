using System;
using Keysight.ModularInstruments.Core.DspLib;
using Xunit;

namespace Core.Tests.Utility
{
    public class DspLibTests
    {
        /// <summary>
        /// The resampler's fixed delay in input samples (its 127-tap prefilter and its 17-tap
        /// interpolator together): output k of a stream started with t = 0 is the input at k*dt - 72.5.
        /// </summary>
        private const double Latency = 72.5;

        [Fact]
        public void ResamplerTurnsASineIntoTheSameSineAtTheNewRate()
        {
            const double f = 0.05;   // cycles per input sample
            const double dt = 0.75;  // input samples per output sample: 4/3 the input rate
            var real = new double[400];
            var complex = new Complex[400];
            for (int i = 0; i < real.Length; i++)
            {
                real[i] = Math.Sin(2 * Math.PI * f * i);
                complex[i].re = Math.Cos(2 * Math.PI * f * i);
                complex[i].im = real[i];
            }

            var realOut = new double[600];
            var complexOut = new Complex[600];
            int ix = 0, iy = 0;
            double t = 0;
            new ResamplerNyquist().Resample(real, realOut, ref ix, ref iy, ref t, dt, true);
            // All 400 inputs are taken, and outputs go on until t reaches 1: 535 * 0.75 = 401.25.
            Assert.Equal(400, ix);
            Assert.Equal(535, iy);
            int ixc = 0, iyc = 0;
            double tc = 0;
            new ResamplerNyquist().Resample(complex, complexOut, ref ixc, ref iyc, ref tc, dt, true);
            Assert.Equal(535, iyc);

            // From output 200 on, the whole filter history holds input samples.
            for (int k = 200; k < iy; k++)
            {
                double phase = 2 * Math.PI * f * (k * dt - Latency);
                Assert.Equal(Math.Sin(phase), realOut[k], 1e-6);
                Assert.Equal(Math.Cos(phase), complexOut[k].re, 1e-6);
                Assert.Equal(Math.Sin(phase), complexOut[k].im, 1e-6);
            }
        }

        [Fact]
        public void PolynomialProductsOverGF2()
        {
            // FIPS-197 4.2: {57} * {83} = {c1} modulo the AES polynomial x^8+x^4+x^3+x+1.
            Assert.Equal(0xC1UL, BinPoly.Mult(0x57UL, 0x83UL, 0x11BUL));

            // (x^65 + 1)^2 = x^130 + 1 = x(x + 1) + 1 modulo x^129 + x + 1, across 64-bit words.
            UIntArb a = "20000000000000001";
            Assert.Equal("7", BinPoly.Mult(a, a, (UIntArb)"200000000000000000000000000000003").ToString());

            // Zero from a string equals zero from an int, and no value equals null.
            Assert.True((UIntArb)"0" == (UIntArb)0);
            Assert.False(a == null);
        }
    }
}

/*
 * Changes the sample rate of a stream of real or complex samples. Each input sample passes through
 * a symmetric 127-tap FIR filter into a short history of 17 filtered values. Each output is a
 * weighted sum of that history, with weights read from a table at the fractional position t. The
 * tables q, dq and ddq are static, built once by the first constructor and read by every instance,
 * while the delay lines belong to one instance, so each stream needs its own object. Resample
 * keeps its place in ix, iy and t through ref parameters and keeps its delay lines between calls,
 * so a stream can be fed in successive buffers.
 */
using System;

namespace Keysight.ModularInstruments.Core.DspLib
{
    /// <summary>
    /// Class to resample data with exact Nyquist sample rates.
    /// </summary>
    public class ResamplerNyquist
    {
        /// <summary>
        /// Prepare interpolation polynomials and delay lines.
        /// </summary>
        public ResamplerNyquist()
        {
            // prepare delay lines:
            c = new double[NTAP];
            // s keeps the last TLEN filtered values, newest at index 0.
            s = new double[TLEN];
            ci = new Complex[NTAP];
            // The complex overload has its own pair of delay lines, so real and complex streams on
            // one instance don't disturb each other.
            si = new Complex[TLEN];

            // fill the coefficient banks
            lock (tableLock)
            if (q == null)
            {
                // Get polynomial coefficients 
                double[] a = new double[] 
                {
                    1.0,
                    5.3566247639453,
                    9.84797813995513,
                    8.71765636168918,
                    4.15804063388245,
                    1.0438917074577,
                    0.116873745357982,
                    0.00593331506415812,
                    0.00133442398338187,
                    0.000120029168063763,
                    1.95347045213335e-07,
                    1.87468832243929e-08,
                    -1.43201462768287e-07,
                    7.99253255205914e-07
                };

                // now compute the 2176 coefficients by evaluating the polynomial and its derivatives
                q = new double[2176];
                // The tables have TLEN*NSAMP = 17*128 entries: for t in [0,1) Resample reads
                // entries i0, i0+128, ..., i0+16*128, and the last of these stays below 2176.
                dq = new double[2176];
                ddq = new double[2176];

                // funky constants:
                double ts = 0.0028874932477847364;
                // e starts as the cosine series at -π, where cos(πj) alternates in sign, giving
                // a[0]-a[1]+a[2]-... as summed below.
                double e = 0;

                // get initial value
                for (int i = 0; i < a.Length; ++i)
                    e += ((i & 1) == 0) ? a[i] : -a[i];

                for (int i = 0; i < 2176; ++i)
                {
                    // q[i] takes the value at the current point; dq and ddq are then set from the
                    // next point and the midpoint between them.
                    q[i] = (e / TLEN);
                    // get value at slightly advanced point:
                    double f2 = (i + 1) * ts - Math.PI;
                    e = 0;
                    for (int j = 0; j < a.Length; ++j)
                        e += (a[j] * Math.Cos(f2 * j));
                    f2 -= ts / 2.0;  // midway
                    double ym = 0;
                    for (int j = 0; j < a.Length; ++j)
                        ym += (a[j] * Math.Cos(f2 * j));
                    // calc derivatives
                    dq[i] = (e / TLEN) - q[i];
                    // Together dq and ddq give a quadratic in the fraction s1 through three
                    // points: s1=0 gives q, s1=1 gives q+dq (the next value), and s1=0.5 gives
                    // q+dq/2+ddq/4, which works out to ym/TLEN, the midpoint value.
                    ddq[i] = (4 * ym / TLEN) - 2 * (e / TLEN + q[i]);
                }
            }
        }

        // -----public interface functions --------

        public void Resample(double[] x, double[] y, ref int ix, ref int iy, ref double t, double dt, bool rst)
        {
            int i1, i2, i0;
            double f;
            int lx = x.Length;
            int ly = y.Length;

            // rst clears only the delay lines; ix, iy and t stay as passed, so the caller sets
            // them when starting a fresh stream.
            if (rst)  // clear delay lines
            {
                for (i1 = 0; i1 < NTAP; i1++)
                    c[i1] = 0;
                for (i1 = 0; i1 < TLEN; i1++)
                    s[i1] = 0;
            }

            // Runs until y is full, or until x is used up while no output is due (t>=1). The
            // caller then calls again with more data, and ix, iy and t carry on from where they
            // stopped.
            while ((ix < lx || t < 1) && iy < ly)
            {
                // t counts in input-sample units: each new input sample moves it back by one and
                // each output moves it forward by dt. Example: with dt=0.5 two outputs are
                // produced per input sample.
                while (t >= 1 && ix < lx)
                {
                    // advance tapped delay line
                    for (i1 = 126; i1 > 0; i1--)
                        c[i1] = c[i1 - 1];
                    // c holds the last 127 raw inputs, newest at index 0, shifted one place per
                    // input.
                    c[0] = x[ix++];
                    for (i1 = 16; i1 > 0; i1--)
                        s[i1] = s[i1 - 1];
                    // evaluate FIR at position t
                    i1 = 0; f = 0; i2 = 126;
                    // tap holds 64 values for the symmetric 127-tap filter, so mirrored samples
                    // are added first and multiplied once; the loop stops at i1=i2=63, the centre
                    // tap.
                    while (i1 < i2)       // do half of the taps normally
                    {
                        f += (tap[i1]) * (c[i1] + c[i2]);
                        i1++; i2--;
                    }
                    if ((i1 == i2))  // centre tap
                        f += (tap[i1]) * c[i1];
                    s[0] = f;
                    t--;
                    // (do the interpolation in separate loop)
                }
                if (t < 1)
                {
                    // interpolate values in circular buffer
                    i0 = (int)Math.Floor(t * NSAMP);
                    // Example: t=0.3 gives t*128=38.4, so i0=38, s1=0.4 and s2=0.24.
                    double s1 = t * NSAMP - i0;
                    double s2 = s1 * (1.0 - s1); // pseudo-badly conditioned curvature

                    i1 = 0; f = 0;
                    while (i1 < TLEN)
                    {
                        // Table entries NSAMP apart weight the 17 filtered values, each weight
                        // found by the quadratic built in the constructor.
                        f += (q[i0] + dq[i0] * s1 + ddq[i0] * s2) * s[i1++];
                        i0 += NSAMP;
                    }
                    y[iy++] = f;
                    // When t reaches 1 or more, the outer loop pulls in more input before the next
                    // output.
                    t += dt;
                }
            }

        }       // resample

        // complex version:

        public void Resample(Complex[] x, Complex[] y, ref int ix, ref int iy, ref double t, double dt, bool rst)
        {
            int i1, i2, i0, lx, ly;
            Complex fc;

            lx = x.Length;
            ly = y.Length;

            if (rst)  // clear delay lines
            {
                for (i1 = 0; i1 < NTAP; i1++)
                    ci[i1].re = ci[i1].im = 0;
                for (i1 = 0; i1 < TLEN; i1++)
                    si[i1].re = si[i1].im = 0;
            }

            // Same flow as the real overload, working on ci and si.
            while ((ix < lx || t < 1) && iy < ly)
            {
                while (t >= 1 && ix < lx)
                {
                    // advance tapped delay line
                    for (i1 = 126; i1 > 0; i1--)
                        ci[i1] = ci[i1 - 1];
                    ci[0] = x[ix++];
                    for (i1 = 16; i1 > 0; i1--)
                        si[i1] = si[i1 - 1];
                    // evaluate FIR at position t
                    i1 = 0; fc = (Complex)0.0;
                    i2 = 126;
                    while (i1 < i2)       // do half of the taps normally
                    {
                        fc = fc + (tap[i1]) * (ci[i1] + ci[i2]);
                        i1++; i2--;
                    }
                    if ((i1 == i2))  // centre tap
                        fc = fc + (tap[i1]) * ci[i1];
                    si[0] = fc;
                    t--;
                    // (do the interpolation in separate loop)
                }

                if (t < 1)
                {
                    // interpolate values in circular buffer
                    i0 = (int)Math.Floor(t * NSAMP);
                    double s1 = t * NSAMP - i0;
                    double s2 = s1 * (1.0 - s1); // pseudo-badly conditioned curvature
                    i1 = 0; fc = (Complex)0.0;
                    while (i1 < TLEN)
                    {
                        fc += (q[i0] + dq[i0] * s1 + ddq[i0] * s2) * si[i1++];
                        i0 += NSAMP;
                    }
                    y[iy++] = fc;
                    t += dt;
                }
            }
        }       // resample


        // -------private members------
#pragma warning disable 169
        private const int NTAP = 127;  // number of FIR taps
        private const int TLEN = 17;   // max number of taps in FIR window
        private const int NSAMP = 128;  // number of interpolation periods to sample FIR at
#pragma warning restore 169

        private double[] c;  // coefficient delay line
        private double[] s;  // sample delay line
        private Complex[] ci;  // coefficient delay line
        private Complex[] si;  // sample delay line

        private static double[] tap = new double[] {
                 1.5389459852803e-07,
                -6.56941051104712e-07,
                 1.19522693179708e-06,
                 9.29640099440602e-08,
                -6.72858571571561e-06,
                 2.47329258140469e-05,
                -6.06190016242867e-05,
                 0.000121032180163483,
                -0.000207991161644048,
                 0.000318599780896113,
                -0.000439643809276298,
                 0.000552338164068437,
                -0.000630867864909944,
                 0.000658499383760695,
                -0.000631431651616071,
                 0.000585886302465837,
                -0.000595243058486449,
                 0.000793201430747239,
                -0.00133571148667137,
                 0.00239976487916736,
                -0.00408671215135875,
                 0.00640935571222917,
                -0.00916351389751525,
                 0.0119953064706835,
                -0.0143368479087538,
                 0.0157043518464633,
                -0.0157684369212193,
                 0.0149357785735037,
                -0.0143737252972808,
                 0.0166182563719633,
                -0.0249694628445065,
                 0.043626910428734,
                -0.0757974611051955,
                 0.123344768299257,
                -0.183843804939347,
                 0.251362462639355,
                -0.314358549894319,
                 0.360955784070472,
                -0.379872542423909,
                 0.372484251400699,
                -0.354603475923026,
                 0.371447671207687,
                -0.488970022442609,
                 0.800655023325122,
                -1.39193979093456,
                 2.33324053540937,
                -3.61524095413177,
                 5.15418815189693,
                -6.73259228493103,
                 8.08761698620946,
                -8.91370312542238,
                 9.10385561079347,
                -8.80202498449757,
                 8.75287405971805,
                -10.1982101877878,
                 15.1077143664599,
                -25.5388394731327,
                 43.5355034645634,
                -69.7560637120192,
                 103.393561056475,
                -140.616694087594,
                 175.872526218784,
                -201.3254429069,
                 211.077458177745
            };


        /// <summary>
        /// Guards the one-time fill of the static tables when instances are created on several
        /// threads at once.
        /// </summary>
        private static readonly object tableLock = new object();
        static double[] q;
        static double[] dq;
        static double[] ddq;
    }
}

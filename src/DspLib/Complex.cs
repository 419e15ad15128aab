namespace Keysight.ModularInstruments.Core.DspLib
{
    /// <summary>
    /// A complex number with public real (re) and imaginary (im) parts, as the resampler and the
    /// flatness tables use it.
    /// </summary>
    public struct Complex
    {
        /// <summary>
        /// Real part.
        /// </summary>
        public double re;

        /// <summary>
        /// Imaginary part.
        /// </summary>
        public double im;

        /// <summary>
        /// Creates re + j im (used by the operators).
        /// </summary>
        private Complex(double re, double im)
        {
            this.re = re;
            this.im = im;
        }

        /// <summary>
        /// The real number d as a complex number (imaginary part 0).
        /// </summary>
        public static explicit operator Complex(double d)
        {
            return new Complex(d, 0.0);
        }

        /// <summary>
        /// Sum of a and b.
        /// </summary>
        public static Complex operator +(Complex a, Complex b)
        {
            return new Complex(a.re + b.re, a.im + b.im);
        }

        /// <summary>
        /// The real number a times b.
        /// </summary>
        public static Complex operator *(double a, Complex b)
        {
            return new Complex(a * b.re, a * b.im);
        }
    }
}

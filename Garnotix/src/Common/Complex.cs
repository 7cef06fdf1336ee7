/*
 * Represents a complex number as a mutable value type that stores only its rectangular parts, the
 * real and imaginary doubles. The polar properties (Arg in radians, Angle in degrees, Abs as the
 * magnitude) are computed from those parts on each read, and their setters write the result back
 * into them. The operators build new values, and each named static method just applies its
 * operator. Because this is a struct, a setter changes only the copy it is called on.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Garnotix.Common
{
    [CLSCompliant(true)]
    public struct Complex
    {
        private double m_real;
        private double m_imaginary;

        public Complex(double real, double imaginary)
        {
            m_real = real;
            m_imaginary = imaginary;
        }

        public double Real { get { return m_real; } set { m_real = value; } }

        public double Imaginary { get { return m_imaginary; } set { m_imaginary = value; } }

        public double Arg
        {
            get { return Math.Atan2(m_imaginary, m_real); }
            // Keeps the current magnitude and rebuilds both parts at the new angle. For (3,4),
            // setting Arg to 0 gives (5,0), and a zero number stays zero.
            set
            {
                double abs = Abs;
                m_real = abs * Math.Cos(value);
                m_imaginary = abs * Math.Sin(value);
            }
        }

        public double Angle
        {
            get { return 180 / Math.PI * Arg; }
            // Converts degrees to radians and goes through the Arg setter, so 90 gives π/2.
            set { Arg = value * Math.PI / 180; }
        }

        public double Abs
        {
            get { return MathEx.EuclideanNorm(m_real, m_imaginary); }
            [SuppressMessage("Microsoft.Globalization",
                "CA1303:DoNotPassLiteralsAsLocalizedParameters",
                MessageId = "System.ArgumentException.#ctor(System.String)")]
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("Abs cannot be negative.");
                }
                // Setting zero clears both parts, so the phase is lost and a later non-zero Abs
                // starts again on the real axis.
                if (value == 0)
                {
                    m_real = m_imaginary = 0;
                }
                else if (Abs == 0)
                {
                    // A zero number has no phase to keep, so it takes Arg 0: the real part.
                    m_real = value;
                }
                else
                {
                    // Scaling both parts by the same factor keeps the angle. For (3,4) with Abs 5,
                    // setting 10 gives a factor of 2 and the result (6,8).
                    double factor = value / Abs;
                    m_real *= factor;
                    m_imaginary *= factor;
                }
            }
        }

        //Binary arithmetic
        public static Complex operator +(Complex first, Complex second)
        {
            if (first == null)
                throw new ArgumentNullException("first");
            if (second == null)
                throw new ArgumentNullException("second");
            return new Complex(first.m_real + second.m_real, first.m_imaginary + second.m_imaginary);
        }

        public static Complex Add(Complex first, Complex second)
        {
            return first + second;
        }

        public static Complex operator -(Complex first, Complex second)
        {
            if (first == null)
                throw new ArgumentNullException("first");
            if (second == null)
                throw new ArgumentNullException("second");
            Complex result = new Complex();
            result.m_real = first.m_real - second.m_real;
            result.m_imaginary = first.m_imaginary - second.m_imaginary;
            return result;
        }

        public static Complex Subtract(Complex first, Complex second)
        {
            return first - second;
        }

        public static Complex operator *(Complex first, Complex second)
        {
            if (first == null)
                throw new ArgumentNullException("first");
            if (second == null)
                throw new ArgumentNullException("second");
            Complex result = new Complex();
            // Expands (a+bi)(c+di) using i² = -1. For example, (1+2i)(3+4i) = (3-8) + (4+6)i =
            // -5+10i.
            result.m_real = first.m_real * second.m_real - first.m_imaginary * second.m_imaginary;
            result.m_imaginary = first.m_real * second.m_imaginary + first.m_imaginary * second.m_real;
            return result;
        }

        public static Complex Multiply(Complex first, Complex second)
        {
            return first * second;
        }

        public static Complex operator /(Complex first, Complex second)
        {
            if (first == null)
                throw new ArgumentNullException("first");
            if (second == null)
                throw new ArgumentNullException("second");
            Complex result = new Complex();
            // Multiplies by the conjugate of second and divides by its squared magnitude. For
            // example, (-5+10i)/(3+4i) has div 25, giving real (-15+40)/25 = 1 and imaginary
            // (30+20)/25 = 2. When second is zero, div is 0 and the parts follow double rules,
            // becoming NaN or infinity.
            double div = second.m_real * second.m_real + second.m_imaginary * second.m_imaginary;
            result.m_real = (first.m_real * second.m_real + first.m_imaginary * second.m_imaginary) / div;
            result.m_imaginary = (first.m_imaginary * second.m_real - first.m_real * second.m_imaginary) / div;
            return result;
        }

        public static Complex Divide(Complex first, Complex second)
        {
            return first / second;
        }

        public static bool operator ==(Complex first, Complex second)
        {
            if (first == null)
                throw new ArgumentNullException("first");
            if (second == null)
                throw new ArgumentNullException("second");
            // Compares both parts exactly, with no tolerance, so results that differ by rounding
            // count as unequal.
            return first.m_real == second.m_real && first.m_imaginary == second.m_imaginary;
        }

        public static bool operator !=(Complex first, Complex second)
        {
            return !(first == second);
        }

        public override bool Equals(object obj)
        {
            // The exact type check makes any object that is not a boxed Complex compare unequal.
            if (obj == null || GetType() != obj.GetType())
                return false;
            return this == (Complex)obj;
        }

        public override int GetHashCode()
        {
            // Combines the hashes of both parts with XOR, so values that are equal under == get
            // equal hashes.
            return m_real.GetHashCode() ^ m_imaginary.GetHashCode();
        }

        public override string ToString()
        {
            // Formats the numbers with the UI culture, not the formatting culture. A negative
            // imaginary part prints as "3 + -4i".
            return String.Format(Thread.CurrentThread.CurrentUICulture, "{0} + {1}i", m_real, m_imaginary);
        }
    }
}

using System;
using System.Diagnostics.CodeAnalysis;

namespace Garnotix.Common
{
	//! Class containing mathematical methods.
	[SuppressMessage("Microsoft.Naming", "CA1706:ShortAcronymsShouldBeUppercase")]
	public static class MathEx
	{
		//! Squares the passed value.
		//! \param argument The value which shall be squared.
		//! \returns The passed value squared.
		public static Double Sqr(Double argument)
		{
			return(argument * argument);
		}

		//! Rounds a number to a multiple the given number.
		//! \param value The value which shall be rounded.
		//! \param accuracy The accuracy of the rounding.
		//! \returns The value rounded to the nearest multiple.
		public static Decimal Round(Decimal value, Decimal accuracy)
		{
			if(accuracy < 0.0M)
				throw new ArgumentException("accuracy can not be a negative value", "accuracy");

			// A zero accuracy returns the value unchanged instead of dividing by zero.
			if(accuracy == 0.0M)
				return(value);

			// Halves round away from zero. For example, 7.25 with accuracy 0.5 gives 14.5 steps,
			// rounded to 15, so the result is 7.5; a value of -2.5 with accuracy 1 gives -3.
			return(Math.Round(value / accuracy, MidpointRounding.AwayFromZero) * accuracy);
		}

		//! Rounds a number to a multiple of the given number.
		//! \param value The value which shall be rounded.
		//! \param accuracy The accuracy of the rounding.
		//! \returns The value rounded to the nearest multiple.
		public static Double Round(Double value, Double accuracy)
		{
			if(accuracy < 0.0)
				throw new ArgumentException("accuracy can not be a negative value", "accuracy");

			if(accuracy == 0.0)
				return(value);

			// Floor(x + 0.5) rounds halves upward, so -2.5 with accuracy 1 gives -2, unlike the
			// Decimal overload, which gives -3.
			return(Math.Floor(value / accuracy + 0.5) * accuracy);
		}

		//! Gets the decimals of a number.
		//! \param value The value which shall be split in its decimals.
		//! \returns The decimals of the passed number.
		public static Decimal Fraction(Decimal value)
		{
			if(value < 0.0M)
				throw new ArgumentException("Non-negative value expected");

			// For a non-negative value, Floor equals truncation. For example, 3.75 gives 0.75.
			return(value - Math.Floor(value));
		}

		//! Gets the decimals of a number.
		//! \param value The value which shall be split in its decimals.
		//! \returns The decimals of the passed number.
		public static Double Fraction(Double value)
		{
			// Negative input is allowed here, and because Floor rounds down, -1.25 gives 0.75.
			return(value - Math.Floor(value));
		}

		//! Calculates the power of a number using repeated squaring.
		//! \param x The number which shall be raised.
		//! \param y The exponent for raising the number.
		//! \returns The number to the power of the passed exponent.
		public static Decimal Pow(Decimal x, Int32 y)
		{
			if (y < 0)
			{
				y = -y;
				// A negative exponent inverts the base, so x = 0 throws a DivideByZeroException.
				x = 1.0M / x;
			}

			// For example, with x = 3 and y = 5 (binary 101), tmp starts at 3, x becomes 9 and
			// then 81, and only the top bit multiplies again, so 3·81 = 243.
			Decimal tmp = ((y & 1) == 1) ? x : 1.0M;

			while ((y = (y >> 1)) > 0)
			{
				x *= x;
				if ((y & 1) == 1)
					tmp *= x;
			}

			return(tmp);
		}

		//! Gets the power of ten which is not larger than the passed number.
		//! \param number The number which is checked
		//! \returns The power of ten which corresponds to the passed argument
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId="OfTen", Justification="The method name refers to the number and not to the English term often")]
		public static Decimal GetPowerOfTen(Decimal number)
		{
			if(number < 0.0M)
				throw new ArgumentException("Non-negative number expected");

			// Zero has no power of ten, so 0 is returned.
			if(number == 0.0M)
				return(0.0M);

			// The calculation goes through Double. For example, 345 gives floor(2.54) = 2, which
			// yields 100, and 0.05 gives 1/0.05 = 20, then ceil(1.30) = 2, which yields 0.01.
			if(number >= 1.0M)
				return(Pow(10.0M, (Int32)Math.Floor(Math.Log10((Double)number))));
			else
				return(Pow(10.0M, -(Int32)Math.Ceiling(Math.Log10(1.0 / (Double)number))));
		}

		//! Gets the power of ten which is smaller than the passed number
		//! \param number The number which is checked
		//! \returns The next smaller power of ten to the passed number.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId="OfTen", Justification="The method name refers to the number and not to the English term often")]
		public static Double GetPowerOfTen(Double number)
		{
			if(number <= 0.0)
				throw new ArgumentException("Positive number expected");

			// For example, 0.5 gives floor(-0.30) = -1, which yields 0.1.
			return(Math.Pow(10.0, Math.Floor(Math.Log10(number))));
		}

		//! Computes √(x²+y²) without overflow or destructive underflow.
		//! Adapted from JAMA, a Java matrix library developed by NIST
		//! <a href="http://math.nist.gov/javanumerics/jama/"/>.
		//! <a href="http://math.nist.gov/javanumerics/jama/jama/Matrix.java.html"/>
		//! \param x
		//! \param y
		//! \returns Euclidean norm.
		public static Double EuclideanNorm(Double x, Double y)
		{
			// Infinity is checked before NaN, so an infinite argument wins even when the other is
			// NaN.
			if (Double.IsInfinity(x) || Double.IsInfinity(y))
				return(Double.PositiveInfinity);

			if (Double.IsNaN(x))
				return(x);

			if (Double.IsNaN(y))
				return(y);

			x = Math.Abs(x);
			y = Math.Abs(y);

			// After the swap, x is the larger magnitude.
			if (x < y)
			{
				Double z = x;
				x = y;
				y = z;
			}

			if (x == 0.0)
				return(x);

			// Scaling by a power of two changes only the exponent, so it adds no rounding error.
			Double scale = (1.0 <= x) ? 1.0/4.0 : 4.0;
			x *= scale;
			y *= scale;

			Double diff = x-y;
			// y is too small to change x, so x alone is the norm.
			if (diff == x)
				return (x / scale);

			// Here x > 2y. Since √(x²+y²) − x = y/(r + √(r²+1)) with r = x/y, the result for 4 and
			// 1 is 4 + 1/8.123 ≈ 4.123.
			if (y < diff)
			{
				Double ratio = x/y;
				return((x + y/(ratio + Math.Sqrt(ratio*ratio+1.0)))/scale);
			}

			const Double SQRT2   = 1.41421356237309514547462185873883;
			const Double SQRT2P1 = 2.41421341896057128906250000000000;
			const Double IEPSILON = 1.4341252375973920717193098159433987088739992413153776254345210674248942307373291015625e-7;

			// In this branch y ≤ x ≤ 2y, so diff/y lies in [0, 1].
			Double ratio2 = diff/y;
			Double ratioSquared = (ratio2+2.0)*ratio2;
			Double whamo = ratioSquared/(SQRT2 + Math.Sqrt(ratioSquared+2.0))+IEPSILON+ratio2+SQRT2P1;
			Double euclid = (x+y/whamo);

			return(euclid/scale);
		}
	}
}

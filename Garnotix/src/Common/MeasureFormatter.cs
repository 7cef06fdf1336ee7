using System;
using System.Text;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace Garnotix.Common
{
    //! Class for formatting and converting measures for doing calculations
	//! with the right unit and format.
	public class MeasureFormatter:INumberFormatter
	{
		private Decimal m_value;
		private Int32 m_exponent;
		private Decimal m_resolution = 0.01M;
		private Int32 m_maxIntegerPlaces = 3;
		private String m_format = "{0:G13}";
		private String m_unit = String.Empty;

		[SuppressMessage("Microsoft.Naming", "CA1718:AvoidLanguageSpecificTypeNamesInParameters", MessageId="1#")]
		[SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters", MessageId="1#")]
		public MeasureFormatter(Decimal resolution, Int32 maxIntegerPlaces, String format, String unit):
			this(resolution, maxIntegerPlaces, format)
		{
			m_unit = unit;
		}

		[SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters", MessageId="1#")]
		[SuppressMessage("Microsoft.Naming", "CA1718:AvoidLanguageSpecificTypeNamesInParameters", MessageId="1#")]
		public MeasureFormatter(Decimal resolution, Int32 maxIntegerPlaces, String format):
			this(resolution, maxIntegerPlaces)
		{
			m_format = format;
		}

		[SuppressMessage("Microsoft.Naming", "CA1718:AvoidLanguageSpecificTypeNamesInParameters", MessageId="1#")]
		[SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters", MessageId="1#")]
		public MeasureFormatter(Decimal resolution, Int32 maxIntegerPlaces)
		{
			SetFormatterSettings(resolution , maxIntegerPlaces);
		}

		//! Copy constructor.
		//! \param formatter The instance to copy.
		public MeasureFormatter(MeasureFormatter formatter)
		{
			PolyReflection.CopyValueTypeFields(formatter, this);
		}

		//! The exact value of the currently hold mantissa.
		public Decimal Mantissa
		{
			get
			{
				return(this.GetRoundedValue(m_value));
			}
		}

		//! The resolution of the measurement parameter.
		public Decimal Resolution
		{
			get{ return(m_resolution);}
		}

		//! The exponent representing the power of ten the formatter has the best
		//! measure precision with.
		public Int32 Exponent
		{
			get{ return(m_exponent);}
		}

		//! The format of the measurement parameter without unit, mantissa and exponent.
		public String Format
		{
			get{ return(m_format);}
			set
			{
				if(m_format == value)
					return;

				m_format = value;
				EventServices.Raise(FormatterChanged, this, EventArgs.Empty);
			}
		}

		//! The unit of the measurement parameter without prefix. If there is no
		//! unit empty string should be set. The unit is used in toString and valuetoString
		//! conversion. For example: m for meters ; N for Newton.
		//!
		//! Please note: When you set the unit, you don't actually modify the exponent.
		//! Please e.g. call SetValue after the unit change.
		public String Unit
		{
			get{ return(m_unit);}
			set
			{
				if(m_unit == value)
					return;

				m_unit = value;
				EventServices.Raise(FormatterChanged, this, EventArgs.Empty);
			}
		}

		//! The unit and prefix combined.
		public String UnitAndPrefix
		{
			get{ return(UnitPrefix + Unit);}
		}

		//! The unit prefix, which is stored in m_exponent and calculated now,
		//! if the unit is empty string the prefix is written down entirely,
		//! otherwise only written down if it is other then 1e0. So one always
		//! gets useful output and strange exponents. For example: k for kilo m;
		//! m for milli N.
		public String UnitPrefix
		{
			get
			{
				if(m_exponent == 0)
					return(String.Empty);

				if(m_unit.Length == 0)
					return(String.Format(System.Globalization.CultureInfo.InvariantCulture, "e{0}", m_exponent));

				switch (m_exponent)
				{
					case -18:
						return("a");
					case -15:
						return("f");
					case -12:
						return("p");
					case -9:
						return("n");
					case -6:
						return("µ");	// the µ char should be in every font
					case -3:
						return("m");
					case 3:
						return("k");
					case 6:
						return("M");
					case 9:
						return("G");
					case 12:
						return("T");
					case 15:
						return("P");
					default:
						return(String.Format(System.Globalization.CultureInfo.InvariantCulture, "e{0}", m_exponent));
				}
			}
		}

		//! Converts the formatter into a decimal type.
		//! \param formatter The instance which shall be converted.
		//! \returns The value held in the instance.
		public static implicit operator Decimal(MeasureFormatter formatter)
		{
			if(formatter == null)
				return(0.0M);
			else
				return (formatter.m_value);
		}

		//! Converts the formatter into a String type.
		//! \param formatter The instance which shall be converted.
		//! \returns The formatted value current value convert to a string.
		public static implicit operator String(MeasureFormatter formatter)
		{
			if(formatter == null)
				return(String.Empty);
			else
				return (formatter.ToString());
		}

		//! Sets a new value for the formatter which shall be converted to String..
		//! Please note: This has no effect on the converted value!
		//! \param value The new value.
		public void SetValue(Decimal value)
		{
			DetermineExponent(value);
		}

		//! Sets a new value for the formatter which shall be converted to String.
		//! Please note: This has no effect on the converted value!
		//! \param value The new value.
		public void SetValue(Double value)
		{
			// call the Decimal version
			this.SetValue((Decimal) value);
		}

		//! This function analyses a set of values and determines which exponent should be used
		//! to represent the measure values in the output text.
		//! \param values The values for determening the best fitting exponent.
		public void DetermineExponent(params Double[] values)
		{
			if(values == null)
				throw new ArgumentNullException("values");

			// convert all doubles to decimal, because all calculations are only dealing with decimals
			Decimal[] decimalValues = new Decimal[values.Length];
			for(Int32 i=0; i<values.Length; i++)
				decimalValues[i] = (Decimal)values[i];

			// call function for decimal type
			this.DetermineExponent(decimalValues);
		}

		//! This function analyses a set of values and determines which exponent should be used
		//! to represent the measure values in the output text.
		//! \param values The values for determening the best fitting exponent.
		public void DetermineExponent(params Decimal[] values)
		{
			// exception check
			if(values == null)
				throw new ArgumentNullException("values");

			// search for biggest value
			Decimal maxValue = 0.0M;
			foreach(Decimal currentValue in values)
				if(Math.Abs(currentValue) > Math.Abs(maxValue))
					maxValue = currentValue;

			m_value = maxValue;
			Decimal currentExponentValue = Math.Abs(m_value);

			// store exponent to detect a change
			Int32 oldExponent = m_exponent;

			// if the value is zero --> done.
			if(m_value == 0.0M)
				return;

			// reset exponent
			m_exponent = 0;

			// shift up until the maximum integer places are reached
			while(currentExponentValue < MathEx.Pow(10.0M, m_maxIntegerPlaces))
			{
				currentExponentValue = currentExponentValue * 1000M;
				m_exponent -= 3;
			}

			// shift to the left until the value fits into the maximum range.
			while(true)
			{
				// shift exponent by 3 digits to next unit
				currentExponentValue = currentExponentValue / 1000M;
				m_exponent += 3;
              
				// go on shifting while the value is still too big.
				if(currentExponentValue >= MathEx.Pow(10.0M, m_maxIntegerPlaces))
					continue;

				// check if there is still difference between value and rounded value.
				// We have to check not only m_value but also all other values!
				Boolean allUnitsAreOne = true;
				foreach(Decimal currentValue in values)
				{
					Decimal currentViewedValueBefore = RevertValue(GetRoundedValue(currentValue));
					m_exponent += 3;
					Decimal currentUnitRoundedValue = GetRoundedValue(currentValue);
					Decimal currentViewedValueAfter = RevertValue(GetRoundedValue(currentValue));
					m_exponent -= 3;

					// we do not want to have any mantissa with 0.000 (==> it is useless)
					if(Math.Abs(currentUnitRoundedValue) >= 1.0M)
						allUnitsAreOne = false;

					// if the rounded value is different from the value in the new exponent
					// then there is an error which is too big. Therefore we have to stop here.
					if(Math.Abs(currentViewedValueAfter - currentViewedValueBefore) > m_resolution/2.0M)
					{
						if(m_exponent != oldExponent)
							EventServices.Raise(FormatterChanged, this, EventArgs.Empty);
						return;
					}
				}

				// stop if no value keeps a mantissa of at least one in the next exponent
				if(allUnitsAreOne == true)
					break;
			}

			// notify about the changed exponent
			if(m_exponent != oldExponent)
				EventServices.Raise(FormatterChanged, this, EventArgs.Empty);
		}

		//! This function sets any settings of the MeasureFormatter.
		//! \param resolution max. allowed deviation from digit on value display after automatic exponent detection
		//! \param maxIntegerPlaces max. integer places. If a higher number is possible with a larger unit prefix,
		//!        this is preferred.
		[SuppressMessage("Microsoft.Naming", "CA1718:AvoidLanguageSpecificTypeNamesInParameters", MessageId="1#")]
		[SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters", MessageId="1#")]
		public void SetFormatterSettings(Decimal resolution, Int32 maxIntegerPlaces)
		{
			// exception check
			if(resolution < 0.0M)
				throw new ArgumentException("Positive value expected", "resolution");
			if(MathEx.Pow(10.0M, maxIntegerPlaces) < resolution)
				throw new ArgumentException("The maximum value cannot be smaller than resolution", "maxIntegerPlaces");

			Boolean eventFlag = false;

			if(m_resolution != resolution)
			{
				m_resolution = resolution;
				eventFlag = true;
			}

			if(m_maxIntegerPlaces != maxIntegerPlaces)
			{
				m_maxIntegerPlaces = maxIntegerPlaces;
				eventFlag = true;
			}

			if(eventFlag == true)
				EventServices.Raise(FormatterChanged, this, EventArgs.Empty);
		}

        //! This function returns the string resulting from the set properties.
        //! \returns a string from the set properties
		public override String ToString()
		{
			//build-up the string
			String s = String.Format(CultureInfo.InvariantCulture, m_format, Mantissa);

			//if there is a unit: attach exponent and unit
			if(m_unit.Length > 0)
				s += this.UnitPrefix + m_unit;

			return(s);
		}

        //! Conversion function for converting another value in the unit calculated.
        //! \param otherValue the other value (given in plain SI unit)
        //! \returns Returns otherValue converted into the unit (e.g. millisecond for unit of 0.001 s)
		public Decimal ConvertValue(Decimal otherValue)
		{
			return ( otherValue * MathEx.Pow(10.0M, -m_exponent) );
		}

        //! Conversion function for converting another value in the unit calculated.
        //! \param otherValue the other value (given in plain SI unit)
        //! \returns Returns otherValue converted into the unit (e.g. millisecond for unit of 0.001 s)
		public Double ConvertValue(Double otherValue)
		{
			return ( otherValue * Math.Pow(10.0, -m_exponent) );
		}

        //! Converts a value from units into plain SI unit.
        //! \param value value in units for doing "plain" calculations
        //! \returns Returns the plain unit value of value.
		public Decimal RevertValue(Decimal value)
		{
			return ( value * MathEx.Pow(10.0M, m_exponent) );
		}

        //! Converts a value from units into plain SI unit.
        //! \param value value in units for doing "plain" calculations
        //! \returns Returns the plain unit value of value.
		public Double RevertValue(Double value)
		{
			return ( value * Math.Pow(10.0, m_exponent));
		}

        //! Converts a value into a formatted Value and unit.
        //! \param value value in plain unit
        //! \returns Returns the unit-formatted value of the passed plain value.
		public String FormatValue(Double value)
		{
			return FormatValue(value, true);
		}

        //! Converts a value into a formatted Value and unit.
        //! \param value value in plain unit
        //! \returns Returns the unit-formatted value of the passed plain value.
		public String FormatValue(Decimal value)
		{
			return FormatValue(value, true);
		}

        //! Converts a value into a formatted Value and unit.
        //! \param value value in plain unit
        //! \param appendUnit true, if the unit (including prefix) shall also be converted
        //! \returns Returns the formatted value of the passed plain value.
		[SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters", MessageId="1#")]
		public String FormatValue(Double value, Boolean appendUnit)
		{
			if(Double.IsNaN(value))
				return("NaN");
			if(Double.IsNegativeInfinity(value))
				return("-inf");
			if(Double.IsPositiveInfinity(value))
				return("+inf");
			return FormatValue((decimal) value, appendUnit);
		}

        //! Converts a value into a formatted Value and unit.
        //! \param value value in plain unit
        //! \param appendUnit true, if the unit (including prefix) shall also be converted
        //! \returns Returns the formatted value of the passed plain value.
		public String FormatValue(Decimal value, Boolean appendUnit)
		{
			if(this.Format.Contains(".") && this.Format.EndsWith("#}"))
				value = MathEx.Round(value, MathEx.GetPowerOfTen(m_resolution));
			value = this.ConvertValue(value);

			String s = String.Format(CultureInfo.InvariantCulture, this.Format, value);

			//if there is a unit and the unit shall be appended: attach exponent and unit
			if(appendUnit)
				s += this.UnitPrefix + m_unit;

			return(s);
		}

        //! Function checks if the passed string can be converted back into a value.
        //! \param text Text in the measured unit
        //! \returns Returns true, if the passed text is valid and can be converted back into a value.
		public Boolean CanRevert(String text)
		{
			Double result = Double.NaN;
			return (Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result));
		}

		//! Event which is fired, when a property of the formatter is changed.
		public event EventHandler FormatterChanged;

		//! Rounds by converting value into string and store formatted results back in value.
		//! With this method values with multiple 9 or 0 running behind the comma can not occure.
		private Decimal GetRoundedValue(Decimal value)
		{
			// round by converting value with the current formatter into a string
			String valueStr = this.FormatValue(value, false);

			// and convert the formatted value back into the value itself.
			return( Decimal.Parse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture) );
		}

		#region INumberFormatter Members

		//! Formats a Value into a string, not including the suffix
		//! \param value value in plain unit
		//! \returns Returns the string of the passed value using the formatter.
		string INumberFormatter.Format(double value)
		{
			return this.FormatValue(value, false);
		}

		//! Converts the passed value in plain SI units to the current unit of the formatter
		//! \param value value in plain unit
		//! \returns Returns the value converted in the current unit of the formatter.
		double INumberFormatter.Convert(double value)
		{
			return this.ConvertValue(value);
		}

		//! Converts a string back in a number which can be converted in SI units
		//! \param text Text in the measured unit
		//! \returns Returns the plain unit value of the passed text.
		double INumberFormatter.Revert(String text)
		{
			Double result = 0.0;
			if(Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
				return this.RevertValue(result);
			else
				throw new InvalidOperationException();
		}

		//! Returns the suffix of the formatter containing prefix and unit.
		String INumberFormatter.Suffix
		{
			get {return this.UnitAndPrefix;}
		}

		#endregion

		#region INumberFormatter Members

		event EventHandler INumberFormatter.FormatterChanged
		{
			add {this.FormatterChanged += value;}
			remove { this.FormatterChanged -= value;}
		}
		#endregion
	}
}

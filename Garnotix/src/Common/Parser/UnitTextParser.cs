using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Globalization;
using System.ComponentModel;

namespace Garnotix.Common.Parser
{
    /// <summary>
    /// Parses text such as "2.5e3 k" into a decimal and a unit prefix. It then rescales the value
    /// so its magnitude is below 1000 where a prefix allows it. The prefix from one parse is kept
    /// for the next.
    /// </summary>
    public sealed class UnitTextParser
    {
        #region Private Objects
        //default iso unit of measurement
        private IsoUnit m_defaultIsoUnit;
        //used cultureinfo
        private CultureInfo m_cultureInfo = new CultureInfo(CultureInfo.CurrentCulture.LCID);
        //input value of the calling method
        private decimal m_value = 0;
        private string m_input = string.Empty;
        /// <summary>
        /// Survives between Parse calls. Only CheckUnit, SetValueAndPrefix, the adjust methods and
        /// ResetUnit change it.
        /// </summary>
        private string m_unitPrefix = string.Empty;
        /// <summary>
        /// Keys are prefix letters and values are their factors to the base unit. The empty key
        /// stands for no prefix.
        /// </summary>
        private readonly Dictionary<string, decimal> m_allowedPrefixes = new Dictionary<string, decimal>();
        #endregion Private Objects

        #region Construction
        /// <summary>
        /// -ctor
        /// </summary>
        public UnitTextParser()
        {
            // this must be explicitly set, to avoid possible problems in some cultures
            m_cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            // The decimal separator is fixed to '.' because the input pattern only accepts '.' as
            // decimal point, whatever the current culture uses.
            m_cultureInfo.NumberFormat.NumberGroupSeparator = " ";

            //initialize the prefix dictionary
            if (DefaultIsoUnit != IsoUnit.None && DefaultIsoUnit != IsoUnit.PerCent)
            {
                // None and PerCent take no prefix, so their dictionary stays empty.
                InitializePrefixDictionary();
            }
        }
        #endregion Construction

        #region Public Properties
        /// <summary>
        /// Gets the parsed value as string
        /// </summary>
        public string ValueString
        {
            get
            {
                //round to nanometer
                string s = Decimal.Round(m_value, 9, MidpointRounding.AwayFromZero).ToString(m_cultureInfo);

                //remove zero endings
                if (s.LastIndexOf('.') != -1)
                {
                    // Trim only when there is a decimal point, so "100" keeps its zeros while
                    // "12.500" becomes "12.5" and "3.000" becomes "3".
                    s = s.TrimEnd(new char[] { '0' });
                    s = s.TrimEnd(new char[] { '.' });
                }
                return s;
            }
        }

        /// <summary>
        /// Gets/sets the parsed value
        /// </summary>
        public decimal Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // Rescales with the current prefix: with no prefix, setting 1500 gives 1.5 and
                // "k".
                SetValueAndPrefix(value);
            }
        }

        /// <summary>
        /// Gets the exponent of the unit prefix
        /// </summary>
        public decimal PrefixExponent
        {
            get
            {
                if (m_allowedPrefixes == null || m_allowedPrefixes.Count == 0)
                {
                    // Without prefixes the factor is 1.
                    return 1;
                }
                decimal val = 0;
                // A prefix missing from the dictionary leaves the factor at 0.
                m_allowedPrefixes.TryGetValue(m_unitPrefix, out val);
                return val;
            }
        }

        /// <summary>
        /// Gets the parsed unit (prefix + default unit)
        /// </summary>
        public string Unit
        {
            get
            {
                // Uses the Description attribute of the unit, or its enum name when there is none.
                return m_unitPrefix + UnitTextParser.GetDescription(m_defaultIsoUnit);
            }
        }

        /// <summary>
        /// Gets/sets the input value to parse
        /// </summary>
        public string Input
        {
            get { return m_input; }
            set { m_input = value; }
        }

        /// <summary>
        /// Gets/sets the default iso unit of measurement. used for back calculation
        /// </summary>
        public IsoUnit DefaultIsoUnit
        {
            get
            {
                return m_defaultIsoUnit;
            }
            set
            {
                m_defaultIsoUnit = value;
                // The prefix table depends on the unit, so it is built again for the new one.
                m_allowedPrefixes.Clear();
                if (value != IsoUnit.None && value != IsoUnit.PerCent)
                {
                    InitializePrefixDictionary();
                }
            }
        }

        /// <summary>
        /// Returns the use cultue infro of the text parser
        /// </summary>
        public CultureInfo ParserCultureInfo
        {
            get
            {
                return m_cultureInfo;
            }
        }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// starts the parsing
        /// </summary>
        public void Parse(Boolean allowNegativeNumbers)
        {
            //no parsing is possible without out prefixes dictionary
            if (DefaultIsoUnit != IsoUnit.None && DefaultIsoUnit != IsoUnit.PerCent && m_allowedPrefixes.Count < 1)
            {
                throw new InvalidOperationException("The prefix dictionary is not initialized properly.");
            }

            string number = string.Empty;
            string unit = string.Empty;

            ExtractValues(ref number, ref unit, allowNegativeNumbers);

            Decimal nValue = 0;
            NumberStyles numStyle = (NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent);

            if (!decimal.TryParse(number, numStyle, m_cultureInfo, out nValue))
            {
                throw new ArgumentException(Garnotix.Common.Properties.Resources.WrongInput);
            }

            // The range check and CheckUnit come before SetValueAndPrefix, which applies the
            // factor of the prefix CheckUnit has just stored. For example, "5k" gives 5 × 1000 =
            // 5000, which is rescaled back to 5 and "k".
            if (m_defaultIsoUnit == IsoUnit.PerCent)
            {
                // Percent values must lie within 0 to 100 inclusive.
                if (nValue < 0m || nValue > 100m)
                {
                    throw new ArgumentException(Garnotix.Common.Properties.Resources.WrongInputPerCent);
                }
            }

            //check for follow up unit
            CheckUnit(unit);

            //set the value
            SetValueAndPrefix(nValue);

            //adjust meter value
            if (m_defaultIsoUnit == IsoUnit.m)
            {
                // Metres then prefer centimetres from 10 mm up to below 1 m. Seconds fold prefixes
                // above one back into plain seconds.
                AdjustValuesForMeters();
            }
            else if (m_defaultIsoUnit == IsoUnit.s)
            {
                AdjustValuesForSeconds();
            }
        }

        /// <summary>
        /// Resets the unit prefix to default
        /// </summary>
        public void ResetUnit()
        {
            m_unitPrefix = string.Empty;
        }

        /// <summary>
        /// Get the description of a enum value
        /// </summary>
        /// <param name="value">enum value</param>
        /// <returns>enum description</returns>
        static string GetDescription(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            return value.ToString();
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Initialize the prefix dictionary
        /// </summary>
        private void InitializePrefixDictionary()
        {
            // Added smallest factor first, and SetValueAndPrefix relies on this order. "c" exists
            // only for metres.
            m_allowedPrefixes.Add("f", 0.000000000000001m);
            m_allowedPrefixes.Add("p", 0.000000000001m);
            m_allowedPrefixes.Add("n", 0.000000001m);
            m_allowedPrefixes.Add("µ", 0.000001m);
            m_allowedPrefixes.Add("m", 0.001m);
            if (m_defaultIsoUnit == IsoUnit.m)
                m_allowedPrefixes.Add("c", 0.01m);
            m_allowedPrefixes.Add(string.Empty, 1m);
            m_allowedPrefixes.Add("k", 1000m);
            m_allowedPrefixes.Add("M", 1000000m);
            m_allowedPrefixes.Add("G", 1000000000m);
            m_allowedPrefixes.Add("T", 1000000000000m);
        }

        /// <summary>
        /// Extracts the single values
        /// </summary>
        /// <param name="number">string of number</param>
        /// <param name="unit">string of unit</param>
        private void ExtractValues(ref string number, ref string unit, Boolean allowNegativeNumbers)
        {
            // if negative numbers are allowed, then the expression must be preceeded by a minus sign
            string negativeNumberExpression = allowNegativeNumbers ? "[-]?" : string.Empty;

            //regular expression = number value (optional '.' and number follow up) with optional following unit prefix string
            string rgxExp = "^(?<num>(" + negativeNumberExpression + @"[0-9]+['.'][0-9]+)|(" + negativeNumberExpression + "[0-9]+))(\\s?)(?<exp>([e,E][-][0-9]+)|([e,E][0-9]+))?(\\s?)(?<unit>[a-zA-Zµ%]+)?";
            // Matches a number with an optional '-' (only when negatives are allowed), an optional
            // fraction, an optional exponent, and a trailing run of letters, µ or % as unit. The
            // pattern is anchored only at the start, so trailing text is checked below.
            Regex rgx = new Regex(rgxExp);
            //check if number follows the given rgx
            if (!rgx.IsMatch(m_input))
            {
                //check for negative values (then the rgx is not a match)
                if (m_input.Length > 0 && m_input.Substring(0, 1).Equals("-") && !allowNegativeNumbers)
                {
                    throw new ArgumentException(Garnotix.Common.Properties.Resources.NoNegativeNum);
                }
                throw new ArgumentException(Garnotix.Common.Properties.Resources.WrongInput);
            }
            //get the number value
            number = rgx.Match(m_input).Result("${num}");

            //and the exponent
            string exponent = rgx.Match(m_input).Result("${exp}");
            if (!string.IsNullOrEmpty(exponent))
            {
                // The exponent is appended so decimal.TryParse, with AllowExponent, reads e.g.
                // "1.5e3" as 1500.
                number = number + exponent;
            }

            // get the unit value
            unit = rgx.Match(m_input).Result("${unit}");

            //check to see if there is any input left after number and unit
            string restInput = m_input;
            // Strips number and unit from the front. Anything left, e.g. the "x" in "12 k x",
            // makes the input invalid.
            restInput = restInput.Remove(0, number.Length - exponent.Length).Trim();
            restInput = restInput.Remove(0, exponent.Length);
            restInput = restInput.Trim();
            restInput = restInput.Remove(0, unit.Length);
            restInput = restInput.Trim();

            //number could not be extracted and there is left over input after extraction or unit is not allowed
            if (string.IsNullOrEmpty(number) || !string.IsNullOrEmpty(restInput) || (DefaultIsoUnit == IsoUnit.None || DefaultIsoUnit == IsoUnit.PerCent) && !string.IsNullOrEmpty(unit))
            {
                throw new ArgumentException(Garnotix.Common.Properties.Resources.WrongInput);
            }
        }

        /// <summary>
        /// checks if given unit matches the default unit
        /// </summary>
        /// <param name="unit">string with unit</param>
        private void CheckUnit(string unit)
        {
            //check for nothing
            if (string.IsNullOrEmpty(unit) || m_defaultIsoUnit == IsoUnit.None)
            {
                // An empty unit keeps the previous prefix, so a bare "5" after "5k" is read as 5 k
                // unless ResetUnit was called.
                return;
            }
            //check for the unit
            if (!m_allowedPrefixes.ContainsKey(unit))
            {
                throw new ArgumentException(Garnotix.Common.Properties.Resources.WrongUnitPrefix.Replace("%unit%", GetDescription(m_defaultIsoUnit)));
            }
            else
            {
                //if the value is accepted, then set it as new unit
                m_unitPrefix = unit;
            }
        }

        /// <summary>
        /// sets the value and the prefix
        /// </summary>
        private void SetValueAndPrefix(decimal inputValue)
        {
            //in the following cases we dont want to du calculations
            if (m_defaultIsoUnit == IsoUnit.None || inputValue.Equals(0m) || inputValue.Equals(1m) || m_defaultIsoUnit == IsoUnit.PerCent
                || inputValue.Equals(-1m) || inputValue.Equals(Decimal.MaxValue) || inputValue.Equals(Decimal.MinValue))
            {
                // Zero, ±1 and the decimal limits are stored as given, with the prefix untouched.
                // Multiplying the limits by a factor above 1 would overflow.
                m_value = inputValue;
                return;
            }

            decimal prefixExponent = 0;

            //apply first the expoent of the unit prefix
            m_allowedPrefixes.TryGetValue(m_unitPrefix, out prefixExponent);

            // Converts to the base unit: 250 with "m" becomes 0.25.
            inputValue = inputValue * prefixExponent;

            // A value that no prefix brings under 1000 keeps the largest one: 5000 T.
            m_value = inputValue / m_allowedPrefixes["T"];
            m_unitPrefix = "T";

            //now find the adequate unit prefix
            //under the allowence that the value is in besween 1 and 1000
            foreach (KeyValuePair<string, decimal> item in m_allowedPrefixes)
            {
                decimal newValue = 0;
                try
                {
                    // Dividing by a tiny factor can overflow decimal, and that prefix is then
                    // skipped. Walking from the smallest factor, the first quotient under 1000
                    // wins: 0.25 gives 250 with "m".
                    newValue = inputValue / item.Value;
                }
                catch (OverflowException)
                {
                    continue;
                }
                //set the new value and prefix
                if (!Math.Abs(newValue).ToString(m_cultureInfo).Equals("1000") && Math.Abs(newValue) < 1000)
                {
                    m_value = newValue;
                    m_unitPrefix = item.Key;
                    break;
                }
            }
        }

        /// <summary>
        /// adjusts the value and prefix for distances
        /// </summary>
        private void AdjustValuesForMeters()
        {
            //if we want to switch from m to cm and back
            if (m_unitPrefix.Equals("m"))
            {
                //check if we need to switch
                if (m_value.ToString(m_cultureInfo).Equals("10") || m_value > 10)
                {
                    // 10 mm and up become centimetres: 25 mm gives 2.5 cm.
                    m_value = m_value / 10;
                    //finally switch to cm
                    m_unitPrefix = "c";
                }
            }
            else if (string.IsNullOrEmpty(m_unitPrefix))
            {
                //check if we need to switch
                if ((m_value.ToString(m_cultureInfo).Equals("0.01") || m_value > 0.01m) &&
                    !m_value.ToString(m_cultureInfo).Equals("1") && m_value < 1)
                {
                    //switch from m to cm value
                    m_value = m_value * 100.0m;
                    //finally switch to cm
                    m_unitPrefix = "c";
                }
            }
            else if (m_unitPrefix.Equals("c"))
            {
                //check if we need to switch
                if (m_value.ToString(m_cultureInfo).Equals("100") || m_value > 100)
                {
                    //switch to m
                    m_value = m_value / 100;
                    //finally switch to m
                    m_unitPrefix = string.Empty;
                }
            }
        }

        /// <summary>
        /// adjusts the value and prefix for times
        /// </summary>
        private void AdjustValuesForSeconds()
        {
            // Only prefixes above one (k, M, G, T) are folded; smaller ones stay.
            if (PrefixExponent <= 1)
            {
                return;
            }

            // The factor must be read before the prefix is cleared, since afterwards it would be
            // 1. For example, 2 with "k" gives 2000 s.
            m_value = m_value * PrefixExponent;
            m_unitPrefix = string.Empty;
        }
        #endregion Private Methods
    }
}

using System;

namespace Garnotix.Common
{
    //! Interface of a formatter that converts plain SI values into formatted text and back.
    public interface INumberFormatter
    {
        //! Formats a value in plain unit into a string without the suffix.
        string Format(double value);

        //! Converts a value in plain SI unit into the unit of the formatter.
        double Convert(double value);

        //! Converts a text in the unit of the formatter back into a plain SI value.
        double Revert(string text);

        //! The prefix and unit that follow the formatted value.
        string Suffix { get; }

        //! Fired when a setting of the formatter changes.
        event EventHandler FormatterChanged;
    }
}

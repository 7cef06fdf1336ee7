/*
 * Shows message boxes only when their severity passes a process-wide threshold, and otherwise
 * returns a fixed reply without any UI. The full Show overload checks the button set, compares
 * severity with the static filter, and then either calls ShowInternal or picks a canned result.
 * Right-to-left reading is switched on from the current UI culture.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;

#endregion

namespace Garnotix.Windows
{
    public static class PolyMessageBox
    {
        /// <summary>
        /// Messages whose severity compares greater than or equal to this value are displayed;
        /// being static, it applies to every caller.
        /// </summary>
        static MessageSeverity m_filter;

        /// <summary>
        /// Converts between the two enum types by casting, so their numeric values must line up.
        /// </summary>
        public static MessageFilter MessageFilter
        {
            get
            {
                return (MessageFilter)m_filter;
            }
            set 
            { 
                m_filter = (MessageSeverity)value; 
            }
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageSeverity severity)
        {
            // No canned reply exists for these button sets, so they must always be shown.
            if (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel)
            {
                if (severity != MessageSeverity.ShowAlways)
                {
                    throw new ArgumentException("MessageBoxButtons.YesNo and MessageBoxButtons.YesNoCancel can only be used with severity ShowAlways");
                }
            }

            if (severity >= m_filter)
            {
                return ShowInternal(text, caption, buttons, icon);
            }

            // Canned replies
            switch (buttons)
            {
                // Each canned reply picks the least drastic choice: AbortRetryIgnore gives Ignore,
                // OK and OKCancel give OK, RetryCancel gives Cancel.
                case MessageBoxButtons.AbortRetryIgnore:
                    return DialogResult.Ignore;

                case MessageBoxButtons.OK:
                    return DialogResult.OK;

                case MessageBoxButtons.OKCancel:
                    return DialogResult.OK;

                case MessageBoxButtons.RetryCancel:
                    return DialogResult.Cancel;

                // Reached by YesNo or YesNoCancel only if ShowAlways falls below the filter.
                default:
                    throw new InvalidOperationException("Unexpected MessageBoxButtons value.");
            }
        }

        public static DialogResult Show(string text, MessageBoxButtons buttons, MessageBoxIcon icon, MessageSeverity severity)
        {
            return Show(text, Assembly.GetEntryAssembly().GetName().Name, buttons, icon, severity);
        }

        /// <summary>
        /// The OK-only overload needs no button check and returns OK when the message is filtered
        /// out.
        /// </summary>
        public static DialogResult Show(string text, MessageBoxIcon icon, MessageSeverity severity)
        {
            if (severity >= m_filter)
            {
                return ShowInternal(text, Assembly.GetEntryAssembly().GetName().Name, MessageBoxButtons.OK, icon);
            }
            return DialogResult.OK;
        }

        private static bool IsRightToLeft(IWin32Window owner)
        {
            Control control = owner as Control;
            if (control != null)
            {
                return (control.RightToLeft == RightToLeft.Yes);
            }
            return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
        }

        private static DialogResult ShowInternal(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            MessageBoxOptions options = 0;
            // Passing null means the owner test never matches, so the direction comes from the
            // current UI culture.
            if (IsRightToLeft(null))
            {
                options |= MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign;
            }
            return MessageBox.Show(text, caption, buttons, icon, MessageBoxDefaultButton.Button1, options);
        }
    }
}

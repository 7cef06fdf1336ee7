/*
 * Entry point: sets up Windows Forms rendering, then lets SingletonApplication either run a new
 * MainForm or activate an instance that is already running.
 */
namespace Garnotix.DiagnosticReport
{
    #region Using Directives

    using System;

    using Garnotix.Windows;

    #endregion

    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            SingletonApplication.Instance.Run(() => new MainForm());
        }
    }
}

namespace Garnotix.DiagnosticReport
{
    using System;
    using Garnotix.Windows;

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

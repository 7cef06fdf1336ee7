/*
 * Captures each screen into its own PNG file in the temp directory, numbering the files from 1 in
 * the order Screen.AllScreens reports them.
 */
namespace Garnotix.DiagnosticReport.ObjectModel
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.Windows.Forms;
    using Garnotix.DiagnosticReport.ObjectModel.Properties;

    /// <summary>
    /// Implements a task that saves a picture of each screen.
    /// </summary>
    internal class Screenshot : Task
    {
        public Screenshot()
            : base(Resources.Screenshot, TaskCategory.Screenshots)
        {
        }

        protected override bool CollectCore()
        {
            Screen[] screens = Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++)
            {
                Rectangle bounds = screens[i].Bounds;
                using (Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        // The copy starts at the screen's position on the virtual desktop, which
                        // can be negative for a monitor left of the primary one, and lands at the
                        // bitmap's top-left corner.
                        graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                    }

                    // With two screens, the names are TaskName plus 1.png and 2.png.
                    bitmap.Save(GetTempFile(TaskName + (i + 1).ToString(CultureInfo.InvariantCulture) + ".png"), ImageFormat.Png);
                }
            }

            return true;
        }
    }
}

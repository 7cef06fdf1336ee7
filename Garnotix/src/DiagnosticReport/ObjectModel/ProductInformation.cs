namespace Garnotix.DiagnosticReport.ObjectModel
{
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Implements a task that collects the version information of the product's files.
    /// </summary>
    public class ProductInformation : Task
    {
        /// <summary>
        /// Where the product's files are searched.
        /// </summary>
        public Location Location { get; set; }

        protected override bool CollectCore()
        {
            FileInfo[] files = Location.GetFullPaths(false);
            if (files.Length == 0)
            {
                return false;
            }

            using (StreamWriter writer = new StreamWriter(GetTempFile(TaskName + ".txt"), false, Encoding.Unicode))
            {
                foreach (FileInfo file in files)
                {
                    writer.WriteLine(FileVersionInfo.GetVersionInfo(file.FullName).ToString());
                }
            }

            return true;
        }
    }
}

namespace Garnotix.DiagnosticReport.ObjectModel
{
    /// <summary>
    /// Implements a task that copies the files of an application. Its registry keys, if any, are
    /// set while it is activated, e.g. to switch on the logging that writes these files.
    /// </summary>
    public class ApplicationFile : RegistrableTask
    {
        /// <summary>
        /// Where the files are searched.
        /// </summary>
        public Location Location { get; set; }

        protected override bool CollectCore()
        {
            return CopyLocationToTemp(Location);
        }
    }
}

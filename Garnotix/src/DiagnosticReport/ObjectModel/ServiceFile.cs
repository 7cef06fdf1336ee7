namespace Garnotix.DiagnosticReport.ObjectModel
{
    /// <summary>
    /// Implements a task that copies the files of a service.
    /// </summary>
    public class ServiceFile : ApplicationFile
    {
    }
}

namespace Garnotix.Windows
{
    /// <summary>
    /// The least severity PolyMessageBox shows. The values match MessageSeverity.
    /// </summary>
    public enum MessageFilter
    {
        Information,
        Warning,
        Error,
        ShowAlways
    }
}

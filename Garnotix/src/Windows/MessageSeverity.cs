namespace Garnotix.Windows
{
    /// <summary>
    /// The severity of a message, from least to most severe. The values match MessageFilter.
    /// </summary>
    public enum MessageSeverity
    {
        Information,
        Warning,
        Error,
        ShowAlways
    }
}

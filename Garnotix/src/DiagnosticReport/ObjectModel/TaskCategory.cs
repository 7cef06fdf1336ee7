namespace Garnotix.DiagnosticReport.ObjectModel
{
    /// <summary>
    /// The categories the user switches on and off. The older task names stand for the same
    /// categories, so they share their values.
    /// </summary>
    public enum TaskCategory
    {
        General,
        AcqSettings,
        Screenshots,
        Defects,
        Setup,
        BasicInformation = General,
        ErrorReport = Defects,
        Installation = Setup
    }
}

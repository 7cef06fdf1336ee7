namespace Garnotix.DiagnosticReport.ObjectModel
{
    using System;

    /// <summary>
    /// A task as the user interface sees it.
    /// </summary>
    public interface ITask
    {
        string Name { get; }

        TaskCategory Category { get; }

        bool IsActivated { get; }

        bool IsDisabled { get; }

        void Activate();

        void Deactivate();

        event EventHandler Collecting;
    }
}

using System;
using System.Diagnostics.CodeAnalysis;

namespace Garnotix.Common.Commands {
    /// <summary>
    /// Commands that could be undone and redone.
    /// </summary>    
    public abstract class PolyCommandUndoRedo : PolyCommand {

        /// <summary>Initializes a new instance of <see cref="PolyCommandUndoRedo"/>.</summary>
        /// <param name="historyManager">The history manager.</param>
        /// <param name="enabledExpression">Expression which defines the enabled state of a command</param>
        /// <param name="checkedExpression">Expression which defines the checked state of a command</param>
        /// <param name="id">Command id.</param>
        /// <param name="displayName">Name of the command displayed in the user interface.</param>
        protected PolyCommandUndoRedo(PolyCommandHistoryManager historyManager, 
            StateExpression enabledExpression, StateExpression checkedExpression, 
            int id, string displayName)
            : base(id, enabledExpression, checkedExpression) {

            // historyManager is not checked for null, but Execute calls it without a guard, so
            // executing requires a non-null manager.
            this.m_displayName = displayName;            
            this.m_historyManager = historyManager;
        }
                
        /// <summary>Initializes a new instance of <see cref="PolyCommandUndoRedo"/>.</summary>
        /// <param name="historyManager">The history manager.</param>
        /// <param name="enabledExpression">Expression which defines the enabled state of a command</param>
        /// <param name="id">Command id.</param>
        /// <param name="displayName">Name of the command displayed in the user interface.</param>
        protected PolyCommandUndoRedo(PolyCommandHistoryManager historyManager,
            StateExpression enabledExpression, int id, string displayName)
            : base (id, enabledExpression) {

            this.m_displayName = displayName;
            this.m_historyManager = historyManager;
        }
        
        /// <summary>Initializes a new instance of <see cref="PolyCommandUndoRedo"/>.</summary>
        /// <param name="historyManager">The history manager.</param>
        /// <param name="id">Command id.</param>
        /// <param name="displayName">Name of the command displayed in the user interface.</param>
        protected PolyCommandUndoRedo(PolyCommandHistoryManager historyManager, int id, string displayName) : base(id) {
            this.m_displayName = displayName;
            this.m_historyManager = historyManager;
        }

        private string m_displayName;
        private bool m_undoRedoInProgress;

        private readonly PolyCommandHistoryManager m_historyManager;

        /// <summary>
        ///  Gets the command history manager.
        /// </summary>
        public PolyCommandHistoryManager HistoryManager {
            get {
                return this.m_historyManager;
            }
        }

        /// <summary>
        /// This is the name of the command displayed in the various user interface objects. For
        /// example the text of the menu item and the status bar text. The name should be best used
        /// by the method <see cref="Garnotix.Common.Commands.PolyCommandHistoryManager.GetRedoCommandNames"/> and
        /// <see cref="Garnotix.Common.Commands.PolyCommandHistoryManager.GetUndoCommandNames"/>.
        /// </summary>
        public string DisplayName {
            get {
                return this.m_displayName;
            }
        }

        #region Data Management
        /// <summary>
        /// Sets undo/redo data
        /// </summary>
        /// <param name="data">Data to be applied</param>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "0#")]
        protected internal abstract void ApplyUndoRedoData(object data);

        /// <summary>
        /// Gets undo/redo data prepared for destruction
        /// </summary>
        /// <returns>Undo/redo data</returns>
        protected internal abstract object CloneUndoRedoData();
        #endregion

        #region Command management

        #region Undo / Redo
        /// <summary>
        /// Undo operation for command
        /// </summary>
        protected abstract void DoUndo();

        /// <summary>
        /// Redo operation for command
        /// </summary>
        protected abstract void DoRedo();
        #endregion

        #region Execute
        /// <summary>
        /// Executes the command and added it to command history manager
        /// </summary>        
        public void Execute() {
            // This runs with a null sender and empty event args.
            this.Execute(null, EventArgs.Empty);
        }

        /// <summary>
        /// Executes the command and added it to command history manager
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers")]
        public void Execute(object sender, EventArgs e) {
            // The order matters. A disabled command throws before any side effect. DoExecute runs
            // before Add so the snapshot reflects its result, and a throwing DoExecute adds
            // nothing to history.
            this.CheckExecute();
            this.DoExecute(sender, e);
            this.AddToHistoryManager();
        }

        /// <summary>
        /// Actual execute method
        /// </summary>
        /// <param name="sender">The <see cref="object"/> that throws execute request</param>
        /// <param name="e">The <see cref="EventArgs"/></param>
        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers")]
        protected abstract void DoExecute(object sender, EventArgs e);
        #endregion
        #endregion

        /// <summary>
        /// Undos command
        /// </summary>
        internal void Undo() {
            // This throws a plain InvalidOperationException, unlike the
            // PolyCommandDisabledException that CheckExecute throws.
            if (!this.Enabled) {
                throw new InvalidOperationException();
            }

            // While set, Execute on this same instance inside DoUndo or DoRedo is not recorded.
            // Other commands executed meanwhile are still added.
            this.m_undoRedoInProgress = true;
            try {
                this.DoUndo();
            } finally {
                // This is reset even when the override throws, so later executions are recorded
                // again.
                this.m_undoRedoInProgress = false;
            }
        }

        /// <summary>
        /// Redos command
        /// </summary>
        internal void Redo() {
            if (!this.Enabled) {
                throw new InvalidOperationException();
            }

            this.m_undoRedoInProgress = true;
            try {
                this.DoRedo();
            } finally {
                this.m_undoRedoInProgress = false;
            } 
        }

        private void AddToHistoryManager() {
            if (this.m_undoRedoInProgress) {
                return;
            }

            this.m_historyManager.Add(this);
        }
    }
}

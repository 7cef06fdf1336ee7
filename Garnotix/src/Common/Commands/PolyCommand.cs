using System;
using System.Diagnostics.CodeAnalysis;

namespace Garnotix.Common.Commands {
    /// <summary>
    /// Basic interface for all %PSV commands
    /// </summary>    
    public abstract class PolyCommand {

        /// <summary>
        /// Event which indicates that the state of command was changed.
        /// </summary>        
        public event EventHandler CheckedChanged;

        /// <summary>
        /// Event which indicates that the enabled state of command was changed.
        /// </summary>        
        public event EventHandler EnabledChanged;

        /// <summary>Initialized a new instance of <see cref="PolyCommand"/>.</summary>
        /// <param name="id">Command id.</param>
        /// <param name="enabledExpression">Expression which defines the enabled state of a command</param>
        /// <param name="checkedExpression">Expression which defines the checked state of a command</param>
        protected PolyCommand(int id, StateExpression enabledExpression, StateExpression checkedExpression) : this(id, enabledExpression) {

            // The chained constructor has already run by this point, so the enabled expression is
            // subscribed and Enabled is synced before the checked expression is handled.
            if (checkedExpression == null) {
                throw new ArgumentNullException("checkedExpression");
            }

            this.m_checkedExpression = checkedExpression;
            this.m_checkedExpression.ResultChanged += this.OnExpressionResultChanged;
            // This pulls the initial result of both expressions. The enabled result is applied a
            // second time here, which does nothing because the Enabled setter ignores unchanged
            // values.
            this.OnExpressionResultChanged(this, EventArgs.Empty);
        }

        /// <summary>Initialized a new instance of <see cref="PolyCommand"/>.</summary>
        /// <param name="id">Command id.</param>
        /// <param name="enabledExpression">Expression which defines the enabled state of a command</param>
        protected PolyCommand(int id, StateExpression enabledExpression) : this(id) {
            if (enabledExpression == null) {
                throw new ArgumentNullException("enabledExpression");
            }

            this.m_enabledExpression = enabledExpression;
            this.m_enabledExpression.ResultChanged += this.OnExpressionResultChanged;
            this.OnExpressionResultChanged(this, EventArgs.Empty);
        }

        /// <summary>Initialized a new instance of <see cref="PolyCommand"/>.</summary>
        /// <param name="id">Command id.</param>
        protected PolyCommand(int id) {
            this.m_id = id;
        }

        private readonly int m_id;
        private readonly StateExpression m_enabledExpression;
        private readonly StateExpression m_checkedExpression;
        /// <summary>
        /// Enabled starts as true. Only OnExpressionResultChanged changes it, and only when there
        /// is an enabled expression, so a command built without one always stays executable.
        /// </summary>
        private bool m_enabled = true;
        private string m_reason = string.Empty;
        private bool m_checked;


        /// <summary>
        /// Gets or sets a value indicating whether the state of a command is checked or not.
        /// </summary>
        public bool Checked {
            get {
                return this.m_checked;
            }
            set {
                // This guard means CheckedChanged fires only on a real change. A value set from
                // outside is overwritten the next time either expression reports a result.
                if (this.m_checked == value) {
                    return;
                }

                this.m_checked = value;
                EventServices.Raise(this.CheckedChanged, this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the state of a command is enabled or not.
        /// </summary>
        public bool Enabled {
            get {
                return this.m_enabled;
            }

            private set {
                if (value == this.m_enabled) {
                    return;
                }

                this.m_enabled = value;
                // Handlers are called directly on the current thread. Checked, by contrast, goes
                // through EventServices.Raise, which may marshal the call to another thread.
                if (this.EnabledChanged != null) {
                    this.EnabledChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Reason why the command is disabled.</summary>
        public string DisabledReason {
            get {
                return this.m_reason;
            }
        }

        /// <summary>Gets the unique identifier for each command.</summary>
        public int Id {
            get {
                return this.m_id;
            }
        }

        /// <summary>
        /// Checks if command execution is allowed.
        /// </summary>
        protected void CheckExecute() {
            if (!this.m_enabled) {
                throw new PolyCommandDisabledException("Command is currently disabled.", this.m_reason);
            }
        }

        /// <summary>
        /// Both expressions share this handler, and it re-reads both results on any change. The
        /// null checks cover constructors that supply one expression or none.
        /// </summary>
        private void OnExpressionResultChanged(object sender, EventArgs e) {
            if (this.m_enabledExpression != null) {
                this.m_reason = this.m_enabledExpression.DisabledReason;
                this.Enabled = this.m_enabledExpression.Result;
            }

            if (this.m_checkedExpression != null) {
                this.Checked = this.m_checkedExpression.Result;
            }
        }
    }
}

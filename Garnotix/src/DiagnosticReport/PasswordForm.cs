/*
 * A modal dialog that compares the typed text with the password it was built with. OK closes it
 * only on an exact, case-sensitive match; otherwise an error box appears, the text box is cleared
 * and focused, and the dialog stays open. Cancel closes it through the form's CancelButton.
 */
namespace Garnotix.DiagnosticReport
{
    #region Using Directives

    using System;
    using System.Windows.Forms;

    using Garnotix.DiagnosticReport.Properties;
    using Garnotix.Windows;

    #endregion

    /// <summary>
    /// Asks for the archive password; closes with OK only when the entered text matches it.
    /// </summary>
    internal sealed class PasswordForm : Form
    {
        private readonly string m_password;
        private Label passwordLabel;
        private TextBox passwordTextBox;
        private Button okButton;
        private Button cancelButton;

        public PasswordForm(string password)
        {
            m_password = password;
            InitializeComponent();
        }

        private void OnOkButtonClick(object sender, EventArgs e)
        {
            if (passwordTextBox.Text == m_password)
            {
                // Setting DialogResult on a modal form closes it and returns OK from ShowDialog.
                DialogResult = DialogResult.OK;
                return;
            }

            PolyMessageBox.Show(Resources.WrongPassword, Resources.SaveData, MessageBoxButtons.OK,
                MessageBoxIcon.Error, MessageSeverity.Error);
            passwordTextBox.Clear();
            passwordTextBox.Focus();
        }

        #region InitializeComponent

        private void InitializeComponent()
        {
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(12, 15);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Text = Resources.EnterPassword;
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(12, 38);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(270, 20);
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(126, 70);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(207, 70);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 25);
            this.cancelButton.Text = Resources.Cancel;
            // 
            // PasswordForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(294, 107);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = Resources.SaveData;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

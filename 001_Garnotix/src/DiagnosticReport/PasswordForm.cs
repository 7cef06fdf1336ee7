namespace Garnotix.DiagnosticReport
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Garnotix.DiagnosticReport.Properties;
    using Garnotix.Windows;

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
                DialogResult = DialogResult.OK;
                return;
            }

            PolyMessageBox.Show(Resources.WrongPassword, Resources.SaveData, MessageBoxButtons.OK,
                MessageBoxIcon.Error, MessageSeverity.Error);
            passwordTextBox.Clear();
            passwordTextBox.Focus();
        }

        private void InitializeComponent()
        {
            this.passwordLabel = new Label();
            this.passwordTextBox = new TextBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new Point(12, 15);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Text = Resources.EnterPassword;
            this.passwordTextBox.Location = new Point(12, 38);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new Size(270, 20);
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.okButton.Location = new Point(126, 70);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 25);
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.OnOkButtonClick);
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(207, 70);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 25);
            this.cancelButton.Text = Resources.Cancel;
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(294, 107);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Resources.SaveData;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

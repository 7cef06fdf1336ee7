/*
 * Runs a diagnostic collection through the shared Application.Instance and lets the user review,
 * save or mail the result. The constructor subscribes to the application's start, finish and
 * thread-exception events and to every task's Collecting event. OnLoad binds each category check
 * box to a TaskCategory through its Tag, and ticking a box activates or deactivates that
 * category's tasks. While collecting, the start handler locks the controls and sizes the progress
 * bar, each task advances it one step, and the finish handler unlocks the controls. Afterwards the
 * user can save behind a password prompt, send by mail or add extra files to the temporary
 * directory.
 */
namespace Garnotix.DiagnosticReport
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    using Garnotix.Common;
    using Garnotix.DiagnosticReport.ObjectModel;
    using Garnotix.DiagnosticReport.Properties;
    using Garnotix.Windows;
    using Garnotix.Windows.AboutDialog;

    using Application = Garnotix.DiagnosticReport.ObjectModel.Application;

    #endregion

    internal sealed class MainForm : Form
    {
        /// <summary>
        /// Set once Dispose has run, so the constructor's or OnLoad's cleanup and a later normal
        /// disposal don't dispose the shared application twice.
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// Holds Application.Instance; Dispose disposes the singleton itself whenever this field is
        /// set.
        /// </summary>
        private Application m_diagnosticApplication;

        private System.ComponentModel.IContainer components;
        private Button saveButton;
        private Button closeButton;
        private Button sendButton;
        private Button addFileButton;
        private Label errorDescriptonLabel;
        private CheckBox collectAcqSettingsCheckBox;
        private CheckBox collectScreenshotsCheckBox;
        private SaveFileDialog saveZipFileDialog;
        private OpenFileDialog addFileDialog;
        private TextBox errorTextBox;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel toolStripStatusLabel;
        private ToolStripProgressBar toolStripProgressBar;
        private PictureBox pictureBox1;
        private CheckBox collectErrorCheckBox;
        private Button diagnosisButton;
        private Button cancelButton;
        private CheckBox collectSetupCheckBox;
        private Label label1;
        private Panel panel1;
        private LinkLabel aboutLinkLabel;
        private LinkLabel helpLinkLabel;

        /// <summary>
        /// General tasks are activated here rather than through a check box, as no check box is
        /// tagged with TaskCategory.General. If any step throws, the form disposes itself, which
        /// also disposes the application singleton, and then rethrows.
        /// </summary>
        public MainForm()
        {
            try
            {
                InitializeComponent();

                m_diagnosticApplication = Application.Instance;
                m_diagnosticApplication.CollectStart += OnDiagnosticApplicationCollectStart;
                m_diagnosticApplication.Collected += OnDiagnosticApplicationCollected;
                m_diagnosticApplication.ThreadException += OnDiagnosticApplicationThreadException;

                foreach(ITask task in m_diagnosticApplication.Tasks)
                {
                    task.Collecting += OnTaskCollecting;

                    if(task.Category == TaskCategory.General)
                    {
                        ActivateTask(task);
                    }
                }
            }
            catch(Exception)
            {
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Passes false, so only the flag is set and the base is called; components and the
        /// application singleton are left alone.
        /// </summary>
        ~MainForm()
        {
            Dispose(false);
        }

        /// <summary>
        /// Collects the outer message and every inner message, each on its own line. For example,
        /// an exception "A" wrapping "B" yields "A", a newline, "B" and a newline; null yields an
        /// empty string.
        /// </summary>
        internal static string GetExceptionMessage(Exception e)
        {
            if(e == null)
                return string.Empty;

            StringBuilder message = new StringBuilder(e.Message);
            message.AppendLine();

            while(e.InnerException != null)
            {
                e = e.InnerException;
                message.AppendLine(e.Message);
            }

            return message.ToString();
        }

        /// <summary>
        /// Returns false when the category is absent from Categories; otherwise true only if no
        /// task of that category is disabled. A listed category with no tasks therefore counts as
        /// enabled, because Find on an empty list returns null.
        /// </summary>
        private bool IsCategoryEnabled(TaskCategory taskCategory)
        {
            if(m_diagnosticApplication.Categories.IndexOf(taskCategory) == -1)
            {
                return false;
            }

            List<ITask> tasks = new List<ITask>(m_diagnosticApplication.Tasks);
            tasks = tasks.FindAll(delegate(ITask el) { return el.Category == taskCategory;
                                  });

            return (tasks.Find(delegate(ITask el) { return el.IsDisabled;
                               }) == null);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            try
            {
                // Shows the busy cursor during setup; the finally block restores it even when
                // setup throws.
                Cursor.Current = Cursors.AppStarting;

                // The Tag is read back by OnCategoryCheckBoxCheckedChanged to find the tasks to
                // switch. Setting Checked to true raises CheckedChanged, which activates that
                // category's tasks, so the Tag must be assigned before Checked.
                this.collectAcqSettingsCheckBox.Tag = TaskCategory.AcqSettings;
                this.collectAcqSettingsCheckBox.Enabled  = this.collectAcqSettingsCheckBox.Checked = this.IsCategoryEnabled(TaskCategory.AcqSettings);
                this.collectScreenshotsCheckBox.Tag = TaskCategory.Screenshots;
                this.collectScreenshotsCheckBox.Enabled = this.collectScreenshotsCheckBox.Checked = this.IsCategoryEnabled(TaskCategory.Screenshots);
                this.collectErrorCheckBox.Tag = TaskCategory.Defects;
                // Unlike acquisition settings and screenshots, the defect and setup boxes are only
                // enabled here and start unchecked.
                this.collectErrorCheckBox.Enabled = this.IsCategoryEnabled(TaskCategory.Defects);
                this.collectSetupCheckBox.Tag = TaskCategory.Setup;
                this.collectSetupCheckBox.Enabled = this.IsCategoryEnabled(TaskCategory.Setup);

                saveZipFileDialog.FileName = System.Windows.Forms.Application.ProductName + ".zip";
            }
            catch(Exception)
            {
                Dispose(true);
                throw;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// The early return makes repeated calls harmless. Only a disposing call releases the
        /// components and the application singleton.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(m_disposed)
                return;

            if(disposing)
            {
                if(components != null)
                    components.Dispose();

                if(m_diagnosticApplication != null)
                    Application.Instance.Dispose();
            }

            m_disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Diagnosis and cancel buttons share one place on the form; exactly one of them is shown
        /// at a time.
        /// </summary>
        private void ActivateDiagnosisButton()
        {
            cancelButton.Visible = false;
            diagnosisButton.Visible = true;
            diagnosisButton.Focus();
        }

        /// <summary>
        /// Cancel is re-enabled here because both the cancel handler and the thread-exception
        /// handler disable it after a cancel request.
        /// </summary>
        private void ActivateCancelButton()
        {
            diagnosisButton.Visible = false;
            cancelButton.Visible = true;
            cancelButton.Enabled = true;
            cancelButton.Focus();
        }

        /// <summary>
        /// Only InvalidOperationException is turned into an error box titled with the task name;
        /// any other exception from Activate propagates to the caller.
        /// </summary>
        private static void ActivateTask(ITask task)
        {
            try
            {
                task.Activate();
            }
            catch(InvalidOperationException e)
            {
                PolyMessageBox.Show(GetExceptionMessage(e), task.Name, MessageBoxButtons.OK,
                    MessageBoxIcon.Error, MessageSeverity.Error);
            }
        }

        #region Event registration

        /// <summary>
        /// Offers to continue after a collection error. Answering No requests cancellation just as
        /// the cancel button does.
        /// </summary>
        private void OnDiagnosticApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            DialogResult result = PolyMessageBox.Show(GetExceptionMessage(e.Exception) +
                Environment.NewLine + Resources.ContinueQuestion, Resources.ApplicationError, MessageBoxButtons.YesNo,
                MessageBoxIcon.Error, MessageSeverity.ShowAlways);
            if(result == DialogResult.No)
            {
                cancelButton.Enabled = false;
                m_diagnosticApplication.CancelCollectAsync();
            }
        }

        private void OnDiagnosisButtonClick(object sender, EventArgs e)
        {
            m_diagnosticApplication.CollectAsync();
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            cancelButton.Enabled = false;
            m_diagnosticApplication.CancelCollectAsync();
        }

        private void OnDiagnosticApplicationCollectStart(object sender, EventArgs e)
        {
            ActivateCancelButton();
            saveButton.Enabled = false;
            sendButton.Enabled = false;
            addFileButton.Enabled = false;
            collectAcqSettingsCheckBox.Enabled = false;
            collectErrorCheckBox.Enabled = false;
            collectScreenshotsCheckBox.Enabled = false;
            collectSetupCheckBox.Enabled = false;
            toolStripProgressBar.Visible = true;
            // Two extra steps are reserved on top of one per activated task. For example, with
            // three activated tasks and a Step of 10 the maximum becomes 50, and the three
            // Collecting events advance the bar to 30.
            int progressBarSteps = 2; // Steps for generating zip file
            foreach(ITask task in m_diagnosticApplication.Tasks)
            {
                if(task.IsActivated)
                    progressBarSteps++;
            }
            toolStripProgressBar.Maximum = progressBarSteps * toolStripProgressBar.Step;
        }

        /// <summary>
        /// Making the form visible undoes any hiding done for the screenshot task. Save and
        /// add-file need the temporary directory to exist; send is enabled regardless.
        /// </summary>
        private void OnDiagnosticApplicationCollected(object sender, EventArgs e)
        {
            Visible = true;
            saveButton.Enabled = Directory.Exists(m_diagnosticApplication.TempDirectory);
            sendButton.Enabled = true;
            addFileButton.Enabled = Directory.Exists(m_diagnosticApplication.TempDirectory);
            collectAcqSettingsCheckBox.Enabled = this.IsCategoryEnabled(TaskCategory.AcqSettings);
            collectErrorCheckBox.Enabled = this.IsCategoryEnabled(TaskCategory.Defects);
            collectScreenshotsCheckBox.Enabled = IsCategoryEnabled(TaskCategory.Screenshots);
            collectSetupCheckBox.Enabled = this.IsCategoryEnabled(TaskCategory.Setup);
            ActivateDiagnosisButton();
            toolStripStatusLabel.Text = String.Empty;
            toolStripProgressBar.Visible = false;
            toolStripProgressBar.Value = toolStripProgressBar.Minimum;
        }

        /// <summary>
        /// The sender must be a concrete Task, not merely an ITask.
        /// </summary>
        private void OnTaskCollecting(object sender, EventArgs e)
        {
            Task task = (Task) sender;
            if(task.Category == TaskCategory.Screenshots)
            {
                // Before a screenshot task runs, the form is hidden, repainted and given 250 ms,
                // so the window is off screen while that task runs. Every other task shows it
                // again.
                Visible = false;
                Refresh();
                Thread.Sleep(250);
            }
            else
            {
                Visible = true;
            }

            toolStripStatusLabel.Text = Resources.DiagnosticTask + ": " + task.Name;
            toolStripProgressBar.PerformStep();
        }

        private void OnSaveButtonClick(object sender, EventArgs e)
        {
            if(saveZipFileDialog.ShowDialog() != DialogResult.OK)
                return;

            // The form is built with the archive password; saving goes on only if it returns OK.
            using(PasswordForm passwordForm = new PasswordForm(m_diagnosticApplication.ZipPassword))
            {
                DialogResult dialogResult = passwordForm.ShowDialog();
                // Save only if the correct password has been entered
                if(dialogResult != DialogResult.OK)
                    return;
            }

            try
            {
                // Saves to the path picked in the dialog, whose default name OnLoad set from the
                // product name, together with the user's error text. Only IOException is reported;
                // other exceptions propagate.
                m_diagnosticApplication.Save(saveZipFileDialog.FileName, errorTextBox.Text);
                DialogResult dialogResult = PolyMessageBox.Show(Resources.ReviewDataQuestion, Resources.ReviewData,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageSeverity.ShowAlways);
                if(dialogResult == DialogResult.Yes)
                {
                    // Starting explorer.exe with the archive path lets the user look at what was
                    // saved. The path is quoted, as it may hold spaces.
                    Process.Start("explorer.exe", "\"" + saveZipFileDialog.FileName + "\"");
                }
            }
            catch(IOException ioe)
            {
                PolyMessageBox.Show(ioe.Message, Resources.SaveData,
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageSeverity.Error);
            }
        }

        private void OnSendButtonClick(object sender, EventArgs e)
        {
            try
            {
                // A false result and an AccessViolationException both produce the same error box;
                // the exception case also appends its message.
                if(!m_diagnosticApplication.SendMail(errorTextBox.Text))
                {
                    PolyMessageBox.Show(Resources.SendErrorInfo, Resources.SendMailFailed, MessageBoxButtons.OK,
                        MessageBoxIcon.Error, MessageSeverity.Error);
                }
            }
            catch(AccessViolationException ex)
            {
                PolyMessageBox.Show(Resources.SendErrorInfo + Environment.NewLine + ex.Message, Resources.SendMailFailed,
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageSeverity.Error);
            }
        }

        private void OnCloseButtonClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnMainFormFormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing proceeds at once when nothing is collecting.
            if(!m_diagnosticApplication.Collecting)
                return;

            // Cancel current operation
            m_diagnosticApplication.CancelCollectAsync();

            // Wait until current operation has been canceled
            while(m_diagnosticApplication.Collecting)
            {
                // Pumps messages until cancellation finishes, so the application's events and the
                // Collected handler can still run on the UI thread while the close waits.
                System.Windows.Forms.Application.DoEvents();
            }
        }

        private void OnAddFileButtonClick(object sender, EventArgs e)
        {
            if(addFileDialog.ShowDialog() != DialogResult.OK)
                return;

            try
            {
                // Extra files go into an "Additional Files" folder under the temporary directory;
                // CreateDirectory does nothing if the folder already exists.
                string additionalFilesPath = Path.Combine(Application.Instance.TempDirectory, @"Additional Files");
                Directory.CreateDirectory(additionalFilesPath);
                string fileToAdd = addFileDialog.FileName;
                // Overwrite is true, so adding a second file with the same name replaces the
                // first.
                File.Copy(fileToAdd, Path.Combine(additionalFilesPath, Path.GetFileName(fileToAdd)), true);
            }
            catch(IOException ioe)
            {
                PolyMessageBox.Show(ioe.Message, Resources.AddFileFailed, MessageBoxButtons.OK,
                    MessageBoxIcon.Error, MessageSeverity.Error);
            }
        }

        private void OnCategoryCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            CheckBox categoryCheckBox = (CheckBox)sender;
            TaskCategory category = (TaskCategory)categoryCheckBox.Tag;

            foreach(ITask task in m_diagnosticApplication.Tasks)
            {
                if(task.Category == category)
                {
                    // The loop stops at the first task of the category whose activation already
                    // matches the box, so later tasks of that category are left as they are.
                    if(categoryCheckBox.Checked == task.IsActivated)
                        break;

                    if(categoryCheckBox.Checked)
                        ActivateTask(task);
                    else
                        task.Deactivate();
                    // A task that became disabled forces the box off and disables it. Unchecking
                    // it raises CheckedChanged again and re-enters this handler.
                    if(task.IsDisabled)
                    {
                        categoryCheckBox.Checked = false;
                        categoryCheckBox.Enabled = false;
                    }
                }
            }
        }

        private void OnAboutLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using(PolyAboutDialog aboutDialog = new PolyAboutDialog())
            {
                aboutDialog.ShowDialog();
            }
        }

        private void OnHelpLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Looks for the release notes in the Doc folder under the startup path and opens the
            // file through the shell.
            string releaseNotesFile = Path.Combine(Path.Combine(System.Windows.Forms.Application.StartupPath, @"Doc"), Resources.ReleaseNotes);
            if(File.Exists(releaseNotesFile))
                Process.Start(releaseNotesFile);
            else
                PolyMessageBox.Show(Resources.NoReleaseNotesAvailable, Resources.ApplicationError,
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageSeverity.Error);
        }

        #endregion

        #region InitializeComponent

        /// <summary>
        /// Applies sizes and texts from the form's resources and wires each control's event to its
        /// handler. Making closeButton the form's CancelButton means Escape triggers the close
        /// handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.saveButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.sendButton = new System.Windows.Forms.Button();
            this.addFileButton = new System.Windows.Forms.Button();
            this.errorDescriptonLabel = new System.Windows.Forms.Label();
            this.collectAcqSettingsCheckBox = new System.Windows.Forms.CheckBox();
            this.collectScreenshotsCheckBox = new System.Windows.Forms.CheckBox();
            this.saveZipFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.addFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.errorTextBox = new System.Windows.Forms.TextBox();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.collectErrorCheckBox = new System.Windows.Forms.CheckBox();
            this.diagnosisButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.collectSetupCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.aboutLinkLabel = new System.Windows.Forms.LinkLabel();
            this.helpLinkLabel = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.statusStrip.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // saveButton
            // 
            resources.ApplyResources(this.saveButton, "saveButton");
            this.saveButton.Name = "saveButton";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.OnSaveButtonClick);
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.OnCloseButtonClick);
            // 
            // sendButton
            // 
            resources.ApplyResources(this.sendButton, "sendButton");
            this.sendButton.Name = "sendButton";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Click += new System.EventHandler(this.OnSendButtonClick);
            // 
            // addFileButton
            // 
            resources.ApplyResources(this.addFileButton, "addFileButton");
            this.addFileButton.Name = "addFileButton";
            this.addFileButton.UseVisualStyleBackColor = true;
            this.addFileButton.Click += new System.EventHandler(this.OnAddFileButtonClick);
            // 
            // errorDescriptonLabel
            // 
            resources.ApplyResources(this.errorDescriptonLabel, "errorDescriptonLabel");
            this.errorDescriptonLabel.Name = "errorDescriptonLabel";
            // 
            // collectAcqSettingsCheckBox
            // 
            resources.ApplyResources(this.collectAcqSettingsCheckBox, "collectAcqSettingsCheckBox");
            this.collectAcqSettingsCheckBox.Name = "collectAcqSettingsCheckBox";
            this.collectAcqSettingsCheckBox.UseVisualStyleBackColor = true;
            this.collectAcqSettingsCheckBox.CheckedChanged += new System.EventHandler(this.OnCategoryCheckBoxCheckedChanged);
            // 
            // collectScreenshotsCheckBox
            // 
            resources.ApplyResources(this.collectScreenshotsCheckBox, "collectScreenshotsCheckBox");
            this.collectScreenshotsCheckBox.Name = "collectScreenshotsCheckBox";
            this.collectScreenshotsCheckBox.UseVisualStyleBackColor = true;
            this.collectScreenshotsCheckBox.CheckedChanged += new System.EventHandler(this.OnCategoryCheckBoxCheckedChanged);
            // 
            // saveZipFileDialog
            // 
            resources.ApplyResources(this.saveZipFileDialog, "saveZipFileDialog");
            // 
            // addFileDialog
            // 
            resources.ApplyResources(this.addFileDialog, "addFileDialog");
            // 
            // errorTextBox
            // 
            resources.ApplyResources(this.errorTextBox, "errorTextBox");
            this.errorTextBox.Name = "errorTextBox";
            // 
            // statusStrip
            // 
            resources.ApplyResources(this.statusStrip, "statusStrip");
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel,
            this.toolStripProgressBar});
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.SizingGrip = false;
            // 
            // toolStripStatusLabel
            // 
            resources.ApplyResources(this.toolStripStatusLabel, "toolStripStatusLabel");
            this.toolStripStatusLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            // 
            // toolStripProgressBar
            // 
            resources.ApplyResources(this.toolStripProgressBar, "toolStripProgressBar");
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            // 
            // collectErrorCheckBox
            // 
            resources.ApplyResources(this.collectErrorCheckBox, "collectErrorCheckBox");
            this.collectErrorCheckBox.Name = "collectErrorCheckBox";
            this.collectErrorCheckBox.UseVisualStyleBackColor = true;
            this.collectErrorCheckBox.CheckedChanged += new System.EventHandler(this.OnCategoryCheckBoxCheckedChanged);
            // 
            // diagnosisButton
            // 
            resources.ApplyResources(this.diagnosisButton, "diagnosisButton");
            this.diagnosisButton.Name = "diagnosisButton";
            this.diagnosisButton.UseVisualStyleBackColor = true;
            this.diagnosisButton.Click += new System.EventHandler(this.OnDiagnosisButtonClick);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
            // 
            // collectSetupCheckBox
            // 
            resources.ApplyResources(this.collectSetupCheckBox, "collectSetupCheckBox");
            this.collectSetupCheckBox.Name = "collectSetupCheckBox";
            this.collectSetupCheckBox.UseVisualStyleBackColor = true;
            this.collectSetupCheckBox.CheckedChanged += new System.EventHandler(this.OnCategoryCheckBoxCheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Name = "panel1";
            // 
            // aboutLinkLabel
            // 
            resources.ApplyResources(this.aboutLinkLabel, "aboutLinkLabel");
            this.aboutLinkLabel.Name = "aboutLinkLabel";
            this.aboutLinkLabel.TabStop = true;
            this.aboutLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnAboutLinkLabelLinkClicked);
            // 
            // helpLinkLabel
            // 
            resources.ApplyResources(this.helpLinkLabel, "helpLinkLabel");
            this.helpLinkLabel.Name = "helpLinkLabel";
            this.helpLinkLabel.TabStop = true;
            this.helpLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnHelpLinkLabelLinkClicked);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.diagnosisButton);
            this.Controls.Add(this.collectSetupCheckBox);
            this.Controls.Add(this.collectErrorCheckBox);
            this.Controls.Add(this.helpLinkLabel);
            this.Controls.Add(this.aboutLinkLabel);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.errorTextBox);
            this.Controls.Add(this.collectScreenshotsCheckBox);
            this.Controls.Add(this.collectAcqSettingsCheckBox);
            this.Controls.Add(this.errorDescriptonLabel);
            this.Controls.Add(this.addFileButton);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnMainFormFormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

/*
 * Tests the Windows Forms screens, the message box filter, single-instance start-up and mail
 * sending built on a collect. Two shared statics link the tests: the `Application.Instance`
 * singleton and `PolyMessageBox.MessageFilter`. Each class's `Dispose` runs after every test and
 * resets these, so state does not carry over between tests. `WindowsTests` drives forms in-process
 * and starts the executable under mono. `StandInTests` puts `stubs/bin` first on `PATH` and points
 * `MAPI_OUTBOX` at a fresh temp folder, so collected output and sent mail can be read back as
 * files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Garnotix.DiagnosticReport;
using Garnotix.DiagnosticReport.ObjectModel;
using Garnotix.Windows;
using Xunit;
using Application = Garnotix.DiagnosticReport.ObjectModel.Application;

namespace Garnotix.Tests
{
    public sealed class WindowsTests : IDisposable
    {
        /// <summary>
        /// The first test writes this package file, and `Dispose` deletes it after every test.
        /// </summary>
        private static readonly string Package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Packages", "Tests.xml");

        public void Dispose()
        {
            // The first two tests change the filter, so it is set back to `Information` here.
            // `File.Delete` does not throw when the package was never written.
            PolyMessageBox.MessageFilter = MessageFilter.Information;
            File.Delete(Package);
            Application.Instance.Dispose();
        }

        private static T Control<T>(Form form, string name) where T : Control
        {
            // `Find` with `true` also searches nested containers. `Single` fails the test when a
            // control name matches zero controls or more than one.
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void MainFormOpensOverTheSessionWithItsCategoryBoxes()
        {
            // The package declares one disabled `RuntimeModules` task in the `Setup` category, and
            // the assertion on `collectSetupCheckBox` below expects that box to be disabled.
            File.WriteAllText(Package, "<ArrayOfTask xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>" +
                "<Task xsi:type='RuntimeModules'><Name>Locked</Name><Category>Setup</Category><IsDisabled>true</IsDisabled></Task></ArrayOfTask>");
            using (var form = new MainForm())
            {
                form.Show();
                Assert.False(Control<Button>(form, "cancelButton").Visible);
                Assert.True(ObjectModelTests.Task("DirectX Information").IsActivated);

                CheckBox acqSettings = Control<CheckBox>(form, "collectAcqSettingsCheckBox");
                Assert.True(acqSettings.Enabled && acqSettings.Checked);
                Assert.True(Control<CheckBox>(form, "collectScreenshotsCheckBox").Checked);
                Assert.True(Control<CheckBox>(form, "collectErrorCheckBox").Enabled);
                Assert.False(Control<CheckBox>(form, "collectSetupCheckBox").Enabled);
                Assert.All(Application.Instance.Tasks.Where(t => t.Category == TaskCategory.AcqSettings), t => Assert.True(t.IsActivated));

                // Unchecking the box must deactivate every `AcqSettings` task and also remove the
                // category from `ActiveCategories`.
                acqSettings.Checked = false;
                Assert.All(Application.Instance.Tasks.Where(t => t.Category == TaskCategory.AcqSettings), t => Assert.False(t.IsActivated));
                Assert.DoesNotContain(TaskCategory.AcqSettings, Application.Instance.ActiveCategories);
            }
        }

        [Fact]
        public void ASecondStartReachesTheFirstInstanceAndEnds()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiagnosticReport.exe");
            using (Process first = Process.Start("mono", "\"" + exe + "\""))
            {
                try
                {
                    // `WaitForExit` returns false here, meaning the first instance is still
                    // running after 8 seconds.
                    Assert.False(first.WaitForExit(8000));
                    using (Process second = Process.Start("mono", "\"" + exe + "\""))
                    {
                        // The second start must end by itself within 30 seconds with exit code 0
                        // while the first keeps running.
                        Assert.True(second.WaitForExit(30000));
                        Assert.Equal(0, second.ExitCode);
                    }
                    Assert.False(first.HasExited);
                }
                finally
                {
                    // `Kill` sits in `finally` so the first instance is stopped even when an
                    // assertion above throws.
                    first.Kill();
                }
            }
        }

        [Fact]
        public void PasswordFormAcceptsOnlyTheRightPassword()
        {
            PolyMessageBox.MessageFilter = MessageFilter.ShowAlways;
            using (var form = new PasswordForm("secret"))
            {
                form.Show();
                TextBox password = Control<TextBox>(form, "passwordTextBox");
                Button ok = Control<Button>(form, "okButton");
                // After a wrong password the dialog result must not be `OK` and the box must be
                // emptied. Only the right text then gives `OK`.
                password.Text = "wrong";
                ok.PerformClick();
                Assert.NotEqual(DialogResult.OK, form.DialogResult);
                Assert.Equal(string.Empty, password.Text);
                password.Text = "secret";
                ok.PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
        }

        [Fact]
        public void MessageBoxAnswersBelowTheFilterWithoutShowing()
        {
            PolyMessageBox.MessageFilter = MessageFilter.ShowAlways;
            // Each call returns an answer: `Error` with `OKCancel` gives `OK`, `Warning` with
            // `RetryCancel` gives `Cancel`, `Information` with `AbortRetryIgnore` gives `Ignore`.
            // `YesNo` with `Error` is rejected with `ArgumentException`.
            Assert.Equal(DialogResult.OK, PolyMessageBox.Show("x", "c", MessageBoxButtons.OKCancel, MessageBoxIcon.Error, MessageSeverity.Error));
            Assert.Equal(DialogResult.Cancel, PolyMessageBox.Show("x", "c", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, MessageSeverity.Warning));
            Assert.Equal(DialogResult.Ignore, PolyMessageBox.Show("x", "c", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error, MessageSeverity.Information));
            Assert.Equal(DialogResult.OK, PolyMessageBox.Show("x", MessageBoxIcon.Error, MessageSeverity.Error));
            Assert.Throws<ArgumentException>(() => PolyMessageBox.Show("x", "c", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageSeverity.Error));
        }

        [Fact]
        public void ExceptionMessageListsTheInnerExceptions()
        {
            // A three-deep chain must yield each message from outer to inner, each followed by a
            // newline. Null yields an empty string.
            var e = new InvalidOperationException("outer", new IOException("middle", new UnauthorizedAccessException("inner")));
            Assert.Equal("outer" + Environment.NewLine + "middle" + Environment.NewLine + "inner" + Environment.NewLine,
                MainForm.GetExceptionMessage(e));
            Assert.Equal(string.Empty, MainForm.GetExceptionMessage(null));
        }
    }

    public sealed class StandInTests : IDisposable
    {
        /// <summary>
        /// A GUID in `N` format (32 hex digits) gives each test instance its own outbox folder.
        /// </summary>
        private readonly string m_outbox = Path.Combine(Path.GetTempPath(), "garnotix-outbox-" + Guid.NewGuid().ToString("N"));

        public StandInTests()
        {
            // The path climbs five levels up from the output folder. The `StartsWith` check stops
            // the folder being prepended again on each test, and `:` is the Unix `PATH` separator.
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/bin"));
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(stubs))
                Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("MAPI_OUTBOX", m_outbox);
        }

        public void Dispose()
        {
            Application.Instance.Dispose();
            if (Directory.Exists(m_outbox))
                Directory.Delete(m_outbox, true);
        }

        [Fact]
        public void DirectXInformationRunsTheCheckerOncePerOption()
        {
            ObjectModelTests.Collect("DirectX Information");
            // The log's first line is the command and the second its output. Twenty lines must
            // start with the executable name, one for each option run.
            string[] log = File.ReadAllLines(ObjectModelTests.TempFile("DirectX Information", "CheckDxCaps.log"));
            Assert.Equal("CheckDxCaps.exe -dx 9.1", log[0]);
            Assert.Equal("CheckDxCaps -dx 9.1: no Direct3D device is present.", log[1]);
            Assert.Equal(20, log.Count(l => l.StartsWith("CheckDxCaps.exe ")));
            Assert.Contains("CheckDxCaps.exe -caps d2d", log);
        }

        [Fact]
        public void SendMailAttachesTheReportAfterACollect()
        {
            ObjectModelTests.Collect("DirectX Information");
            Assert.True(Application.Instance.SendMail("It crashed."));
            // `SendMail` writes each mail into its own folder, so `Single` also checks that
            // exactly one mail was sent.
            string mail = Directory.GetDirectories(m_outbox).Single();
            string message = File.ReadAllText(Path.Combine(mail, "message.txt"));
            // The header lines end with `\n`, and the zip holds the log under a folder named after
            // the task.
            Assert.Contains("Subject: Diagnostic Report\nAttachment: Diagnostic Report.zip\n", message);
            Assert.Contains("It crashed.", message);
            Assert.Contains("The diagnosis data is in the attached zip file.", message);
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(Path.Combine(mail, "Diagnostic Report.zip")))
                Assert.NotNull(zip.GetEntry("DirectX Information/CheckDxCaps.log"));
        }

        [Fact]
        public void SendMailWithoutACollectAsksForTheData()
        {
            // With no collect before it, the mail has no attachment line and its body asks for the
            // data.
            Assert.True(Application.Instance.SendMail("It crashed."));
            string message = File.ReadAllText(Path.Combine(Directory.GetDirectories(m_outbox).Single(), "message.txt"));
            Assert.DoesNotContain("Attachment:", message);
            Assert.Contains("Please collect the diagnosis data", message);
        }

        [Fact]
        public void AMissingAttachmentFailsTheMail()
        {
            var mapi = new Garnotix.Common.Mapi();
            mapi.AddRecipient("Support", "support@example.com", false);
            // The attachment path lies inside an outbox that does not exist yet. A failed send
            // must return false and must leave no outbox folder behind.
            mapi.AddAttachment(Path.Combine(m_outbox, "missing.zip"));
            Assert.False(mapi.SendMail("subject", "body"));
            Assert.False(Directory.Exists(m_outbox));
        }
    }
}

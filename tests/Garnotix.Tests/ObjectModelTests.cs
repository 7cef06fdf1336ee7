/*
 * Integration tests for the diagnostic report session. Each test writes a package of task
 * definitions beside the test assembly, gets the session from Application.Instance, and activates
 * and collects tasks. It then checks the registry values, copied files, dumps and events that
 * result. The constructor writes the package before any test reads Instance. Dispose ends the
 * session and deletes the package, the per-test data folder and the test registry key. Collect
 * activates tasks, records the events raised during an asynchronous collect, and waits for it to
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Garnotix.DiagnosticReport.ObjectModel;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Xunit;
using Application = Garnotix.DiagnosticReport.ObjectModel.Application;

namespace Garnotix.Tests
{
    /// <summary>
    /// Drives the diagnostic session through Application.Instance, with the tasks of a package
    /// file that each test writes beside the test assembly, as the program reads its packages.
    /// </summary>
    public sealed class ObjectModelTests : IDisposable
    {
        /// <summary>
        /// Registry key under HKLM used by the package's tasks. Dispose deletes it with all
        /// subkeys.
        /// </summary>
        internal const string TestKey = @"HKEY_LOCAL_MACHINE\Software\GarnotixTests";
        /// <summary>
        /// Instance reads the package when it builds a session, so the file must be written before
        /// Instance is first used.
        /// </summary>
        private static readonly string Package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Packages", "Tests.xml");
        /// <summary>
        /// A folder named after a new GUID for each test instance, so tests do not see each other's
        /// data files.
        /// </summary>
        private readonly string m_data = Path.Combine(Path.GetTempPath(), "garnotix-tests-" + Guid.NewGuid().ToString("N"));

        public ObjectModelTests()
        {
            Directory.CreateDirectory(m_data);
            // WritePackage fills the {data}, {bin} and {process} placeholders. Test Service writes
            // TraceLevel 4 when activated and collects only files from the last 2 days. Broken
            // Registry has an empty key name, which makes its collect fail.
            WritePackage(@"
  <Task xsi:type='RegistryInformation'><Name>Test Registry</Name><Category>AcqSettings</Category>
    <RegKey><KeyName>" + TestKey + @"</KeyName></RegKey></Task>
  <Task xsi:type='ApplicationFile'><AllowMultipleCollect>true</AllowMultipleCollect><Name>Test Files</Name><Category>AcqSettings</Category>
    <Location><SearchPath>{data}/files</SearchPath><SearchAllSubfolders>true</SearchAllSubfolders><FileName>*.log</FileName></Location></Task>
  <Task xsi:type='ServiceFile'><Name>Test Service</Name><Category>Installation</Category>
    <RegKeys><KeyValuePair><KeyName>" + TestKey + @"\Service</KeyName><ValueName>TraceLevel</ValueName>
      <Value xsi:type='xsd:int'>4</Value><ValueKind>DWord</ValueKind></KeyValuePair></RegKeys>
    <Location><SearchPath>{data}/service</SearchPath><DaysOfInterest>2</DaysOfInterest><FileName>*.log</FileName></Location></Task>
  <Task xsi:type='EventLog'><Name>Test Event Log</Name><Category>Setup</Category><LogName>GarnotixTests</LogName></Task>
  <Task xsi:type='ProductInformation'><Name>Test Product</Name><Category>Setup</Category>
    <Location><SearchPath>{bin}</SearchPath><FileName>Garnotix.Common.dll</FileName></Location></Task>
  <Task xsi:type='RuntimeModules'><Name>Test Modules</Name><Category>Setup</Category><ProcessName>{process}</ProcessName></Task>
  <Task xsi:type='RegistryInformation'><Name>Broken Registry</Name><Category>Defects</Category><RegKey><KeyName /></RegKey></Task>");
        }

        public void Dispose()
        {
            // The session is disposed first, which deactivates tasks and restores registry values.
            // DeleteSubKeyTree with false does not throw when the key is absent.
            Application.Instance.Dispose();
            File.Delete(Package);
            Directory.Delete(m_data, true);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\GarnotixTests", false);
        }

        internal void WritePackage(string tasks)
        {
            // Wraps the task elements in an ArrayOfTask root that declares the xsi and xsd
            // prefixes used by xsi:type. The base directory's trailing slash is trimmed before
            // {bin} is inserted.
            File.WriteAllText(Package, "<ArrayOfTask xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>" +
                tasks.Replace("{data}", m_data).Replace("{bin}", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'))
                    .Replace("{process}", Process.GetCurrentProcess().ProcessName) + "</ArrayOfTask>");
        }

        internal static ITask Task(string name)
        {
            // Single throws unless exactly one task has the name.
            return Application.Instance.Tasks.Single(t => t.Name == name);
        }

        /// <summary>
        /// Collects the activated tasks and returns what was raised, in order.
        /// </summary>
        internal static List<string> Collect(params string[] taskNames)
        {
            foreach (string name in taskNames)
                Task(name).Activate();
            // The shared handler records each task's Collecting event, so the list shows the order
            // in which the session runs its tasks.
            Application application = Application.Instance;
            var raised = new List<string>();
            var collected = new ManualResetEvent(false);
            EventHandler collecting = (s, e) => raised.Add("Collecting " + ((ITask)s).Name);
            foreach (ITask task in application.Tasks)
                task.Collecting += collecting;
            application.CollectStart += (s, e) => raised.Add("CollectStart");
            application.ThreadException += (s, e) => raised.Add("ThreadException " + e.Exception.Message);
            // Collected is expected while Collecting is still true ("Collected True"). The loop
            // below then waits up to about one second for the flag to clear.
            application.Collected += (s, e) => { raised.Add("Collected " + application.Collecting); collected.Set(); };
            application.CollectAsync();
            // Waits up to one minute for Collected, failing the test otherwise.
            Assert.True(collected.WaitOne(60000));
            for (int i = 0; i < 100 && application.Collecting; i++)
                Thread.Sleep(10);
            Assert.False(application.Collecting);
            // Task handlers are removed again, while the session-level handlers stay attached for
            // the rest of the session.
            foreach (ITask task in application.Tasks)
                task.Collecting -= collecting;
            return raised;
        }

        internal static string TempFile(string task, string file)
        {
            // Each task writes into a folder named after it under the session's temp directory.
            return Path.Combine(Application.Instance.TempDirectory, task, file);
        }

        private string DataFile(string path, string text)
        {
            string file = Path.Combine(m_data, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void ActivatingARegistryTaskWritesItsKeysAndDeactivatingRestoresThem()
        {
            // Activate writes TraceLevel 4, and Deactivate removes the Service key it created.
            // ActiveCategoriesChanged fires for each, 2 in all.
            ITask service = Task("Test Service");
            Assert.Equal(TaskCategory.Setup, service.Category);
            int changes = 0;
            Application.Instance.ActiveCategoriesChanged += (s, e) => changes++;

            service.Activate();
            Assert.True(service.IsActivated);
            Assert.Equal(4, Registry.GetValue(TestKey + @"\Service", "TraceLevel", null));
            Assert.Equal(TaskCategory.Setup, Assert.Single(Application.Instance.ActiveCategories));
            service.Deactivate();
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\GarnotixTests\Service"));
            Assert.Empty(Application.Instance.ActiveCategories);
            Assert.Equal(2, changes);

            // In a new session, a value that was there before is put back.
            Application.Instance.Dispose();
            // The value 1 already present is kept at activation and written back at deactivation,
            // so the key remains.
            Registry.SetValue(TestKey + @"\Service", "TraceLevel", 1, RegistryValueKind.DWord);
            service = Task("Test Service");
            service.Activate();
            Assert.Equal(4, Registry.GetValue(TestKey + @"\Service", "TraceLevel", null));
            service.Deactivate();
            Assert.Equal(1, Registry.GetValue(TestKey + @"\Service", "TraceLevel", null));

            // A key that cannot be written puts back the keys written before it.
            Application.Instance.Dispose();
            WritePackage(@"<Task xsi:type='ServiceFile'><Name>Half Service</Name><Category>Setup</Category><RegKeys>
    <KeyValuePair><KeyName>" + TestKey + @"\Service</KeyName><ValueName>TraceLevel</ValueName><Value xsi:type='xsd:int'>4</Value><ValueKind>DWord</ValueKind></KeyValuePair>
    <KeyValuePair><KeyName>" + TestKey + @"\Service</KeyName></KeyValuePair></RegKeys></Task>");
            // The second pair has no value name and no value, so activation throws
            // InvalidOperationException. TraceLevel is back to 1 and the task stays inactive.
            Assert.Throws<InvalidOperationException>(() => Task("Half Service").Activate());
            Assert.Equal(1, Registry.GetValue(TestKey + @"\Service", "TraceLevel", null));
            Assert.False(Task("Half Service").IsActivated);
        }

        [Fact]
        public void CollectRunsTheActivatedTasksInOrderAndDumpsTheRegistry()
        {
            // A string value in a subkey and the key's default value, whose name is empty, must
            // both appear in the dump, the default as "(Default)".
            Registry.SetValue(TestKey + @"\Acquisition", "Rate", "250", RegistryValueKind.String);
            Registry.SetValue(TestKey, "", 7, RegistryValueKind.DWord);
            DataFile("files/trace.log", "trace");

            List<string> raised = Collect("Test Registry", "Test Files");

            // The events run CollectStart, then each task's Collecting, then Collected. The dump
            // is read from the file "Test Registry32.txt", and the unactivated Test Product leaves
            // no folder.
            Assert.Equal(new[] { "CollectStart", "Collecting Test Registry", "Collecting Test Files", "Collected True" }, raised);
            string dump = File.ReadAllText(TempFile("Test Registry", "Test Registry32.txt"));
            Assert.Contains(TestKey + @"\Acquisition" + Environment.NewLine + "Rate: 250", dump, StringComparison.OrdinalIgnoreCase);
            Assert.Contains("(Default): 7", dump);
            Assert.True(File.Exists(TempFile("Test Files", "trace.log")));
            Assert.False(Directory.Exists(Path.Combine(Application.Instance.TempDirectory, "Test Product")));
            Assert.Equal(1, Application.Instance.NoOfCollects);
        }

        [Fact]
        public void ApplicationFilesKeepTheFoldersOfSameNamedFilesAndTheSecondCollectAddsASuffix()
        {
            // Two trace.log files in different folders both match *.log. other.txt does not match.
            DataFile("files/a/trace.log", "a");
            DataFile("files/b/trace.log", "b");
            DataFile("files/b/other.log", "other");
            DataFile("files/b/other.txt", "not matched");

            Collect("Test Files");
            string root = Path.Combine(Application.Instance.TempDirectory, "Test Files");
            string[] copied = Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(root.Length + 1)).OrderBy(f => f).ToArray();
            // The two same-named files are copied under their full source path without the leading
            // slash, while the single other.log stays at the top.
            Assert.Equal(new[] { "other.log", Path.Combine(m_data, "files/a/trace.log").TrimStart('/'),
                Path.Combine(m_data, "files/b/trace.log").TrimStart('/') }, copied);
            Assert.Equal("b", File.ReadAllText(Path.Combine(root, Path.Combine(m_data, "files/b/trace.log").TrimStart('/'))));

            // Test Files stays activated for a second collect in the same session. The existing
            // other.log makes the copy go to other_1.log.
            Collect();
            Assert.True(File.Exists(Path.Combine(root, "other_1.log")));
        }

        [Fact]
        public void LocationsFilterByAgeAndRefuseWrongPaths()
        {
            // old.log is dated three days back and new.log is today. With DaysOfInterest 2 only
            // new.log passes, and -1 turns the age filter off.
            File.SetLastWriteTime(DataFile("service/old.log", "old"), DateTime.Today.AddDays(-3));
            DataFile("service/new.log", "new");
            var location = new Location(null, Path.Combine(m_data, "service"), false, "*.log") { DaysOfInterest = 2 };
            Assert.Equal(new[] { "new.log" }, location.GetFullPaths(false).Select(f => f.Name));
            location.DaysOfInterest = -1;
            Assert.Equal(2, location.GetFullPaths(false).Length);
            // With the argument true, this location gives an empty result. A folder that does not
            // exist also gives an empty result instead of an error.
            Assert.Empty(location.GetFullPaths(true));
            Assert.Empty(new Location("", "/no/such/folder", false, "*").GetFullPaths(false));

            // A relative path without a special folder, an absolute path with Temp, and the
            // special folder name Desktop are all refused. Temp with a relative path resolves
            // under the system temp path.
            Assert.Throws<InvalidOperationException>(() => new Location("", "relative", false, "*").GetFullPaths(false));
            Assert.Throws<InvalidOperationException>(() => new Location("Temp", m_data, false, "*").GetFullPaths(false));
            Assert.Throws<NotSupportedException>(() => new Location("Desktop", "x", false, "*").GetFullPaths(false));
            Assert.Equal(Path.Combine(Path.GetTempPath(), "x"), new Location("Temp", "x", false, "*").GetSearchDirectory(false).FullName);

            // The service task copies only new.log, applying its own DaysOfInterest of 2.
            Collect("Test Service");
            Assert.Equal(new[] { "new.log" }, Directory.GetFiles(Path.Combine(Application.Instance.TempDirectory, "Test Service")).Select(Path.GetFileName));
        }

        [Fact]
        public void EventLogTaskWritesTheEntriesOfTheLog()
        {
            // The Mono runtime reads MONO_EVENTLOG_TYPE to keep a local event log under the given
            // folder, here inside the test's data folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(m_data, "eventlog"));
            System.Diagnostics.EventLog.CreateEventSource("GarnotixTestSource", "GarnotixTests");
            System.Diagnostics.EventLog.WriteEntry("GarnotixTestSource", "disk full", EventLogEntryType.Error);

            Collect("Test Event Log");
            string[] lines = File.ReadAllLines(TempFile("Test Event Log", "Test Event Log.txt"));
            // The dump starts with a header line, then a tab-separated line per entry that ends
            // with type, source and message.
            Assert.Equal("All entries of the event log:", lines[0]);
            Assert.EndsWith("\tError\tGarnotixTestSource\tdisk full", lines[1]);
        }

        [Fact]
        public void ProductInformationWritesTheVersionsOfTheProductFiles()
        {
            Collect("Test Product");
            string text = File.ReadAllText(TempFile("Test Product", "Test Product.txt"));
            Assert.Contains("Garnotix.Common.dll", text);
            // The file version from the assembly's version info must appear in the written text.
            Assert.Contains(FileVersionInfo.GetVersionInfo(typeof(Garnotix.Common.MathEx).Assembly.Location).FileVersion, text);
        }

        [Fact]
        public void RuntimeModulesListTheModulesOfTheRunningProcess()
        {
            Collect("Test Modules");
            string text = File.ReadAllText(TempFile("Test Modules", "Test Modules.txt"));
            Assert.Contains(Process.GetCurrentProcess().ProcessName + " (" + Process.GetCurrentProcess().Id + ")", text);
            Assert.Contains(Process.GetCurrentProcess().MainModule.FileName, text);
        }

        [Fact]
        public void ScreenshotSavesOnePictureOfEachScreen()
        {
            // Screenshot is not declared in the package but exists in the session. The picture of
            // the first screen must be as large as the primary screen.
            Collect("Screenshot");
            using (var picture = new System.Drawing.Bitmap(TempFile("Screenshot", "Screenshot1.png")))
                Assert.Equal(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size, picture.Size);
        }

        [Fact]
        public void CancelStopsBeforeTheNextTaskAndCollectedStillComes()
        {
            // Cancelling from the CollectStart handler stops before any task runs, yet Collected
            // still arrives.
            Application.Instance.CollectStart += (s, e) => Application.Instance.CancelCollectAsync();
            Assert.Equal(new[] { "CollectStart", "Collected True" }, Collect("Test Registry", "Test Files"));
        }

        [Fact]
        public void AThrowingTaskRaisesThreadExceptionAndTheCollectGoesOn()
        {
            // The failing task's message, prefixed with its task name, arrives through
            // ThreadException, and the collect goes on to Collected. Test Registry runs before
            // Broken Registry even though it was activated after it.
            Registry.SetValue(TestKey, "Rate", 1);
            List<string> raised = Collect("Broken Registry", "Test Registry");
            Assert.Equal(new[] { "CollectStart", "Collecting Test Registry", "Collecting Broken Registry",
                "ThreadException Broken Registry: The registry key  is invalid.", "Collected True" }, raised);
        }

        [Fact]
        public void SaveWritesAZipThatOpensOnlyWithThePassword()
        {
            DataFile("files/trace.log", "trace");
            Collect("Test Files");
            string zip = Path.Combine(m_data, "report.zip");
            // Save writes the task folders and an "Error Description.txt" entry holding the given
            // text. That entry is encrypted, reading it with a wrong password throws, and
            // ZipPassword opens it.
            Application.Instance.Save(zip, "It crashed.");

            using (var archive = new ZipFile(zip))
            {
                ZipEntry description = archive.GetEntry("Error Description.txt");
                Assert.True(description.IsCrypted);
                Assert.NotNull(archive.GetEntry("Test Files/trace.log"));
                archive.Password = "wrong";
                Assert.ThrowsAny<Exception>(() => new StreamReader(archive.GetInputStream(description)).ReadToEnd());
                archive.Password = Application.Instance.ZipPassword;
                Assert.Equal("It crashed.", new StreamReader(archive.GetInputStream(description)).ReadToEnd());
            }
        }

        [Fact]
        public void DisposeDeactivatesEveryTaskAndRemovesTheTempDirectory()
        {
            // The session is kept in a local so it can be checked after Dispose. Instance then
            // builds a new session, in which Test Service is inactive.
            Application session = Application.Instance;
            Collect("Test Service");
            Assert.True(Directory.Exists(session.TempDirectory));
            Assert.Equal(4, Registry.GetValue(TestKey + @"\Service", "TraceLevel", null));

            session.Dispose();
            Assert.False(Task("Test Service").IsActivated);
            Assert.False(Directory.Exists(session.TempDirectory));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\GarnotixTests\Service"));
            Assert.NotSame(session, Application.Instance);
        }

        [Fact]
        public void TaskNamesMustBeUnique()
        {
            Application.Instance.Dispose();
            // A package task named Screenshot clashes with the session's own Screenshot task, so
            // Instance throws.
            WritePackage("<Task xsi:type='RuntimeModules'><Name>Screenshot</Name><Category>Setup</Category></Task>");
            Assert.Equal("The names of the diagnostic tasks are not unique.",
                Assert.Throws<InvalidOperationException>(() => Application.Instance).Message);
            // The package is deleted before Dispose, because Dispose calls Application.Instance
            // and would otherwise meet the same clash.
            File.Delete(Package);
        }
    }
}

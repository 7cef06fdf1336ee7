namespace Garnotix.DiagnosticReport.ObjectModel
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Xml.Serialization;
    using ICSharpCode.SharpZipLib.Zip;
    using Garnotix.Common;
    using Garnotix.Common.Collections;
    using Garnotix.DiagnosticReport.ObjectModel.Properties;

    /// <summary>
    /// One diagnostic session: its tasks, the temp directory they collect into, and saving or
    /// mailing the result.
    /// </summary>
    public sealed class Application : IDisposable
    {
        private static readonly object m_lock = new object();
        private static Application m_instance;

        private readonly NamedCollection<Task> m_tasks = new NamedCollection<Task>();
        private readonly string m_tempDirectory =
            Path.Combine(Path.GetTempPath(), "DiagnosticReport_" + Guid.NewGuid().ToString("N"));
        private List<TaskCategory> m_activeCategories = new List<TaskCategory>();
        private volatile bool m_cancel;
        private volatile bool m_collecting;

        private Application()
        {
            ZipPassword = ConfigurationManager.AppSettings["ZipPassword"];

            m_tasks.Add(new DirectXInformation());
            if (string.IsNullOrEmpty(Environment.GetFolderPath(Environment.SpecialFolder.System)))
            {
                Trace.TraceWarning("{0}: Gac Modules is not available on this platform.", DateTime.Now);
            }
            else
            {
                m_tasks.Add(new GacModules(this));
            }

            // The package tasks come before Dr. Watson: MainForm stops switching a category at the
            // first task whose state already matches the box, and Dr. Watson declines to activate
            // on most platforms.
            string packages = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Packages");
            if (Directory.Exists(packages))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Task[]));
                foreach (string package in Directory.GetFiles(packages, "*.xml"))
                {
                    using (FileStream stream = File.OpenRead(package))
                    {
                        foreach (Task task in (Task[])serializer.Deserialize(stream))
                        {
                            m_tasks.Add(task);
                        }
                    }
                }
            }

            m_tasks.Add(new Drwatson());
            m_tasks.Add(new Screenshot());

            if (!m_tasks.IsUnique)
            {
                throw new InvalidOperationException(Resources.NoUniqueTaskNames);
            }

            foreach (Task task in m_tasks)
            {
                task.IsActivatedChanged += OnTaskIsActivatedChanged;
            }
        }

        /// <summary>
        /// The current session, made on first use and again after Dispose.
        /// </summary>
        public static Application Instance
        {
            get
            {
                lock (m_lock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new Application();
                    }

                    return m_instance;
                }
            }
        }

        public IEnumerable<ITask> Tasks
        {
            get { return m_tasks; }
        }

        /// <summary>
        /// The categories of all tasks.
        /// </summary>
        public List<TaskCategory> Categories
        {
            get { return GetCategories(false); }
        }

        /// <summary>
        /// The categories that have an activated task.
        /// </summary>
        public List<TaskCategory> ActiveCategories
        {
            get { return m_activeCategories; }
        }

        public string TempDirectory
        {
            get { return m_tempDirectory; }
        }

        public string ZipPassword { get; private set; }

        /// <summary>
        /// The number of collects finished in this session.
        /// </summary>
        public int NoOfCollects { get; private set; }

        /// <summary>
        /// True from CollectAsync until Collected has been raised.
        /// </summary>
        public bool Collecting
        {
            get { return m_collecting; }
        }

        public event EventHandler ActiveCategoriesChanged;

        public event EventHandler CollectStart;

        public event EventHandler Collected;

        public event ThreadExceptionEventHandler ThreadException;

        /// <summary>
        /// True on a 64-bit Windows, which has WOW64 registry views and "Program Files (x86)".
        /// </summary>
        public static bool Is64BitOS()
        {
            return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles(x86)"));
        }

        /// <summary>
        /// Collects the activated tasks on a background thread.
        /// </summary>
        public void CollectAsync()
        {
            m_cancel = false;
            m_collecting = true;
            Thread thread = new Thread(Collect);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Stops the collection before the next task.
        /// </summary>
        public void CancelCollectAsync()
        {
            m_cancel = true;
        }

        /// <summary>
        /// Writes the error description into the temp directory and zips the directory,
        /// protected by the ZipPassword.
        /// </summary>
        public void Save(string fileName, string errorDescription)
        {
            Directory.CreateDirectory(m_tempDirectory);
            File.WriteAllText(Path.Combine(m_tempDirectory, Resources.ErrorDescription + ".txt"), errorDescription);
            FastZip zip = new FastZip();
            zip.Password = ZipPassword;
            zip.CreateZip(fileName, m_tempDirectory, true, null);
        }

        /// <summary>
        /// Opens a mail with the collected data attached, or asking for it when nothing was
        /// collected.
        /// </summary>
        public bool SendMail(string errorDescription)
        {
            Mapi mapi = new Mapi();
            StringBuilder body = new StringBuilder(Resources.ErrorDescription).AppendLine(":");
            body.AppendLine(errorDescription).AppendLine();
            if (Directory.Exists(m_tempDirectory))
            {
                string zipFile = Path.Combine(Path.GetTempPath(), Resources.DiagnosticReport + ".zip");
                Save(zipFile, errorDescription);
                mapi.AddAttachment(zipFile);
                body.Append(Resources.SeeAttachedZip);
            }
            else
            {
                body.Append(Resources.AttachDiagnosisDataToMail);
            }

            return mapi.SendMailPopup(Resources.DiagnosticReport, body.ToString());
        }

        /// <summary>
        /// Ends the session: every task is disposed, which restores what it changed, and the temp
        /// directory is deleted.
        /// </summary>
        public void Dispose()
        {
            foreach (Task task in m_tasks)
            {
                task.Dispose();
            }

            if (Directory.Exists(m_tempDirectory))
            {
                Directory.Delete(m_tempDirectory, true);
            }

            lock (m_lock)
            {
                if (m_instance == this)
                {
                    m_instance = null;
                }
            }
        }

        private void Collect()
        {
            try
            {
                EventServices.Raise(CollectStart, this, EventArgs.Empty);
                Directory.CreateDirectory(m_tempDirectory);
                foreach (Task task in m_tasks)
                {
                    if (m_cancel)
                    {
                        break;
                    }

                    if (!task.IsActivated)
                    {
                        continue;
                    }

                    try
                    {
                        task.Collect();
                    }
                    catch (Exception ex)
                    {
                        EventServices.RaiseDelegate(ThreadException, this, new ThreadExceptionEventArgs(ex));
                    }
                }
            }
            finally
            {
                NoOfCollects++;
                try
                {
                    EventServices.Raise(Collected, this, EventArgs.Empty);
                }
                finally
                {
                    m_collecting = false;
                }
            }
        }

        private List<TaskCategory> GetCategories(bool activatedOnly)
        {
            List<TaskCategory> categories = new List<TaskCategory>();
            foreach (Task task in m_tasks)
            {
                if ((!activatedOnly || task.IsActivated) && !categories.Contains(task.Category))
                {
                    categories.Add(task.Category);
                }
            }

            return categories;
        }

        private void OnTaskIsActivatedChanged(object sender, EventArgs e)
        {
            List<TaskCategory> active = GetCategories(true);
            if (active.Count == m_activeCategories.Count && active.TrueForAll(m_activeCategories.Contains))
            {
                return;
            }

            m_activeCategories = active;
            EventServices.Raise(ActiveCategoriesChanged, this, EventArgs.Empty);
        }
    }
}

namespace Garnotix.DiagnosticReport.ObjectModel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Security;
    using System.Xml.Serialization;
    using ICSharpCode.SharpZipLib.Zip;
    using Garnotix.Common;
    using Garnotix.Common.Collections;
    using Garnotix.DiagnosticReport.ObjectModel.Properties;

    /// <summary>
    /// Represents a task within a package which can be activated and can collect data.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ProductInformation))]
    [XmlInclude(typeof(EventLog))]
    [XmlInclude(typeof(ServiceFile))]
    [XmlInclude(typeof(ApplicationFile))]
    [XmlInclude(typeof(RuntimeModules))]
    [XmlInclude(typeof(RegistryInformation))]
    public abstract class Task : ITask, INamedItem, IDisposable
    {
        private bool m_hasCollected;
        private string m_tempPath;

        /// <summary>
        /// Collects the data assigned to the task.
        /// </summary>
        /// <returns><c>true</c> if the task was successfully executed; <c>false</c> otherwise.</returns>
        protected abstract bool CollectCore();

        /// <summary>
        /// Gets or sets a value indicating whether the task can be collected multiple times.
        /// </summary>
        /// <value><c>true</c> if the task can be collected more than one time; otherwise, <c>false</c>.</value>
        public bool AllowMultipleCollect { get; set; }

        /// <summary>
        /// Gets or sets the product name.
        /// </summary>
        /// <value>The product name.</value>
        public string Product { get; set; }

        [XmlElement(ElementName = "Name")]
        public string TaskName { get; set; }

        /// <summary>
        /// Collects data for this task.
        /// </summary>
        internal void Collect()
        {
            // This is checked before activation, so an already collected single-collect task
            // returns quietly even when it is not activated.
            if (!AllowMultipleCollect && m_hasCollected)
            {
                Trace.TraceInformation("{0}: Task \"{1}\" is configured to collect its data only once.", DateTime.Now, Name);
                return;
            }

            if (!IsActivated)
            {
                throw new InvalidOperationException(Resources.TaskActivateBefore);
            }

            // Handlers run before any data is collected.
            EventServices.Raise(Collecting, this, null);

            Trace.TraceInformation("{0}: Collecting data for task \"{1}\".", DateTime.Now, Name);
            // Only a successful CollectCore marks the task as collected, so a failed
            // single-collect task can run again.
            m_hasCollected = CollectCore();
        }

        /// <summary>
        /// Copy the data assigned to the <paramref name="location"/> to temporary directory.
        /// </summary>
        /// <param name="location">The source location.</param>
        /// <returns>
        /// <c>true</c> if the data was successfuly copied to the temporary directory; <c>false</c> otherwise.
        /// </returns>
        protected bool CopyLocationToTemp(Location location)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            var fullPaths = location.GetFullPaths(false);
            // A location that resolves to no files counts as a failure, and nothing is copied.
            if (fullPaths.Length == 0)
            {
                return false;
            }

            var filenames = new List<string>(fullPaths.Length);
            foreach (var fullPath in fullPaths)
            {
                filenames.Add(fullPath.Name);
            }

            var success = true;
            foreach (var file in fullPaths)
            {
                // A file name seen more than once among the paths would overwrite itself in the
                // flat temp folder, so such files keep their source folders. For example,
                // C:\A\log.txt and C:\B\log.txt become A\log.txt and B\log.txt.
                var preserveHierarchy = location.PreserveSubfoldersHierarchy ||
                    (filenames.IndexOf(file.Name) != filenames.LastIndexOf(file.Name));
                // &= on bool does not short-circuit, so every file is still tried after one fails.
                success &= CopyFileToTemp(file, preserveHierarchy);
            }

            return success;
        }

        protected string GetTempFile(string fileName)
        {
            return GetTempFile(GetTempPath(), fileName);
        }

        private string GetTempFile(FileInfo file, bool preserveHierarchy)
        {
            var tempPath = GetTempPath();
            if (preserveHierarchy)
            {
                // The root is cut off because Path.Combine would drop tempPath if handed a rooted
                // path. For example, "C:\Logs\App" becomes "Logs\App".
                var temp = file.DirectoryName.Substring(Path.GetPathRoot(file.DirectoryName).Length);
                tempPath = Path.Combine(tempPath, temp);
                Directory.CreateDirectory(tempPath);
            }

            return GetTempFile(tempPath, file.Name);
        }

        private string GetTempPath()
        {
            // The path is computed once and cached. Changing Product or TaskName afterwards does
            // not move the folder.
            if (string.IsNullOrEmpty(m_tempPath))
            {
                if (string.IsNullOrEmpty(Product))
                {
                    // Without a product, tasks share TempDirectory directly, one folder per
                    // TaskName.
                    m_tempPath = Path.Combine(Application.Instance.TempDirectory, TaskName);
                }
                else
                {
                    m_tempPath = Path.Combine(Path.Combine(Application.Instance.TempDirectory, Product), TaskName);
                }

                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(m_tempPath);
            }

            return m_tempPath;
        }

        private string GetTempFile(string tempPath, string fileName)
        {
            // The first collect (count 0) keeps the plain name. Later ones get a suffix, so
            // "trace.log" at count 2 becomes "trace_2.log" and earlier copies stay in place.
            if (AllowMultipleCollect && (Application.Instance.NoOfCollects > 0))
            {
                fileName = Path.GetFileNameWithoutExtension(fileName) + "_" +
                    Application.Instance.NoOfCollects.ToString(CultureInfo.InvariantCulture) +
                    Path.GetExtension(fileName);
            }

            return Path.Combine(tempPath, fileName);
        }

        private bool CopyFileToTemp(FileInfo file, bool preserveHierarchy)
        {
            Trace.TraceInformation("{0}: Copy file {1} to temp directory.", DateTime.Now, file.FullName);

            try
            {
                var tempFile = GetTempFile(file, preserveHierarchy);
                // FileShare.ReadWrite lets the source be read while another process still holds it
                // open for writing.
                CopyWithFileShare(file.FullName, tempFile);

                // The copy takes the source's timestamps instead of the time of copying.
                var tempFileInfo = new FileInfo(tempFile);
                tempFileInfo.CreationTime = file.CreationTime;
                tempFileInfo.CreationTimeUtc = file.CreationTimeUtc;
                tempFileInfo.LastWriteTime = file.LastWriteTime;
                tempFileInfo.LastWriteTimeUtc = file.LastWriteTimeUtc;
                tempFileInfo.LastAccessTime = file.LastAccessTime;
                tempFileInfo.LastAccessTimeUtc = file.LastAccessTimeUtc;
                // A read-only copy would make the next FileMode.Create open of the same path fail
                // with UnauthorizedAccessException.
                if (tempFileInfo.IsReadOnly)
                {
                    tempFileInfo.IsReadOnly = false;
                }
            }
            catch (IOException ex)
            {
                // Only IO and access errors turn into a false result. Any other exception reaches
                // the caller.
                Trace.TraceError("{0}: IOException at copying file \"{1}\" to temp directory: {2}", DateTime.Now, file.FullName, ex.Message);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                Trace.TraceError("{0}: UnauthorizedAccessException at copying file \"{1}\" to temp directory: {2}", DateTime.Now, file.FullName, ex.Message);
                return false;
            }

            return true;
        }

        // http://stackoverflow.com/questions/163162/can-you-call-directory-getfiles-or-directory-getdirectories-on-a-folder-you-do
        private static void CopyWithFileShare(string sourcePath, string destinationPath)
        {
            //
            // Copy a file with FileShare.ReadWrite,
            // which allows other file handles to read or write from the
            // source AND destination files while we copy
            //

            //
            // Use file stream object.
            // 
            using (var sourceFile = File.Open(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // FileMode.Create truncates a copy left by an earlier collect under the same name.
                using (var destinationFile = File.Open(destinationPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    // This buffer is allocated again for every file copied.
                    var buffer = new byte[16777216]; // 16 MB
                    var readLen = 0;

                    while ((readLen = sourceFile.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        destinationFile.Write(buffer, 0, readLen);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Task"/> class.
        /// </summary>
        protected Task()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Task"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="category">The category.</param>
        protected Task(string name, TaskCategory category)
        {
            TaskName = name;
            Category = category;
            // Tasks built with a name allow repeated collects by default. The parameterless
            // constructor, which XML deserialization uses, leaves it false unless the XML sets it.
            AllowMultipleCollect = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Task"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="category">The category.</param>
        /// <param name="multipleCollect">Indiciates whether multiple collects are allowed.</param>
        protected Task(string name, TaskCategory category, bool multipleCollect)
            : this(name, category)
        {
            AllowMultipleCollect = multipleCollect;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Task"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="category">The category (including possible subcategories for writing in reporting.</param>
        /// <param name="multipleCollect">Indicates whether multiple collects are allowed.</param>
        /// <param name="product">The product name (the name of the automation package, e.g. QuickScanLV).</param>
        protected Task(string name, TaskCategory category, bool multipleCollect, string product)
            : this(name, category, multipleCollect)
        {
            Product = product;
        }

        [XmlIgnore]
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(Product))
                {
                    return TaskName;
                }

                // For example, Product "X" and TaskName "Logs" give "X Logs".
                return Product + " " + TaskName;
            }
        }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        public TaskCategory Category { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is activated.
        /// </summary>
        /// <value><c>true</c> if activated; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool IsActivated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is disabled.
        /// </summary>
        /// <value><c>true</c> if disabled; otherwise, <c>false</c>.</value>
        public bool IsDisabled { get; set; }

        /// <summary>
        /// Activates this task.
        /// </summary>
        public virtual void Activate()
        {
            IsActivated = true;

            Trace.TraceInformation("{0}: Task {1} activated.", DateTime.Now, Name);

            // The event is raised after the state changes, so handlers see the new value.
            EventServices.Raise(IsActivatedChanged, this, null);
        }

        /// <summary>
        /// Deactivates this task.
        /// </summary>
        public virtual void Deactivate()
        {
            IsActivated = false;

            Trace.TraceInformation("{0}: Task {1} deactivated.", DateTime.Now, Name);

            EventServices.Raise(IsActivatedChanged, this, null);
        }

        public event EventHandler Collecting;

        public event EventHandler IsActivatedChanged;

        private bool m_disposed;

        // NOTE do not make this public, inheritors should override it:
        // http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=VS.100).aspx
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if (m_disposed)
            {
                return;
            }

            // Deactivate raises events, which happens only on an explicit Dispose and never from
            // the finalizer.
            if (disposing && IsActivated)
            {
                Deactivate();
            }

            m_disposed = true;
        }

        public void Dispose()
        {
            try
            {
                Dispose(true);
            }
            finally
            {
                // The finalizer is suppressed even when a handler run by Deactivate throws.
                GC.SuppressFinalize(this);
            }
        }

        ~Task()
        {
            Dispose(false);
        }
    }
}

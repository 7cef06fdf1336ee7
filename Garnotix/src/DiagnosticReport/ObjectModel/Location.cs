/*
 * Describes where to look for diagnostic files and finds them. A location pairs a named special
 * folder with a relative search path, or uses an absolute search path alone, together with a file
 * pattern, a recursive-search switch and an optional age limit in days. GetFullPaths resolves the
 * directory through GetSearchDirectory, lists the matching files and drops those last written
 * before the age limit. The for64Bit flag selects 64-bit folder variants on a 64-bit OS; on a
 * 32-bit OS it makes the search return nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Garnotix.DiagnosticReport.ObjectModel.Properties;

namespace Garnotix.DiagnosticReport.ObjectModel
{
    public class Location
    {
        private string m_specialFolder;
        private string m_searchPath;
        /// <summary>
        /// The SearchAllSubfolders setter keeps this in step with m_searchAllSubfolders, and
        /// GetFiles receives it as the search option.
        /// </summary>
        private SearchOption m_searchOption;
        private bool m_searchAllSubfolders;

        /// <summary>
        /// Null arguments keep the empty-string defaults set by the parameterless constructor, so
        /// these properties start out non-null.
        /// </summary>
        public Location(string specialFolder, string searchPath, 
            bool searchAllSubfolders, string fileName) : this()
        {
            if (specialFolder != null) SpecialFolder = specialFolder;
            if (searchPath != null) SearchPath = searchPath;
            if (fileName != null) FileName = fileName;
            SearchAllSubfolders = searchAllSubfolders;
        }

        public Location()
        {
            SpecialFolder = string.Empty;
            SearchPath = string.Empty;
            FileName = string.Empty;
            SearchAllSubfolders = false;
            // -1 turns off the age filter in GetFullPaths, and any value of 0 or more turns it on.
            DaysOfInterest = -1;
        }

        public string SpecialFolder
        {
            get { return m_specialFolder; }
            set { m_specialFolder = value; }
        }

        public string SearchPath
        {
            get { return m_searchPath; }
            set { m_searchPath = value; }
        }

        public bool SearchAllSubfolders
        {
            get { return m_searchAllSubfolders; }
            set
            {
                m_searchAllSubfolders = value;
                // Setting TopDirectoryOnly first means that switching the flag back to false also
                // restores a search of the top folder only.
                m_searchOption = SearchOption.TopDirectoryOnly;
                if(m_searchAllSubfolders)
                    m_searchOption = SearchOption.AllDirectories;
            }
        }

        public int DaysOfInterest { get; set; }

        public string FileName { get; set; }

        public bool PreserveSubfoldersHierarchy { get; set; }

        /// <summary>
        /// Returns an empty array, never null, when a 64-bit search is requested on a 32-bit OS,
        /// when the directory is missing or when no file matches the pattern. Configuration errors
        /// thrown by GetSearchDirectory pass through to the caller.
        /// </summary>
        public FileInfo[] GetFullPaths(bool for64Bit)
        {
            if (for64Bit && !Application.Is64BitOS())
                return new FileInfo[0];
            DirectoryInfo searchDirectory = GetSearchDirectory(for64Bit);
            Trace.TraceInformation("{0}: Searching file {1} in Directory {2}.",
                DateTime.Now, FileName, searchDirectory);
            if (!searchDirectory.Exists)
            {
                Trace.TraceError("{0}: Directory {1} does not exist.",
                    DateTime.Now, searchDirectory);
                return new FileInfo[0];
            }
            FileInfo[] files = searchDirectory.GetFiles(FileName, m_searchOption);
            if (files.Length == 0)
            {
                Trace.TraceWarning("{0}: No file for pattern \"{1}\" found.", DateTime.Now, FileName);
                return files;
            }
            // A negative DaysOfInterest means no age limit, so every match is returned unfiltered.
            if (DaysOfInterest < 0)
                return files;
            List<FileInfo> result = new List<FileInfo>();
            foreach (FileInfo info in files)
            {
                // The cutoff is midnight today minus DaysOfInterest whole days, compared with the
                // file's local write time. If today is day 10 and DaysOfInterest is 2, files
                // written after the midnight that starts day 8 are kept, and one written exactly
                // at that midnight is excluded. A value of 0 keeps only files written after
                // midnight today.
                DateTime today = DateTime.Today;
                TimeSpan t = new TimeSpan(DaysOfInterest, 0, 0, 0);
                if (today.Subtract(t).CompareTo(info.LastWriteTime) < 0)
                {
                    result.Add(info);
                }
                else
                {
                    Trace.TraceInformation("{0}: File \"{1}\" was found but excluded because its modification time {2} is earlier than the specified {3} days of interest.",
                        DateTime.Now, info.FullName, info.LastWriteTime, DaysOfInterest);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Maps the SpecialFolder name to a base directory and joins SearchPath to it. When there
        /// is a base, SearchPath must be relative. When SpecialFolder is empty, SearchPath must be
        /// a non-empty absolute path. Breaking either rule, or using an unknown folder name, throws
        /// instead of returning.
        /// </summary>
        internal DirectoryInfo GetSearchDirectory(bool for64Bit)
        {
            string baseDirectoryPath = string.Empty;
            switch (SpecialFolder)
            {
                case "ApplicationData":
                    baseDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    break;
                case "CommonApplicationData":
                    baseDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    break;
                case "CommonProgramFiles":
                    baseDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                    break;
                case "LocalApplicationData":
                    baseDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    break;
                case "ProgramFiles":
                    baseDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    // When Application.Is64BitOS reports true and a 32-bit location is wanted, the
                    // suffix turns C:\Program Files into C:\Program Files (x86).
                    if (Application.Is64BitOS() && !for64Bit)
                        baseDirectoryPath += " (x86)";
                    break;
                case "Temp":
                    baseDirectoryPath = Path.GetTempPath();
                    break;
                case "System":
                    baseDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    if (Application.Is64BitOS() && !for64Bit)
                    {
                        // Upper-casing first lets the case-sensitive Replace match the folder name
                        // whatever its casing, so the whole resulting path comes back in upper
                        // case.
                        baseDirectoryPath = baseDirectoryPath.ToUpper(CultureInfo.InvariantCulture);
                        // For 64 bit systems, the system folder C:\Windows\System32 redirects to C:\Windows\SysWOW64 for 32 bit apps
                        // the correct behavior for 32-bit apps is to specify the 32 bit path!
                        baseDirectoryPath = baseDirectoryPath.Replace("SYSTEM32", "SYSWOW64");
                    }
                    break;
                case "SystemRoot":
                    baseDirectoryPath = Environment.ExpandEnvironmentVariables("%SystemRoot%");
                    break;
                // An empty name means SearchPath alone must locate the folder, which the checks
                // below enforce.
                case "":
                    break;
                default:
                    throw new NotSupportedException(Resources.ConfigurationFailure + Environment.NewLine + 
                        Resources.SpecialFolderNotSupported + SpecialFolder.ToString(CultureInfo.CurrentCulture));
            }

            // IsPathRooted is false for an empty SearchPath, so an empty path counts as relative,
            // and with a base it yields the base directory itself.
            bool pathIsRooted = Path.IsPathRooted(SearchPath);
            if (string.IsNullOrEmpty(baseDirectoryPath))
            {
                if(string.IsNullOrEmpty(SearchPath) || !pathIsRooted)
                    throw new InvalidOperationException(Resources.ConfigurationFailure + Environment.NewLine + 
                        Resources.InvalidAbsoluteSearchPath + Environment.NewLine + Resources.CurrentSearchPath + SearchPath);
                return new DirectoryInfo(SearchPath);
            }

            if(pathIsRooted)
                throw new InvalidOperationException(Resources.ConfigurationFailure + Environment.NewLine + 
                    Resources.InvalidRelativeSearchPath + Environment.NewLine + Resources.CurrentSearchPath + SearchPath);
            return new DirectoryInfo(Path.Combine(baseDirectoryPath, SearchPath));
        }
    }
}

/*
 * Finds every running process with the configured name and writes one text file into the temp
 * directory. For each process it writes a header with the name and id, then one line per loaded
 * module with its path and file version. When no such process runs, it writes nothing and returns
 * false.
 */
namespace Garnotix.DiagnosticReport.ObjectModel
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Implements a task that writes the modules loaded by the running processes of a name.
    /// </summary>
    public class RuntimeModules : Task
    {
        /// <summary>
        /// The process name without extension.
        /// </summary>
        public string ProcessName { get; set; }

        protected override bool CollectCore()
        {
            Process[] processes = Process.GetProcessesByName(ProcessName);
            if (processes.Length == 0)
            {
                Trace.TraceWarning("{0}: No process {1} is running.", DateTime.Now, ProcessName);
                return false;
            }

            using (StreamWriter writer = new StreamWriter(GetTempFile(TaskName + ".txt"), false, Encoding.Unicode))
            {
                foreach (Process process in processes)
                {
                    // Each Process is disposed once its lines are written, which releases the
                    // resources it holds.
                    using (process)
                    {
                        writer.WriteLine("{0} ({1})", process.ProcessName, process.Id);
                        foreach (ProcessModule module in process.Modules)
                        {
                            writer.WriteLine("{0}\t{1}", module.FileName, module.FileVersionInfo.FileVersion);
                        }
                    }
                }
            }

            return true;
        }
    }
}

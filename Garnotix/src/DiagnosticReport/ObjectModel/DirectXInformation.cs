/*
 * Runs the external CheckDxCaps.exe once for each option in a fixed list of DirectX levels, shader
 * versions and capability switches. For each run it writes the command line and the tool's
 * standard error output into a log file obtained from GetTempFile. A single Process object is
 * reused for every run. The method returns false if a run fails to start or throws a Win32 or
 * file-not-found error, and true otherwise.
 */
namespace Garnotix.DiagnosticReport.ObjectModel
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.ComponentModel;

    /// <summary>
    /// Implements a task that collects DirectX capability information.
    /// </summary>
    internal class DirectXInformation : Task
    {
        public DirectXInformation()
            : base("DirectX Information", TaskCategory.BasicInformation, false)
        {
        }

        protected override bool CollectCore()
        {
            Trace.TraceInformation(
                "{0}: Retrieving DirectX information.",
                DateTime.Now);

            try
            {
                // we don't create temporary files that need to be stored because for test purposes
                // (e.g., mocking) the temp path of user and tests might not be equivalent. 
                string temp = GetTempFile("CheckDxCaps.log");
                // There are twenty options, and each one is run as its own process, one after
                // another.
                string[] options = { "-dx 9.1", "-dx 9.3", "-dx 10.0", "-dx 10.1", "-dx 11.0", "-dx 11.1",
                                     "-vs 3.0", "-vs 4.0", "-vs 4.1", "-vs 5.0",
                                     "-ps 3.0", "-ps 4.0", "-ps 4.1", "-ps 5.0",
                                     "-caps hw", "-caps iso", "-caps ins", "-caps hidelabel", "-caps idx32", "-caps d2d"};
                using (Process prc = new Process())
                {
                    prc.StartInfo.CreateNoWindow = true;
                    // Shell execution must be off, or standard error cannot be redirected.
                    prc.StartInfo.UseShellExecute = false;
                    prc.StartInfo.RedirectStandardError = true;
                    prc.StartInfo.FileName = "CheckDxCaps.exe";
                    using (StreamWriter writer = File.CreateText(temp))
                    {
                        foreach (string opt in options)
                        {
                            prc.StartInfo.Arguments = opt;
                            // If Start returns false, the loop stops and the lines already written
                            // stay in the log.
                            if (!prc.Start())
                            {
                                Trace.TraceError(
                                "{0}: CheckDxCaps is already running and could not be started again.",
                                DateTime.Now);
                                return false;
                            }

                            // This writes a header such as "CheckDxCaps.exe -dx 9.1" so each block
                            // of output can be traced to its option.
                            writer.WriteLine(prc.StartInfo.FileName + " " + opt);
                            // Reading standard error to the end before WaitForExit stops the child
                            // from blocking on a full pipe.
                            writer.WriteLine(prc.StandardError.ReadToEnd());
                            prc.WaitForExit();
                        }
                    }
                }
            }
            catch (Win32Exception exc)
            {
                Trace.TraceError(
                    "{0}: {1}",
                    DateTime.Now,
                    exc.Message);
                return false;
            }
            catch (FileNotFoundException exc)
            {
                Trace.TraceError(
                    "{0}: {1}",
                    DateTime.Now,
                    exc.Message);
                return false;
            }

            return true;
        }
    }
}

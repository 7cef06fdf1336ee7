/*
 * Writes file version details of Garnotix assemblies found in two global assembly cache folders
 * under the Windows directory into temporary text files, one file per folder. The constructor
 * derives both folder paths and subscribes to the application's category change event. CollectCore
 * runs the same scan for each folder. Whenever the active categories change, the handler allows
 * multiple collection only while the Installation category is active.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Garnotix.DiagnosticReport.ObjectModel
{
	/// <summary>
	/// Collect GAC versions.
	/// </summary>
	public class GacModules : Task
	{
		private string m_gacPath;
        private string m_gac40Path;

		/// <summary>
		/// Initializes a new instance of the <see cref="GacModules"/> class.
		/// </summary>
		/// <param name="instance">App.</param>
		public GacModules( Application instance)
			: base( "Gac Modules", TaskCategory.BasicInformation, false )
		{
			if ( instance == null )
			{
				throw new ArgumentNullException( "instance" );
			}

			String winPath = Environment.GetFolderPath( Environment.SpecialFolder.System);
			// The Windows folder is the system folder minus its last segment, e.g.
			// C:\Windows\system32 gives C:\Windows.
			String windowsPath = winPath.Substring( 0, winPath.LastIndexOf( Path.DirectorySeparatorChar ) );

		    m_gacPath = Path.Combine(windowsPath, "assembly");
		    m_gac40Path = Path.Combine(windowsPath, @"Microsoft.NET\assembly");

			instance.ActiveCategoriesChanged += this.OnApplicationActiveCategoriesChanged;
		}

		/// <summary>
		/// Collect GAC.
		/// </summary>
		/// <returns>True if Collection was successful, false if not.</returns>
		protected override bool CollectCore()
		{
		    bool success = CollectGac(m_gacPath, TaskName + ".txt");
		    // The non-short-circuit &= still scans the 4.0 folder when the first scan fails; the
		    // result is true only if both succeed.
		    success &= CollectGac(m_gac40Path, "4.0 " + TaskName + ".txt");
		    
		    return success;
		}

        private bool CollectGac(string gacPath, string fileName)
        {
            // Create list of existing GACs.
            String[] gacs;
            try
            {
                // Matches directories at any depth whose names end with this suffix; with no
                // match, no output file is written and the scan reports failure.
                gacs = Directory.GetDirectories(gacPath, "*e9bf5e9b998cc19f", SearchOption.AllDirectories);
                if (gacs.Length == 0)
                {
                    Trace.TraceWarning("{0}: No Garnotix assemblies installed to the GAC in {1} found.", DateTime.Now, gacPath);
                    return false;
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                Trace.TraceError("{0}: {1}", DateTime.Now, ex.Message);
                return false;
            }

            Trace.TraceInformation("{0}: Get version information of all Garnotix GAC files in {1}.", DateTime.Now, gacPath);

            // An existing file of this name is overwritten, written as UTF-16.
            using (StreamWriter gacFileWriter = new StreamWriter(GetTempFile(fileName), false, Encoding.Unicode))
            {
                foreach (String gac in gacs)
                {
                    String[] files = Directory.GetFiles(gac);
                    
                    if (files.Length == 0)
                    {
                        Trace.TraceWarning("{0}: No files located in the GAC for assembly {1}.", DateTime.Now, gac);
                        continue;
                    }

                    // Only the first file returned for each directory is described.
                    gacFileWriter.WriteLine(FileVersionInfo.GetVersionInfo(files[0]).ToString());
                }
            }

            return true;
        }

		#region Private Functions

		private void OnApplicationActiveCategoriesChanged( object sender, EventArgs e)
		{
			AllowMultipleCollect = Application.Instance.ActiveCategories.Contains( TaskCategory.Installation );
		}

		#endregion
	}
}

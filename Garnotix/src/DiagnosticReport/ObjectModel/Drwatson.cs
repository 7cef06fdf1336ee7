using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

namespace Garnotix.DiagnosticReport.ObjectModel
{
	/// <summary>
	/// Definition of the dr. watson.
	/// </summary>
    public class Drwatson : RegistrableTask
	{
        /// <summary>
        /// The directory where crash logs and the dump file are written, and also what CollectCore
        /// copies into the report.
        /// </summary>
        private Location m_logFileLocation = new Location("CommonApplicationData",
            @"Microsoft\Dr Watson",
            true, "*.*");

		/// <summary>
		/// Initializes a new instance of the <see cref="Drwatson"/> class.
		/// </summary>
		public Drwatson()
			: base("Dr. Watson", new System.Collections.ObjectModel.Collection<KeyValuePair>(),
			TaskCategory.ErrorReport)
		{
            // regKeys.Collection is initialized in Activate.
        }

		#region Overrides

		/// <summary>
		/// Activates all registry key value pairs, if they are on the white list.
		/// </summary>
		public override void Activate()
		{
			// Outside the NT platform the task returns without calling base.Activate, so it is
			// never marked activated.
			if ( Environment.OSVersion.Platform != PlatformID.Win32NT )
			{
				Trace.TraceWarning( "{0}: Dr. Watson is not available on this platform.", DateTime.Now );
				return;
			}

			Version version = Environment.OSVersion.Version;
			// Only Windows 5.x with minor version 1 or higher passes; any other major version,
			// older or newer, is skipped.
			if ( version.Major != 5 || version.Minor < 1 )
			{
				Trace.TraceWarning( "{0}: Dr. Watson is not available on windows version {1}.", DateTime.Now, version.ToString() );
				return;
			}

			// The keys are built only on the first activation; later calls reuse them, so the
			// saved originals inside each pair are kept.
			if (RegKeys.Count == 0)
			{
				KeyValuePair regKey = new KeyValuePair();
				regKey.KeyName = Registry.LocalMachine.Name + "\\Software\\Microsoft\\Windows NT\\CurrentVersion\\AeDebug";
				regKey.ValueName = "Debugger";
				regKey.Value = "drwtsn32 -p %ld -e %ld -g";
				regKey.ValueKind = RegistryValueKind.String;
				RegKeys.Add(regKey);

				regKey = new KeyValuePair();
				regKey.KeyName = Registry.LocalMachine.Name + "\\Software\\Microsoft\\Windows NT\\CurrentVersion\\AeDebug";
				regKey.ValueName = "Auto";
				// Stored as a string value, not a DWord, matching the value kind given below.
				regKey.Value = "1"; // Value 1 means, that drwins automatically. 0 means prompt the user.
				regKey.ValueKind = RegistryValueKind.String;
				RegKeys.Add(regKey);

				// Cannot be prompted to report the crash.
				regKey = new KeyValuePair();
				regKey.KeyName = Registry.LocalMachine.Name + "\\Software\\Microsoft\\PCHealth\\ErrorReporting";
				regKey.ValueName = "DoReport";
				regKey.Value = 0;
				regKey.ValueKind = RegistryValueKind.DWord;
				RegKeys.Add(regKey);

				// The directory is created before its path is written to the registry, so the
				// debugger finds it in place.
				String path = this.m_logFileLocation.GetSearchDirectory( false ).ToString();

				try
				{
					if (!Directory.Exists(path))
					{
						Directory.CreateDirectory(path);
					}
				}
				catch (IOException ex)
				{
					// A failure to create the directory is only traced; activation goes on and the
					// registry still points at the path.
					Trace.TraceError("{0}: Creating path {1} failed: {2}", DateTime.Now, path, ex.Message);
				}
				catch (UnauthorizedAccessException ex)
				{
					Trace.TraceError("{0}: The path {1} could not be created. {2}\r{3} activation failed.",
						DateTime.Now, path, ex.Message, Name);
					// The keys added so far are dropped, so a later Activate builds all of them.
					RegKeys.Clear();

					throw new InvalidOperationException(Properties.Resources.InsufficientUserRights +
						Environment.NewLine + Properties.Resources.RunAsAdmin, ex );
				}

				regKey = new KeyValuePair();
				regKey.KeyName = Registry.LocalMachine.Name + "\\Software\\Microsoft\\DrWatson";
				regKey.ValueName = "LogFilePath";
				// ExpandString, so environment references in the path stay as they are in the
				// registry.
				regKey.Value = path;
				regKey.ValueKind = RegistryValueKind.ExpandString;
				RegKeys.Add(regKey);
				
				regKey = new KeyValuePair();
				regKey.KeyName = Registry.LocalMachine.Name + "\\Software\\Microsoft\\DrWatson";
				regKey.ValueName = "CrashDumpFile";
				regKey.Value = Path.Combine(path, "watson.dmp");
				regKey.ValueKind = RegistryValueKind.String;
				RegKeys.Add(regKey);

				regKey = new KeyValuePair();
				regKey.KeyName = Registry.LocalMachine.Name + @"\Software\Microsoft\DrWatson";
				regKey.ValueName = "CreateCrashDump";
				regKey.Value = 1;
				regKey.ValueKind = RegistryValueKind.DWord;
				RegKeys.Add(regKey);

				regKey = new KeyValuePair();
				regKey.KeyName = Registry.LocalMachine.Name + "\\Software\\Microsoft\\DrWatson";
				regKey.ValueName = "CrashDumpType";
				regKey.Value = 1;
				regKey.ValueKind = RegistryValueKind.DWord;
				RegKeys.Add(regKey);
			}

			// A directory that may not be created leaves RegKeys empty, so a later Activate builds
			// the keys again.
			base.Activate();
		}

		#region Deactivate

		/// <summary>
		/// Deactivates all registry key value pairs, that are on the white list.
		/// </summary>
		/// <exception cref="ApplicationException">Value could not be restored.</exception>
		/// <exception cref="ArgumentNullException">A value of <b>keyName</b> is incorrect.</exception>
		/// <exception cref="ArgumentException"><b>keyName</b> does not begin with a valid registry root.</exception>
		public override void Deactivate()
		{
			base.Deactivate();
		}

		#endregion Deactivate

		protected override bool CollectCore()
		{
            return CopyLocationToTemp(m_logFileLocation);
		}
		#endregion Overrides
	}
}

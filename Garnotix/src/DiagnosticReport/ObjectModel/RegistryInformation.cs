namespace Garnotix.DiagnosticReport.ObjectModel
{
    using System;
    using System.Runtime.InteropServices;
    using System.Diagnostics;
    using Microsoft.Win32;
    using System.IO;
    using System.Text;
    using System.Reflection;
    using System.Collections.Generic;

    /// <summary>
    /// Implements a task that collects registry information.
    /// </summary>
    public class RegistryInformation : Task
    {
        #region Internal Enums and Definitions

        /// <summary>
        /// Standard access masks passed as samDesired; the WOW64 view flag is OR-ed onto one of
        /// these before each native call.
        /// </summary>
        internal enum RegistryRights
        {
            ReadKey = 131097, // (0x00020019L)
            WriteKey = 131078, // (0x00020006L)
        }

        /// <summary>
        /// P/Invoke declarations for the Ex registry functions, which take a view flag in
        /// samDesired that the RegistryKey API of this framework does not expose.
        /// </summary>
        internal static class UnsafeNativeMethods
        {
            // ReSharper disable UnusedMember.Global

            // This is what MSDN says:
            // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/sysinfo/base/wow64_qar1.asp
            // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/sysinfo/base/wow64_kpss.asp
            // * Use IsWow64Process to determine whether the application is running under WOW64.
            // * To access the 64-bit portion of the registry from a 32-bit application running on a Win64 system,
            //   call the RegOpenKeyEx/RegCreateKeyEx functions with the KEY_WOW64_64KEY Registry Access Rights flag.
            //   Add the flag along with other access rights flags for your application.

            [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
            internal static extern int RegOpenKeyEx(
                IntPtr hKey,
                string subKey,
                int ulOptions,
                int samDesired,
                out int phkResult);

            [DllImport("advapi32.dll", EntryPoint = "RegCreateKeyEx", CharSet = CharSet.Unicode)]
            internal static extern int RegCreateKeyEx(
                IntPtr hKey,
                string subKey,
                int reserved,
                string lpClass,
                int ulOptions,
                int samDesired,
                IntPtr lpSecurityAttributes,
                out int phkResult,
                out int lpdwDisposition);

            [DllImport("advapi32.dll", EntryPoint = "RegDeleteKeyEx", CharSet = CharSet.Unicode)]
            internal static extern int RegDeleteKeyEx(
                IntPtr hKey,
                string subKey,
                int samDesired,
                int reserved);

            // ReSharper restore UnusedMember.Global
        }

        /// <summary>
        /// Registry view flags OR-ed into samDesired: the 64-bit flag selects the native view, the
        /// 32-bit flag the redirected view of a 32-bit process.
        /// </summary>
        internal enum RegWow64Options
        {
            KEY_WOW64_64KEY = 0x0100,
            KEY_WOW64_32KEY = 0x0200,
        }

        #endregion

        public RegistryInformation()
        {
        }

        /// <summary>
        /// Must name a key before Collect runs; an empty KeyName makes CollectCore throw.
        /// </summary>
        public KeyValuePair RegKey
        {
            get;
            set;
        }

        protected override bool CollectCore()
        {
            if (string.IsNullOrEmpty(RegKey.KeyName))
            {
                throw new InvalidOperationException (
                    Name + ": " +
                    string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    Properties.Resources.InvalidRegistryKey, RegKey.KeyName));
            }
            Trace.TraceInformation(
                "{0}: Retrieving registry key {1}.", 
                DateTime.Now,
                RegKey.KeyName);

            // The 32-bit view is always read; the 64-bit view only on a 64-bit OS. The task counts
            // as successful if either view was read without denied subkeys.
            bool success32 = CollectRegistry(false);
            bool success64 = false;
            if (Application.Is64BitOS())
            {
                success64 = CollectRegistry(true);
            }
            return success32 || success64;
        }

        private bool CollectRegistry(bool for64Bit)
        {
            MemoryStream stream = null;
            try
            {
                // When writing from the same process as the one using this stream
                // we got errors from IPERform: OpenFileSize = 0, causing a crash
                // in the subsequent dereferencing of the header object.
                // I do not understand why this problem arises. Since we never read
                // from this stream, copying it should be OK.
                stream = new MemoryStream();
                // The writer takes ownership of the memory stream, so the local is cleared at once
                // and the finally block only disposes the stream if the writer was never built.
                using (StreamWriter streamWriter = new StreamWriter(
                    stream,
                    Encoding.Unicode))
                {
                    stream = null;
                    // GetSubKey returns null when the key cannot be opened in the chosen view;
                    // that case is logged and yields false rather than an exception.
                    using (RegistryKey key = RegKey.GetSubKey(false, for64Bit))
                    {
                        if (key != null)
                        {
                            // Values are written into memory first and copied to the temp file
                            // only after the whole tree is walked, so a partly read tree still
                            // produces output.
                            bool result = GetSubKeyValue(key, streamWriter, for64Bit);

                            // The following code has been taken from the Task class.
                            streamWriter.Flush();
                            // The writer's BaseStream is the memory stream created above, so this
                            // cast cannot fail.
                            MemoryStream memoryStream =
                                (MemoryStream)streamWriter.BaseStream;
                            // No file is created when the tree had no values at all, e.g. a key
                            // with only empty subkeys.
                            if (memoryStream.Length > 0)
                            {
                                // Separate files per view, e.g. a task named "Foo" yields
                                // Foo32.txt and Foo64.txt, so the 64-bit pass never overwrites the
                                // 32-bit one.
                                string suffix = for64Bit ? "64" : "32";
                                string temp = GetTempFile(TaskName + suffix + ".txt");
                                using (FileStream outStream = new FileStream(
                                    temp,
                                    FileMode.Create,
                                    FileAccess.Write))
                                {
                                    memoryStream.WriteTo(outStream);
                                }
                            }
                            return result;
                        }
                        else
                        {
                            Trace.TraceError(
                                "{0}: RegKey \"{1}\" could not be opened.",
                                DateTime.Now,
                                RegKey.KeyName);
                            return false;
                        }
                    }
                }
            }
            catch (System.Security.SecurityException exc)
            {
                Trace.TraceError(
                    "{0}: User has not the permissions required to read from registry key {1}: {2}",
                    DateTime.Now,
                    RegKey.KeyName,
                    exc.Message);
                // A security failure while opening the root key aborts the task, unlike denied
                // subkeys, which are only logged by GetSubKeyValue.
                throw new InvalidOperationException(
                    Properties.Resources.InsufficientUserRights + Environment.NewLine +
                    Properties.Resources.RunAsAdmin,
                    exc);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets information on the subkeys of <paramref name="key"/> and calls itself recursively for these subkeys.
        /// </summary>
        /// <param name="key">Root key.</param>
        /// <param name="writer">Text writer used to store the data. Use a <see cref="MemoryStream"/> if you 
        /// want to avoid sharing violations caused by writing to a file stream that has been opened for writing.</param>
        /// <param name="for64Bit">Indicates whether to return 64bit (<c>true</c>) or 32bit (<c>false</c>) sub key values
        /// on a 64bit OS. On 32bit OS this value has no impact.
        /// </param>
        /// <returns><c>true</c> if the first level sub keys (unless access is denied) were processed, 
        /// <c>false</c> if access to some keys was denied. The fact whether the registry keys where 
        /// actually read or not do not affect the return value.</returns>
        private bool GetSubKeyValue(RegistryKey key, StreamWriter writer, bool for64Bit)
        {
            // Cleared by any failing subkey anywhere below, so one denied branch makes the whole
            // walk report false while the other branches are still written.
            bool OK = true;

            try
            {
                // Depth-first: all subkeys are dumped before the key's own values, so a parent's
                // values appear after those of its children in the output.
                foreach (string subKeyName in key.GetSubKeyNames())
                {
                    RegistryKey sub = OpenSubKey(key, subKeyName, for64Bit);
                    try
                    {
                        if (sub != null)
                        {
                            OK &= GetSubKeyValue(sub, writer, for64Bit);
                        }
                        else
                        {
                            Trace.TraceError(
                                "{0}: SubKey \"{1}\" of RegKey {2} could not be opened.",
                                DateTime.Now,
                                subKeyName,
                                key.Name);
                            OK = false;
                        }
                    }
                    finally
                    {
                        if (sub != null)
                        {
                            // Each subkey handle is released before the next sibling is opened, so
                            // at most one handle per tree level is held at a time.
                            sub.Dispose();
                        }
                    }
                }

                GetValues(key, writer);
                return OK;
            }
            catch (UnauthorizedAccessException exc)
            {
                // The report must still be produced when rights are missing, so access errors are
                // logged and reported as false instead of thrown.
                Trace.TraceError(
                    "{0}: User has not the necessary registry rights to read from {1}: {2}",
                    DateTime.Now,
                    key.Name,
                    exc.Message);
                return false;

                // By design we do NOT throw an exception if the registry values cannot be read 
                // since we want the report to be generated even if we cannot read the values because of 
                // insufficient rights.
            }
            catch (System.Security.SecurityException exc)
            {
                Trace.TraceError(
                    "{0}: User has not the permissions required to read from {1}: {2}",
                    DateTime.Now,
                    key.Name,
                    exc.Message);
                return false;
            }
        }

        private static RegistryKey OpenSubKey(
            RegistryKey key, 
            string subKeyName,
            bool for64Bit)
        {
            if (key == null)
            {
                return null;
            }

            // On a 32-bit OS or for the 64-bit pass the managed API is used; the 32-bit pass on a
            // 64-bit OS needs the native call to force the 32-bit view at every level of the tree.
            if (!Application.Is64BitOS() || for64Bit)
            {
                return key.OpenSubKey(subKeyName);
            }

            return OpenSubKeyWithNativeMethod(
                key, 
                subKeyName, 
                false,
                RegWow64Options.KEY_WOW64_32KEY);
        }

        /// <summary>
        /// Gets the values of a specified registry key.
        /// </summary>
        /// <param name="key">The key whose values to retrieve.</param>
        /// <param name="writer">Text writer used to store the data. Use a <see cref="MemoryStream"/> if you 
        /// want to avoid sharing violations caused by writing to a file stream that has been opened for writing.</param>
        private static void GetValues(RegistryKey key, StreamWriter writer)
        {
            // Keys without values are not written at all, not even their name.
            if (key.ValueCount == 0)
            {
                return;
            }

            writer.WriteLine(key.Name);
            foreach (string valueName in key.GetValueNames())
            {
                // The unnamed value of a key is reported by GetValueNames as an empty name.
                if (string.IsNullOrEmpty(valueName))
                {
                    writer.Write("(Default): ");
                }
                else
                {
                    writer.Write(valueName + ": ");
                }

                object value = key.GetValue(valueName);
                if (value != null)
                {
                    // Multi-string values print their strings and binary values their bytes.
                    string[] strings = value as string[];
                    byte[] bytes = value as byte[];
                    writer.WriteLine(strings != null ? String.Join(", ", strings) : bytes != null ? BitConverter.ToString(bytes) : value.ToString());
                }
                else
                {
                    writer.WriteLine("Null");
                }
            }
        }

        /// <summary>
        /// Reads the private hkey field of RegistryKey; relies on the field name of this framework
        /// and fails with a null reference if it is absent.
        /// </summary>
        private static IntPtr GetRegistryKeyHandle(RegistryKey registryKey)
        {
            FieldInfo hkeyField = typeof(RegistryKey).GetField("hkey", BindingFlags.NonPublic | BindingFlags.Instance);
            SafeHandle handle = (SafeHandle)hkeyField.GetValue(registryKey);
            // The returned raw handle stays owned by registryKey, which must stay open while the
            // handle is used.
            return handle.DangerousGetHandle();
        }

        /// <summary>
        /// Gets a registry key handle and uses it to open a new RegistryKey instance. Uses private system API.
        /// </summary>
        /// <param name="hKey">The registry key handle.</param>
        /// <param name="writable">Whether the new key instance should be gives write permissions or not.</param>
        /// <param name="ownsHandle">Whether the key to be created owns the underlying handle or not.</param>
        /// <param name="name">Name of the key.</param>
        /// <returns>The registry key instance that uses the given handle.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId="System.Type.InvokeMember", Justification="Neccessary to access private members.")]
        private static RegistryKey PointerToRegistryKey(IntPtr hKey, bool writable, bool ownsHandle, string name)
        {
            // Create a SafeRegistryHandle instance for the given registry key handle.
            // Uses private reflection API.
            BindingFlags nonpublicInstance = BindingFlags.NonPublic | BindingFlags.Instance;
            // SafeRegistryHandle is looked up by name in the assembly of
            // SafeHandleZeroOrMinusOneIsInvalid because its constructor taking a raw handle is not
            // public.
            Type handleType = typeof(Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid).Assembly.
                GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
            object safeRegistryHandle = handleType.GetConstructor(
                nonpublicInstance, null, new[] { typeof(IntPtr), typeof(bool) }, null).Invoke(
                new object[] { hKey, ownsHandle });

            // Now create a RegistryKey object for the given SafeRegistryHandle instance.
            // Uses private reflection API.
            Type registryKeyType = typeof(RegistryKey);
            RegistryKey registryKey = (RegistryKey)registryKeyType.GetConstructor(
                nonpublicInstance, null, new[] { handleType, typeof(bool) }, null).Invoke(
                new[] { safeRegistryHandle, writable });

            // Set the name of the new RegistryKey instance. This works on 32- and 64bit OS.
            // Uses private reflection API.
            FieldInfo keyName = registryKey.GetType().GetField(
                "keyName", nonpublicInstance);
            // Without setting keyName, Name of the new key would be empty and log messages and the
            // dumped key headers would lose the path.
            keyName.SetValue(registryKey, name);

            return registryKey;
        }

        /// <summary>
        /// Opens the specified registry subkey and gives it the specified rights.
        /// </summary>
        /// <param name="parentKey">The parent key of the subkey to open.</param>
        /// <param name="subKeyName">Name or path of the subkey to open.</param>
        /// <param name="writable">Whether the key should be writable or not.</param>
        /// <param name="options">Specifies whether a 32bit or 64bit key is opened.</param>
        /// <returns><c>null</c> in case of failure, the opened registry key otherwise.</returns>
        internal static RegistryKey OpenSubKeyWithNativeMethod(
            RegistryKey parentKey, 
            string subKeyName, 
            bool writable, 
            RegWow64Options options
            )
        {
            // The handle is looked up again for the call below; both lookups return the same value
            // as long as parentKey stays open.
            if (parentKey == null || GetRegistryKeyHandle(parentKey) == IntPtr.Zero)
            {
                return null;
            }

            // Write rights replace rather than add to read rights.
            int rights = (int)RegistryRights.ReadKey;
            if (writable)
            {
                rights = (int)RegistryRights.WriteKey;
            }

            int keyHandle;
            int lResult = UnsafeNativeMethods.RegOpenKeyEx(
                GetRegistryKeyHandle(parentKey),
                subKeyName,
                0,
                rights | (int)options,
                out keyHandle);

            // Any nonzero Win32 error, such as a missing key or denied access, is turned into
            // null.
            if (lResult != 0)
            {
                return null;
            }

            // The handle is passed with ownsHandle true, so disposing the returned key closes the
            // native handle opened here.
            return PointerToRegistryKey(
                (IntPtr)keyHandle,
                writable,
                true,
                parentKey.Name + "\\" + subKeyName);
        }

        /// <summary>
        /// Creates or opens the specified registry subkey and gives it the specified rights.
        /// </summary>
        /// <param name="parentKey">The parent key of the subkey to create.</param>
        /// <param name="subKeyName">Name or path of the subkey to create.</param>
        /// <param name="writable">Whether the key should be writable or not.</param>
        /// <param name="options">Specifies whether a 32bit or 64bit key is created.</param>
        /// <returns><c>null</c> in case of failure, the created or opened registry key otherwise.</returns>
        internal static RegistryKey CreateSubKeyWithNativeMethod(
            RegistryKey parentKey, 
            string subKeyName, 
            bool writable,
            RegWow64Options options)
        {
            if (parentKey == null || GetRegistryKeyHandle(parentKey) == IntPtr.Zero)
            {
                return null;
            }

            int rights = (int)RegistryRights.ReadKey;
            if (writable)
            {
                rights = (int)RegistryRights.WriteKey;
            }

            int keyHandle, disposition;
            int lResult = UnsafeNativeMethods.RegCreateKeyEx(
                GetRegistryKeyHandle(parentKey),
                subKeyName,
                0,
                null,
                0,
                rights | (int)options,
                IntPtr.Zero,
                out keyHandle,
                out disposition);

            // A key that did not exist is created here; disposition, which would tell created from
            // opened, is ignored.
            if (lResult != 0)
            {
                return null;
            }

            return PointerToRegistryKey(
                (IntPtr)keyHandle,
                writable,
                true,
                parentKey.Name + "\\" + subKeyName);
        }

        /// <summary>
        /// Deletes the specified subkey and gives it the specified rights.
        /// </summary>
        /// <param name="parentKey">The parent key of the subkey to delete.</param>
        /// <param name="subKeyName">Name or path of the subkey to delete.</param>
        /// <param name="options">Specifies whether a 32bit or 64bit key is deleted.</param>
        /// <exception cref="InvalidOperationException">If the operation was unsuccessful.</exception>
        internal static void DeleteSubKeyWithNativeMethod(
            RegistryKey parentKey,
            string subKeyName,
            RegWow64Options options)
        {
            // A null or closed parent key is silently ignored; only a failing native delete
            // throws.
            if (parentKey == null || GetRegistryKeyHandle(parentKey) == IntPtr.Zero)
            {
                return;
            }

            // RegDeleteKeyEx deletes only a key without subkeys, so a key with children makes this
            // throw.
            int lResult = UnsafeNativeMethods.RegDeleteKeyEx(
                GetRegistryKeyHandle(parentKey),
                subKeyName, 
                (int)options,
                0);

            if (lResult != 0)
            {
                throw new InvalidOperationException("Delete the registry key failed.");
            }
        }
    }
}

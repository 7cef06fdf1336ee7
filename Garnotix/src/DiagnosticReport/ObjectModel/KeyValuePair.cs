using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Security;
using System.Diagnostics;
using Garnotix.DiagnosticReport.ObjectModel.Properties;

namespace Garnotix.DiagnosticReport.ObjectModel
{
    /// <summary>
    /// The registry key value pair that is contained in the white list.
    /// </summary>
    public class KeyValuePair
    {
        #region private & internal members

        // Member fields.

        private string m_keyName;
        /// <summary>
        /// Both are derived from KeyName; the root stays null when the root name is not one of the
        /// five supported hives.
        /// </summary>
        private string m_subKey;
        private RegistryKey m_rootKey;

        // Attention: !m_restoreValueSaved==true might be a serious error!
        // In this case a value was not set up and is null anyway -> remove value!
        private object m_regKeyValueSave32;
        /// <summary>
        /// The original values read before writing, one per registry view; null means the key
        /// itself did not exist.
        /// </summary>
        private object m_regKeyValueSave64;
        /// <summary>
        /// The kinds of the original values, so each is restored with its own kind.
        /// </summary>
        private RegistryValueKind m_regKeyValueKind32;
        private RegistryValueKind m_regKeyValueKind64;

        /// <summary>
        /// Set only after a successful write, so restoring touches only the views this pair has
        /// actually changed.
        /// </summary>
        private bool m_restoreValueSaved32;
        private bool m_restoreValueSaved64;

        /// <summary>Gets the subkey for reading or writing.</summary>
        /// <returns>A User-Interface object that represents the requested subkey with read/write access.</returns>
        /// <exception cref="UnauthorizedAccessException">The user does not have the necessary registry rights.</exception>
        /// <exception cref="ArgumentException">The caller attempted to create a subkey on a root key that has been marked for deletion.</exception>
        /// <exception cref="SecurityException">The user does not have the permissions required to complete this operation.</exception>
        /// <exception cref="ArgumentNullException"><b>subKey</b> is zero-length string or <b>null</b>.</exception>
        /// <exception cref="ArgumentException">No root key or subkey is available.</exception>
        internal RegistryKey GetSubKey(bool writable, bool for64Bit)
        {
            // An unsupported root or an empty KeyName gives null; callers treat that as nothing to
            // read or delete.
            if (m_rootKey == null || m_subKey == null)
            {
                return null;
            }

            // If the system is x86 or the x64 key is queried do it the standard way.
            if (!Application.Is64BitOS() || for64Bit)
            {
                return m_rootKey.OpenSubKey(m_subKey, writable);
            }

            // If the system is x64 and the x86 value is queried, use the native method
            return RegistryInformation.OpenSubKeyWithNativeMethod(m_rootKey, m_subKey, writable,
                RegistryInformation.RegWow64Options.KEY_WOW64_32KEY);
        }

        /// <summary>
        /// Sets a value in the registry.
        /// </summary>
        /// <param name="for64Bit">Sets the value in the 64 bit registry view on a 64 bit machine, if set to <c>true</c>. For 32 bit registry view set to <c>false</c>.</param>
        internal void SetValue(bool for64Bit)
        {
            // Thrown as InvalidOperationException, which RegistrableTask.Activate rewraps with the
            // task name.
            if (String.IsNullOrEmpty(KeyName) || String.IsNullOrEmpty(ValueName) || Value == null)
            {
                throw new InvalidOperationException(Resources.IncompleteRegKey);
            }

            // Save the original value only if we have not done so yet, so we do not overwrite the original data by the new one.
            if (!for64Bit && !this.m_restoreValueSaved32 || for64Bit && !this.m_restoreValueSaved64)
            {
                GetValue(for64Bit);
            }

            // If the system is x86 or the x64 key is queried do it the standard way.
            if (!Application.Is64BitOS() || for64Bit)
            {
                // Registry.SetValue creates the key when it is missing, so a key that was absent
                // before is created here.
                Registry.SetValue(KeyName, ValueName, Value, ValueKind);
                if (!for64Bit)
                {
                    this.m_restoreValueSaved32 = true;
                }
                else
                {
                    this.m_restoreValueSaved64 = true;
                }
            }
            else // If the system is x64 and the x86 value is queried, use the native method
            {
                using (RegistryKey regKey = RegistryInformation.CreateSubKeyWithNativeMethod(this.m_rootKey, this.m_subKey, true, RegistryInformation.RegWow64Options.KEY_WOW64_32KEY))
                {
                    // When the key cannot be opened or created, the saved flag stays false, so
                    // nothing is restored later for this view.
                    if (regKey != null)
                    {
                        // Now do always add a dummy x86 value so that no (x64-to-x86) registry redirection takes place.
                        regKey.SetValue(ValueName, Value, ValueKind);
                        this.m_restoreValueSaved32 = true;
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the value in registry is the saved value.
        /// </summary>
        /// <param name="for64Bit">Sets the value in the 64 bit registry view on a 64 bit machine, if set to <c>true</c>. For 32 bit registry view set to <c>false</c>.</param>
        /// <returns>
        /// 	<c>true</c> if the value in registry is the saved value; otherwise, <c>false</c>.
        /// </returns>
        internal bool IsValue(bool for64Bit)
        {
            // A throwaway pair is used so reading the current value does not disturb this pair's
            // saved originals.
            KeyValuePair testPair = new KeyValuePair();
            testPair.KeyName = KeyName;
            testPair.ValueName = ValueName;
            testPair.ValueKind = ValueKind;

            testPair.GetValue(for64Bit);
            if (for64Bit)
            {
                testPair.Value = testPair.m_regKeyValueSave64;
            }

            if (!for64Bit)
            {
                testPair.Value = testPair.m_regKeyValueSave32;
            }

            // An unreadable key or value compares as different, so Activate then writes it.
            if (testPair.Value == null || Value == null)
            {
                // It might as well be e.g. for HKLM stuff, that is not forseen in out policy
                // -> do not save/restore the orignial value because it is not readable.
                return false;
            }

            // Object.Equals compares types too, so the int 0 does not match a stored value of
            // another type, and the value is rewritten.
            return testPair.Value.Equals(Value);
        }

        /// <summary>
        /// Restores the registry.
        /// </summary>
        /// <param name="for64Bit">Restores the value in the 64 bit registry view on a 64 bit machine, if set to <c>true</c>. For 32 bit registry view set to <c>false</c>.</param>
        internal void RestoreRegistry(bool for64Bit)
        {
            // A view that was never written is left untouched.
            if (!for64Bit && !this.m_restoreValueSaved32 || for64Bit && !this.m_restoreValueSaved64)
            {
                return;
            }

            // A null original means the key could not be opened before writing; the whole subtree
            // is deleted, not just this value.
            if (!for64Bit && this.m_regKeyValueSave32 == null || for64Bit && this.m_regKeyValueSave64 == null)
            {
                this.DeleteSubKey(for64Bit);
                return;
            }

            String stringValue = this.m_regKeyValueSave32 as String;
            if (for64Bit)
            {
                stringValue = this.m_regKeyValueSave64 as String;
            }

            // GetValue yields an empty string when the value was absent, so restoring means
            // deleting the value. A value that was really empty is deleted as well.
            if (stringValue != null && String.IsNullOrEmpty(stringValue))
            {
                this.DeleteValue(for64Bit);
                return;
            }

            this.RestoreValue(for64Bit);
        }

        /// <summary>
        /// Deletes the subkey.
        /// </summary>
        /// <param name="for64Bit">Deletes the subkey in the 64 bit registry view on a 64 bit machine, if set to <c>true</c>. For 32 bit registry view set to <c>false</c>.</param>
        /// <exception cref="ArgumentException">SubKey does not exist.</exception>
        /// <exception cref="ArgumentNullException">A value of <b>subKey</b> is incorrect.</exception>
        /// <exception cref="UnauthorizedAccessException">SubKey could not be deleted because of insufficient rights.</exception>
        /// <exception cref="SecurityException">SubKey could not be deleted because of insufficient rights.</exception>
        private void DeleteSubKey(bool for64Bit)
        {
            if (this.m_rootKey == null)
            {
                return;
            }

            // If the system is x86 or the x64 key is to be deleted do it the standard way.
            if (!Application.Is64BitOS() || for64Bit)
            {
                // DeleteSubKeyTree removes every value and subkey below it, including ones other
                // pairs wrote under the same key.
                this.m_rootKey.DeleteSubKeyTree(this.m_subKey);
            }
            else // If the system is x64 and the x86 value is to be deleted, use the native method
            {
                RegistryInformation.DeleteSubKeyWithNativeMethod(m_rootKey, this.m_subKey,
                    RegistryInformation.RegWow64Options.KEY_WOW64_32KEY);
            }
        }

        /// <summary>
        /// Deletes a value from the registry.
        /// </summary>
        /// <param name="for64Bit">Deletes the value in the 64 bit registry view on a 64 bit machine, if set to <c>true</c>. For 32 bit registry view set to <c>false</c>.</param>
        private void DeleteValue(bool for64Bit)
        {
            using (RegistryKey regKey = GetSubKey(true, for64Bit))
            {
                if (regKey != null)
                {
                    regKey.DeleteValue(ValueName);
                }
            }
        }

        /// <summary>
        /// Gets a value from the registry.
        /// </summary>
        /// <param name="for64Bit">Gets the value from the 64 bit registry view on a 64 bit machine, if set to <c>true</c>. For 32 bit registry view set to <c>false</c>.</param>
        private void GetValue(bool for64Bit)
        {
            using (RegistryKey regKey = this.GetSubKey(false, for64Bit))
            {
                if (regKey != null)
                {
                    if (!for64Bit)
                    {
                        // An absent value reads as String.Empty, not null; null stays only when
                        // the key itself could not be opened.
                        this.m_regKeyValueSave32 = regKey.GetValue(this.ValueName, String.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
                        // An absent or empty value is deleted on restore and needs no kind.
                        this.m_regKeyValueKind32 = String.Empty.Equals(this.m_regKeyValueSave32) ? this.ValueKind : regKey.GetValueKind(this.ValueName);
                    }
                    else
                    {
                        this.m_regKeyValueSave64 = regKey.GetValue(this.ValueName, String.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
                        this.m_regKeyValueKind64 = String.Empty.Equals(this.m_regKeyValueSave64) ? this.ValueKind : regKey.GetValueKind(this.ValueName);
                    }
                }
            }
        }

        /// <summary>
        /// Restores a value in the registry.
        /// </summary>
        /// <param name="for64Bit">Restores the value in the 64 bit registry view on a 64 bit machine, if set to <c>true</c>. For 32 bit registry view set to <c>false</c>.</param>
        private void RestoreValue(bool for64Bit)
        {
            // On a 64 bit OS the 32 bit view is restored through the native WOW64 path, as SetValue
            // wrote it.
            if (!for64Bit && Application.Is64BitOS())
            {
                using (RegistryKey regKey = this.GetSubKey(true, false))
                {
                    if (regKey != null)
                    {
                        regKey.SetValue(this.ValueName, this.m_regKeyValueSave32, this.m_regKeyValueKind32);
                    }
                }
            }
            else if (!for64Bit)
            {
                Registry.SetValue(this.KeyName, this.ValueName, this.m_regKeyValueSave32, this.m_regKeyValueKind32);
            }
            else
            {
                Registry.SetValue(this.KeyName, this.ValueName, this.m_regKeyValueSave64, this.m_regKeyValueKind64);
            }
        }

        #endregion Private members

        #region Public properties

        /// <summary>
        /// The full key name that consists of "Key\SubKey".
        /// </summary>
        public String KeyName
        {
            get
            {
                return m_keyName;
            }

            set
            {
                if ( String.IsNullOrEmpty( value ) )
                {
                    // An empty name clears the root, so the pair then reads as having no key.
                    m_keyName = m_subKey = String.Empty;
                    m_rootKey = null;
                    return;
                }

                List<RegistryKey> rootKeys = new List<RegistryKey>( 5 );
                rootKeys.Add( Registry.ClassesRoot );
                rootKeys.Add( Registry.CurrentConfig );
                rootKeys.Add( Registry.CurrentUser );
                rootKeys.Add( Registry.LocalMachine );
                rootKeys.Add( Registry.Users );

                List<String> rootKeyNames = new List<String>( 5 );
                foreach ( RegistryKey rootKey in rootKeys )
                {
                    rootKeyNames.Add( rootKey.Name );
                }

                m_keyName = value;

                // The text before the first backslash is the root, e.g.
                // "HKEY_LOCAL_MACHINE\Software\X" gives the root HKEY_LOCAL_MACHINE and the subkey
                // "Software\X".
                // A bare root name has no backslash and an empty subkey.
                Int32 rootKeyLength = m_keyName.IndexOf( '\\' );
                m_subKey = rootKeyLength < 0 ? String.Empty : m_keyName.Substring( rootKeyLength + 1 );
                String rootKeyName = rootKeyLength < 0 ? m_keyName : m_keyName.Substring( 0, rootKeyLength );
                Int32 index = rootKeyNames.IndexOf( rootKeyName );
                if ( index < 0 )
                {
                    Trace.TraceWarning( "{0}: Root Key {1} is not supported.", DateTime.Now, rootKeyName );
                    // The name and subkey are kept but the root stays at its previous value, which
                    // is null for a new pair.
                    return;
                }

                m_rootKey = rootKeys[ index ];                
            }
        }

        /// <summary>
        /// Value name of the registry key.
        /// </summary>
        public String ValueName
        {
            get; set;
        }

        /// <summary>
        /// Value of the registry key.
        /// </summary>
        public Object Value
        {
            get; set;
        }

        /// <summary>
        /// Kinda of the registry key.
        /// </summary>
        public RegistryValueKind ValueKind
        {
            get; set;
        }

        #endregion Public properties
    }
}

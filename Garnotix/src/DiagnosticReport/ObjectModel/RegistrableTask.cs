using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security;
using Garnotix.DiagnosticReport.ObjectModel.Properties;

namespace Garnotix.DiagnosticReport.ObjectModel
{
    /// <summary>
    /// Definition of a collecter task, that uses registry keys to configure the system.
    /// </summary>
    public abstract class RegistrableTask : Task
    {
        /// <summary>
        /// Shared by reference with the caller's collection, so entries a subclass adds later (as
        /// Drwatson does in Activate) are the ones activated and restored.
        /// </summary>
        private readonly Collection<KeyValuePair> m_regKeys;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrableTask"/> class.
        /// </summary>
        /// <param name="name">The task name.</param>
        /// <param name="regKeysActive">The keys and values required to configure the system to collect the data.</param>
        /// <param name="category">The category this task belongs to.</param>
        /// <param name="multipleCollect">True if multiple collection of the data from the system is allowed, false if not.</param>
        /// <param name="product">The name of the product, that caused the error. This one is used as part of the file name to collect the data.</param>
        protected RegistrableTask(String name, Collection<KeyValuePair> regKeysActive,
            TaskCategory category, Boolean multipleCollect, String product)
            : base(name, category, multipleCollect, product)
        {
            m_regKeys = regKeysActive;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrableTask"/> class.
        /// </summary>
        /// <param name="name">The task name.</param>
        /// <param name="regKeysActive">The keys and values required to configure the system to collect the data.</param>
        /// <param name="category">The category this task belongs to.</param>
        protected RegistrableTask(String name, Collection<KeyValuePair> regKeysActive,
            TaskCategory category)
            : base(name, category)
        {
            m_regKeys = regKeysActive;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrableTask"/> class.
        /// </summary>
        protected RegistrableTask()
        {
            m_regKeys = new Collection<KeyValuePair>();
        }

        /// <summary>
        /// List of keys and values required to configure the system to collect the data.
        /// </summary>
        public Collection<KeyValuePair> RegKeys
        {
            get
            {
                return m_regKeys;
            }
        }

        #region Overrides

        /// <summary>
        /// Activates all registry key value pairs, that are needed to get the required data.
        /// </summary>
        public override void Activate()
        {
            // Each key is written to the 32 bit view first, then on a 64 bit OS also to the 64 bit
            // view, so both views hold the value.
            Trace.TraceInformation("{0}: Activating task {1}.", DateTime.Now, Name);

            foreach (KeyValuePair regKey in RegKeys)
            {
                try
                {
                    // This will handle setting & saving values for 32 bit machines
                    // and for native as well as WOW64 view on 64 bit machines.
                    if (!regKey.IsValue(false))
                    {
                        regKey.SetValue(false);
                    }

                    if (Application.Is64BitOS()
                        && !regKey.IsValue(true))
                    {
                        regKey.SetValue(true);
                    }
                }
                catch (IOException ex)
                {
                    // An IO failure on one key is only traced; the loop goes on with the next key
                    // and the task still counts as activated.
                    Trace.TraceError("{0}: Setting registry key {1} failed: {2}",
                        DateTime.Now, regKey.KeyName, ex.Message);
                }
                catch (ArgumentException ex)
                {
                    // Either name or value is null
                    // or value is not a string and kind is RegistryValueKind.String
                    // or kind is not a valid RegistryValueKind value,
                    // or value is a string and the kind parameter is not REG_SZ.
                    Trace.TraceError("{0}: Invalid registry key: {1}. " +
                        "{2}\r{3} activation failed.", DateTime.Now, regKey.KeyName, ex.Message, Name);

                    // Malformed keys abort activation at the first bad entry; keys already set
                    // before it are restored by Deactivate, which leaves the task inactive.
                    IsActivated = true;
                    Deactivate();
                    throw new InvalidOperationException(Resources.ConfigurationFailure + Environment.NewLine +
                        String.Format(CultureInfo.CurrentCulture, Resources.InvalidRegistryKey,
                        regKey.KeyName), ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Trace.TraceError("{0}: Registry key {1} is read only and could not be set. {2}" +
                        "\r{3} activation failed.", DateTime.Now, regKey.KeyName, ex.Message, Name);
                    // Only the read only case marks the task disabled; a SecurityException
                    // rethrows without disabling it.
                    IsDisabled = true;
                    IsActivated = true;
                    Deactivate();

                    throw new InvalidOperationException(Resources.InsufficientUserRights +
                        Environment.NewLine + Resources.RunAsAdmin, ex);
                }
                catch (SecurityException ex)
                {
                    Trace.TraceError("{0}: Registry key {1} could not be modified. {2}" +
                        "\r{3} activation failed.", DateTime.Now, regKey.KeyName, ex.Message, Name);
                    IsActivated = true;
                    Deactivate();

                    throw new InvalidOperationException(Resources.InsufficientUserRights +
                        Environment.NewLine + Resources.RunAsAdmin, ex);
                }
                catch (InvalidOperationException ex)
                {
                    // Raised by KeyValuePair.SetValue when name, value name or value is missing;
                    // the task name is prefixed so the message says which task failed.
                    IsActivated = true;
                    Deactivate();
                    throw new InvalidOperationException(Name + ": " + ex.Message);
                }
            }

            // Reached only when no key threw an ArgumentException, UnauthorizedAccessException,
            // SecurityException or InvalidOperationException.
            base.Activate();
        }

        /// <summary>
        /// Deactivates all registry key value pairs, that are needed to reactivate the 
        /// system to the original stet.
        /// </summary>
        /// <exception cref="ApplicationException">Value could not be restored.</exception>
        /// <exception cref="ArgumentNullException">A value of <b>keyName</b> is incorrect.</exception>
        /// <exception cref="ArgumentException"><b>keyName</b> does not begin with a valid registry root.</exception>
        /// <remarks><p><b>Note to implementers:</b> Inheriters should override and deactivate only if one of the RegKeys
        /// has been changed, as this method could be triggered either by the change of the white list or 
        /// by closing the application. So only call base.Deactivate if some registry key has been changed.</p></remarks>
        public override void Deactivate()
        {
            // No need to deactivate if this has not been activated.
            if (!IsActivated)
            {
                // Without this guard, closing the application would restore values for a task that
                // never wrote them.
                return;
            }

            Trace.TraceInformation("{0}: Deactivating task {1}.", DateTime.Now, Name);

            // Deactivate all registry keys.
            foreach (KeyValuePair regKey in RegKeys)
            {
                try
                {
                    // This will handle restoring the registry values on 32 bit machines
                    // and for native as well as WOW64 registry view on 64 bit machines.
                    regKey.RestoreRegistry(false);
                    // Mirrors Activate: the 32 bit view is restored first, then the 64 bit view
                    // only on a 64 bit OS.
                    if (Application.Is64BitOS())
                    {
                        regKey.RestoreRegistry(true);
                    }
                }
                catch (Exception ex)
                {
                    // These are the failures of restoring a single key; they are traced so the
                    // remaining keys are still restored.
                    if (ex is ArgumentException
                    || ex is UnauthorizedAccessException
                    || ex is SecurityException
                    || ex is IOException)
                    {
                        Trace.TraceError("{0}: Exception at deactivating task: {1}", DateTime.Now, ex.Message);
                    }
                    else
                    {
                        // In the case of serious errors, leave the system in a questionable state
                        throw;
                    }
                }
            }

            // Runs even when some keys failed to restore, so the task is marked deactivated either
            // way.
            base.Deactivate();
        }

        #endregion Overrides
    }
}

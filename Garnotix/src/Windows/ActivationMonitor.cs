/*
 * Brings the main form held by SingletonApplication.Instance to the front, restoring it first if
 * it is minimized. Deriving from MarshalByRefObject lets an instance be called through a proxy
 * from another application domain.
 */
#region Using directives

using System;
using System.Windows.Forms;
using Garnotix.Common;

#endregion

namespace Garnotix.Windows
{
    class ActivationMonitor : MarshalByRefObject
    {
        public delegate void ParameterlessDelegate();

        public void ActivateApplication()
        {
            Form mainForm = SingletonApplication.Instance.MainForm;
            if (mainForm == null)
            {
                return;
            }
            if (mainForm.IsDisposed)
            {
                return;
            }

            if (mainForm.WindowState == FormWindowState.Minimized)
            {
                // Invoke runs the restore on the thread that owns the form's handle, because this
                // call may arrive on a different thread.
                mainForm.Invoke(
                    (EventHandler)(
                        (sender, e) => mainForm.WindowState = FormWindowState.Normal));
            }

            EventServices.RaiseDelegate(new ParameterlessDelegate(mainForm.Activate));
        }

    }
}

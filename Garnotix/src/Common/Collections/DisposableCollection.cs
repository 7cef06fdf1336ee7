using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;

namespace Garnotix.Common.Collections
{
    /// <summary>
    /// Disposing the collection disposes every item it holds, so those items must not be used
    /// elsewhere afterwards.
    /// </summary>
    public class DisposableCollection<T> : Collection<T>, IDisposable where T : IDisposable
    {
        public DisposableCollection() :
            base(new List<T>())
        {
        }

        /// <summary>
        /// Collection&lt;T&gt; wraps the given list rather than copying it, so the caller's items
        /// are disposed with this collection.
        /// </summary>
        public DisposableCollection(IList<T> items) :
            base(items)
        {
        }

        ~DisposableCollection()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        // Gets or sets a value indicating whether the object is disposed.
        private bool m_disposed;

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            // Suppressing finalization after disposal keeps the finalizer from logging a "not
            // disposed" warning.
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called
            if (disposing && m_disposed)
                Trace.TraceWarning("DisposableCollection disposed twice");
            // Only the finalizer path reaches here; it warns without touching the items, which may
            // already be finalized.
            if (!disposing && !m_disposed)
                Trace.TraceWarning("DisposableCollection not disposed");
            if (m_disposed == false)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    foreach (T item in Items)
                    {
                        if (item != null)
                            item.Dispose();
                    }
                }
            }
            // Set on every path, so a second Dispose call only warns and never disposes the items
            // again.
            m_disposed = true;
        }
    }
}

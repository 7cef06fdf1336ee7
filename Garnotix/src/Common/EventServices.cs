using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.ComponentModel;

namespace Garnotix.Common {
    /// <summary>Provides raising event methods.</summary>
    public static class EventServices {
        #region Public Methods (13)

        /// <summary>Raises the event.</summary>
        /// <param name="del">The delegate for the event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public static void Raise(EventHandler del, object sender, EventArgs e) {
            // A null handler is allowed here: CheckArgumentsValid rejects it and nothing is
            // raised.
            UnsafeRaise(del, new object[] { sender , e});
        }

        /// <summary>Raises the event.</summary>
        /// <typeparam name="T">Type of event argument.</typeparam>
        /// <param name="del">The delegate for the event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The e.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public static void Raise<T>(EventHandler<T> del, object sender, T eventArgs) where T: EventArgs {
            UnsafeRaise(del, new object[] { sender , eventArgs});
        }

        /// <summary>Raises the event in parallel.</summary>
        /// <param name="del">The delegate for the event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public static void RaiseInParallel(PropertyChangedEventHandler del, object sender, PropertyChangedEventArgs e) {
            UnsafeRaiseInParallel(del, new object[] { sender , e});
        }

        /// <summary>Raises the event in parallel.</summary>
        /// <param name="del">The delegate for the event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public static void RaiseInParallel(EventHandler del, object sender, EventArgs e) {
            UnsafeRaiseInParallel(del, new object[] { sender , e});
        }

        /// <summary>Raises the event in parallel.</summary>
        /// <typeparam name="T">Type of event argument.</typeparam>
        /// <param name="del">The delegate for the event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The event argument.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public static void RaiseInParallel<T>(EventHandler<T> del, object sender, T eventArgs) where T: EventArgs {
            UnsafeRaiseInParallel(del, new object[] { sender , eventArgs});
        }

        /// <summary>Raises the event asynchronously.</summary>
        /// <param name="del">The delegate for the event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public static void RaiseAsync(PropertyChangedEventHandler del, object sender, PropertyChangedEventArgs e) {
            UnsafeRaiseAsync(del, new object[] { sender , e});
        }

        /// <summary>Raises the event asynchronously.</summary>
        /// <param name="del">The delegate for the event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public static void RaiseAsync(EventHandler del, object sender, EventArgs e) {
            UnsafeRaiseAsync(del, new object[] { sender , e});
        }

        /// <summary>Raises the event asynchronously.</summary>
        /// <typeparam name="T">Type of event argument.</typeparam>
        /// <param name="del">The delegate for the event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The event argument.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public static void RaiseAsync<T>(EventHandler<T> del, object sender, T eventArgs) where T: EventArgs {
            UnsafeRaiseAsync(del, new object[] { sender , eventArgs});
        }

        /// <summary>Checks the old and new values for equality and checks supplied propery parameter for valid one.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event parameter.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns><see cref="bool"/> flag.</returns>
        public static bool CheckProperty(object sender, PropertyChangedEventArgs e, string propertyName) {
            // A null sender is accepted only when there is no specific property name to match. In
            // that case the result is always true.
            if (sender == null) {
                if (e == null || string.IsNullOrEmpty(e.PropertyName)) {
                    return true;
                }
                throw new ArgumentNullException("sender");
            }
            if (e == null) {
                throw new ArgumentNullException("e");
            }
            if (propertyName == null) {
                throw new ArgumentNullException("property");
            }

            //  empty property name means all properties changed so do not check supplied property name for validity
            return (!string.IsNullOrEmpty(e.PropertyName)) ? e.PropertyName == propertyName : true;
        }

        /// <summary>Raises the event.</summary>
        /// <param name="del">The delegate for the event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="propertyName">Name of the property.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public static void Raise(PropertyChangedEventHandler del, object sender, string propertyName) {
            // The sender is validated before the null-subscriber check, so a null sender throws
            // even when nobody is listening.
            if (sender == null) {
                throw new ArgumentNullException("sender");
            }
            if (del != null) {
                UnsafeRaise(del, new object[] { sender , new PropertyChangedEventArgs(propertyName)});
            }
        }

        /// <summary>Raises the event.</summary>
        /// <param name="del">The delegate for the event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="args"><see cref="PropertyChangingCancelEventArgs"/> arguments for the event.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public static void Raise(EventHandler<PropertyChangingCancelEventArgs> del, object sender,
            PropertyChangingCancelEventArgs args) {

            if (args == null) {
                throw new ArgumentNullException("args");
            }

            RaisePropertyEvent(del, sender, args.PropertyName, args);
        }

        /// <summary>
        /// Raises the delegate with supplied arguments
        /// </summary>
        /// <param name="del"><see cref="Delegate"/></param>
        /// <param name="args">arguments of the raised method encapsulated in <see cref="Delegate"/></param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public static void RaiseDelegate(Delegate del, params object[] args) {
            // A null delegate means there are no subscribers, so this is a no-op.
            if (del == null) {
                return;
            }

            UnsafeRaise(del, args);
        }

        /// <summary>
        /// Verifies that the property exists on the type of the sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="propertyName">Name of the property.</param>
        public static void VerifyPropertyOnTargetType(object sender, string propertyName) {
            if (sender == null) {
                throw new ArgumentNullException("sender");
            }

            // Non-public instance properties count as present, but static ones are never found.
            const BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var prop = sender.GetType().GetProperty(propertyName, bindingFlags);

            if (prop == null) {
                throw new InvalidOperationException(propertyName +
                                                    " property does not exist on the target type");
            }
        }

        #endregion Public Methods

        /// <summary>
        /// When the target requires it, the call is marshalled synchronously to the target's
        /// thread; otherwise every handler in the list runs in order on the caller's thread. For a
        /// multicast delegate, Target is that of the last handler, so that handler decides where
        /// the whole list runs.
        /// </summary>
        private static void InvokeDelegate(Delegate del, object[] args)
        {
            try {
                var synchronizedInvoke = del.Target as ISynchronizeInvoke;
                if (synchronizedInvoke != null && synchronizedInvoke.InvokeRequired) {
                    synchronizedInvoke.Invoke(del, args);
                } else {
                    del.DynamicInvoke(args);
                }
            } catch (TargetInvocationException e) {
                // This unwraps the TargetInvocationException that DynamicInvoke adds, so callers
                // catch the handler's own exception type.
                throw e.InnerException;
            }
        }

        #region Private Methods (5)

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UnsafeRaise(Delegate del, params object[] args) {
            if (CheckArgumentsValid(del, args.Length)) {
                InvokeDelegate(del, args);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UnsafeRaiseInParallel(Delegate del, params object[] args) {

            if (!CheckArgumentsValid(del, args.Length)) {
                return;
            }

            // Each handler gets its own BeginInvoke on the thread pool, so handlers run
            // concurrently with no defined order. EndInvoke at the end passes the first exception
            // thrown by a handler on to the caller.
            Delegate[] invocationList = del.GetInvocationList();
            List<WaitHandle> waits = new List<WaitHandle>(invocationList.Length);
            List<IAsyncResult> results = new List<IAsyncResult>(invocationList.Length);
            AsyncRaise raise = InvokeDelegate;
            
            foreach (Delegate handlerDel in invocationList) {
                IAsyncResult result = raise.BeginInvoke(handlerDel, args, null, null);
                results.Add(result);
                waits.Add(result.AsyncWaitHandle);
            }

            WaitHandle[] waitHandles = waits.ToArray();
            // This blocks until every handler has finished. Each handle is waited for on its own,
            // as WaitAll refuses more than 64 handles and an STA thread.
            Array.ForEach(waitHandles, handle => handle.WaitOne());

            // The wait handles are released only after all have been signalled.
            Array.ForEach(waitHandles, handle => handle.Close());
            results.ForEach(result => raise.EndInvoke(result));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UnsafeRaiseAsync(Delegate del, params object[] args) {

            if (!CheckArgumentsValid(del, args.Length)) {
                return;
            }

            // This returns without waiting. The same args array is shared by all handlers running
            // concurrently, so handlers must not modify it.
            Delegate[] invocationList = del.GetInvocationList();
            AsyncRaise raise = InvokeDelegate;

            //close wait handles
            AsyncCallback callBack = asyncResult => asyncResult.AsyncWaitHandle.Close();
            foreach (Delegate handlerDel in invocationList) {
                raise.BeginInvoke(handlerDel, args, callBack, null);
            }
        }

        private static bool CheckArgumentsValid(Delegate del, int numArgs) {
            // The only rule is that a null delegate is not raised.
            return del != null;
        }

        private static void RaisePropertyEvent(Delegate del, object sender,
            string propertyName, EventArgs e) {
            if (sender == null) {
                throw new ArgumentNullException("sender");
            }
            if (del != null) {
                UnsafeRaise(del, new object[] { sender , e});
            }
        }
        #endregion Private Methods

        #region Nested Types (1)
        /// <summary>
        /// This signature matches InvokeDelegate so that BeginInvoke can run it on the thread pool.
        /// </summary>
        private delegate void AsyncRaise(Delegate del, object[] args);
        #endregion Nested Types
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Garnotix.Common
{
    /// <summary>
    /// Manages the reference count of an arbitrary number of resources. 
    /// </summary>
    public class ReferenceCounter<T> : IDisposable where T : class, IDisposable
    {
        #region fields

        /// <summary>
        /// Each resource appears at most once in this list, since Attach bumps the count of an
        /// existing equal entry instead of adding a second one.
        /// </summary>
        private readonly Collection<ReferenceCounted> m_collection = 
            new Collection<ReferenceCounted>();

        bool m_disposed;

        #endregion

        #region public methods

        /// <summary>
        /// Attaches a resource to the reference counting mechanism.
        /// <remarks>
        /// <para>We distinguish an "attach" from an "addref" operation by comparing the 
        /// handles of the attached with the existing resources. If they are equal:
        /// any "additional" or erroneously created resources are destroyed and the original
        /// handle is returned to the caller. <c>resource</c> must not be used afterwards 
        /// anymore.</para>
        /// <para>Note that resources are considered equal based on their <c>Equals()</c>
        /// overload. If the application is using handle- and instance-based resources a 
        /// wrapper/adapter can be written to forward the necessary methods.
        /// </para>
        /// </remarks>
        /// </summary>
        /// <param name="resource">The resource to attach</param>
        /// <returns>The reference count of the resource</returns>
        public int Attach(ref T resource)
        {
            if (resource == null)
                throw new ArgumentNullException("resource");

            foreach (var res in m_collection)
            {
                T compare = res.Resource;
                // Equality uses the held resource's Equals override, so two distinct instances
                // wrapping the same handle match here.
                if (compare.Equals(resource))
                {
                    // Attaching the very same instance twice only adds a reference; disposing it
                    // would destroy the held copy.
                    if (!object.ReferenceEquals(resource, res.Resource))
                    {
                        // The caller's duplicate is disposed and its variable redirected to the
                        // held instance, so the count of 1 it would have started with never
                        // exists.
                        resource.Dispose();
                        resource = res.Resource;
                    }

                    return ++(res.Count);
                }
            }

            // not added, so attach it
            m_collection.Add(new ReferenceCounted(resource));
            return 1;
        }

        /// <summary>
        /// Releases a resource from the reference counting mechanism.
        /// </summary>
        /// <param name="resource">The resource to release</param>
        /// <returns>The new reference count of the resource</returns>
        public int Release(T resource)
        {
            if (resource == null)
                return 0;

            foreach (var res in m_collection)
            {
                // Release matches by reference, not Equals, so callers must pass the instance
                // Attach handed back through its ref parameter.
                if (object.ReferenceEquals(resource, res.Resource))
                {
                    if (--res.Count == 0)
                    {
                        res.Resource.Dispose();
                        // Removing during the foreach is fine only because the method returns
                        // right away without advancing the enumerator.
                        m_collection.Remove(res);
                        return 0;
                    }
                    return res.Count;
                }
            }

            // Releasing more often than attaching ends here once the entry has been removed at
            // zero.
            throw new ArgumentException("Resource was not attached or is already released.");
        }

        #endregion

        // ------------------------------------------------------

        #region protected methods

        /// <summary>
        /// Execute a given predicate to determine if a resource in the list of resources
        /// matches a certain condition. If a match is found, the reference count will
        /// be increased by 1.
        /// </summary>
        protected T FindResource(Predicate<T> pred)
        {
            foreach (ReferenceCounted res in m_collection)
            {
                if (pred(res.Resource))
                {
                    // A successful lookup counts as a new reference, so each non-null result needs
                    // a matching Release.
                    ++res.Count;
                    return res.Resource;
                }
            }

            // Returns null when nothing matches, because T is constrained to a reference type.
            return default(T);
        }
        
        #endregion

        // ------------------------------------------------------

        #region private nested Types

        private class ReferenceCounted
        {
            public ReferenceCounted(T resource)
            {
                Resource = resource;
                Count = 1;
            }

            public int Count { get; set; }
            public T Resource { get; private set; }
        }

        #endregion

        // ------------------------------------------------------

        #region IDisposable interface

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Every held resource is disposed once, whatever its count, so outstanding
                // references become unusable.
                foreach (ReferenceCounted res in m_collection)
                {
                    res.Resource.Dispose();
                }
                
                // The finalizer path leaves the collection alone, since it may already be under
                // finalization.
                if (disposing)
                    m_collection.Clear();
            }
            m_disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ReferenceCounter()
        {
            Dispose(false);
        }

        #endregion
    }
}

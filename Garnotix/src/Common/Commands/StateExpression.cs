/*
 * Base for boolean conditions that notify listeners when their outcome changes, comparing against
 * a cached last result.
 */
using System;

namespace Garnotix.Common.Commands
{
    public abstract class StateExpression
    {
        private bool m_cachedResult;
        private bool m_initialized;

        public event EventHandler ResultChanged;

        public abstract bool Result { get; }

        public abstract string DisabledReason { get; }

        protected void OnResultChanged()
        {
            // The first call always fires because m_initialized starts false; after that, the
            // event fires only when Result differs from the cached value. Result is read again
            // after the handlers run, so a change they cause is what gets cached.
            if (Result != m_cachedResult || !m_initialized)
            {
                if (ResultChanged != null)
                    ResultChanged(this, EventArgs.Empty);
                m_cachedResult = Result;
                m_initialized = true;
            }
        }
    }
}

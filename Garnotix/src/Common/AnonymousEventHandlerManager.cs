/*
 * Maps property names to parameterless handlers and runs them on demand: one by name, or all of
 * them when the name is null or empty. Each name holds at most one handler, and an unknown name
 * yields null rather than an exception.
 */
using System.Collections.Generic;

namespace Garnotix.Common
{
    public class AnonymousEventHandlerManager
    {
        private readonly Dictionary<string, AnonymousEventHandler> m_delegates =
            new Dictionary<string, AnonymousEventHandler>();

        public AnonymousEventHandler this[string propertyName]
        {
            get
            {
                AnonymousEventHandler evt;
                // An unknown name leaves evt at its default, so the indexer returns null instead
                // of throwing.
                m_delegates.TryGetValue(propertyName, out evt);
                return evt;
            }
        }

        public void Register(string propertyName, AnonymousEventHandler del)
        {
            // Dictionary.Add throws on a name that is already registered, so a second handler
            // cannot replace the first.
            m_delegates.Add(propertyName, del);
        }

        public void ExecuteAll()
        {
            foreach (var del in m_delegates.Values)
            {
                if (del != null)
                {
                    del();
                }
            }
        }

        public void Execute(object sender, string propertyName)
        {
            // A null or empty name runs every registered handler, in the dictionary's enumeration
            // order.
            if (string.IsNullOrEmpty(propertyName))
            {
                ExecuteAll();
                return;
            }

            AnonymousEventHandler handler;
            m_delegates.TryGetValue(propertyName, out handler);
            if (handler != null)
            {
                handler();
            }
        }
    }
}

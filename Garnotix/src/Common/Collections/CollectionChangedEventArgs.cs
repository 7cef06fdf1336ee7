/*
 * Carries an add or remove action together with the affected items. The items are copied into a
 * private list when the object is built, so later changes to the passed sequence do not alter the
 * event data.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Garnotix.Common.Collections
{
    public class CollectionChangedEventArgs : EventArgs
    {
        private readonly CollectionChangedAction m_action;
        private readonly List<object> m_items = new List<object>();

        public CollectionChangedEventArgs(CollectionChangedAction action, IEnumerable items)
        {
            m_action = action;
            foreach (var item in items)
            {
                m_items.Add(item);
            }
        }

        /// <summary>
        /// A single item is wrapped in a one-element list, so handlers read Items the same way for
        /// one item or many.
        /// </summary>
        public CollectionChangedEventArgs(CollectionChangedAction action, object item)
        {
            m_action = action;
            m_items.Add(item);
        }

        public IList Items { get { return m_items; } }

        public CollectionChangedAction Action { get { return m_action; } }
    }
}

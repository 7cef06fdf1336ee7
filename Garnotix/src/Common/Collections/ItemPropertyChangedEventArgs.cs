/*
 * Event data that pairs the object whose property changed with the property name. This lets one
 * collection-level handler tell which item raised the change. Both values are fixed at
 * construction.
 */
using System;

namespace Garnotix.Common.Collections
{
    // Provides information on a property change of a collection item
    public class ItemPropertyChangedEventArgs : EventArgs
    {
        private readonly string m_propertyName;
        private readonly object m_sender;

        public ItemPropertyChangedEventArgs(object sender, string propertyName)
        {
            m_sender = sender;
            m_propertyName = propertyName;
        }

        public string PropertyName
        {
            get{ return m_propertyName; }
        }

        public object Sender
        {
            get{return m_sender;}
        }
    }
}

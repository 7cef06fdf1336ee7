/*
 * Extends Collection<T> so that insert, replace, remove and clear raise CollectionChanged with
 * Added or Removed and the affected items. The InsertingItem and RemovingItem hooks run for each
 * item going in or out before the base list changes, so derived classes can attach or detach
 * per-item state. The event is raised after the change, so handlers see the updated contents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Garnotix.Common.Collections
{
    /// <summary>
    /// A rich Collection class, that provides events on element inersion/removal
    /// </summary>
    /// <typeparam name="T">The element type.</typeparam>
    [Serializable]
    public class NotifyCollection<T> : Collection<T>
    {
        [field: NonSerialized]
        public event EventHandler<CollectionChangedEventArgs> CollectionChanged;

        // Could be overridden by derived classes
        protected virtual void InsertingItem(T item)
        {
        }

        // Can be overridden by derived classes
        protected virtual void RemovingItem(T item)
        {
        }

        #region Overridden members of Collection<T>
        protected override void InsertItem(int index, T item)
        {
            // The hook runs first; if it throws, the item is never inserted and no event is
            // raised.
            InsertingItem(item);

            base.InsertItem(index, item);

            OnCollectionChanged(new CollectionChangedEventArgs(CollectionChangedAction.Added, item));
        }

        protected override void ClearItems()
        {
            // Items are gathered before base.ClearItems empties the list, so the single Removed
            // event still lists them; clearing an empty collection still raises an event with no
            // items.
            var removedItems = new List<T>();
            foreach (var item in Items)
            {
                RemovingItem(item);
                removedItems.Add(item);
            }
            base.ClearItems();
            OnCollectionChanged(new CollectionChangedEventArgs(CollectionChangedAction.Removed, removedItems));        
        }

        protected override void SetItem(int index, T item)
        {
            // A replacement is reported as two events, Removed for the old item and then Added for
            // the new one. Both hooks run before the list is written.
            var old = Items[index];
            RemovingItem(old);
            InsertingItem(item);
            
            base.SetItem(index, item);
            
            OnCollectionChanged(new CollectionChangedEventArgs(CollectionChangedAction.Removed, old));
            OnCollectionChanged(new CollectionChangedEventArgs(CollectionChangedAction.Added, item));
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal because the index no longer refers to it afterwards.
            var item = this[index];
            RemovingItem(item);
            base.RemoveItem(index);
            OnCollectionChanged(new CollectionChangedEventArgs(CollectionChangedAction.Removed, item));      
        }
        # endregion
        
        protected virtual void OnCollectionChanged(CollectionChangedEventArgs args)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, args);
            }
        }   
    }
}

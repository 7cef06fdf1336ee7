/*
 * Forwards each contained item's PropertyChanged as ItemPropertyChanged, with the item as Sender
 * and the collection as the event source. Subscribing in InsertingItem and unsubscribing in
 * RemovingItem keeps one subscription per contained occurrence across inserts, replacements,
 * removals and clears.
 */
using System;
using System.ComponentModel;

namespace Garnotix.Common.Collections
{
    [Serializable]
    public class NotifyPropertyChangedCollection<T> : NotifyCollection<T> where T : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;

        protected override void InsertingItem(T item)
        {
            base.InsertingItem(item);
            item.PropertyChanged += OnItemPropertyChanged;
        }

        protected override void RemovingItem(T item)
        {
            base.RemovingItem(item);
            item.PropertyChanged -= OnItemPropertyChanged;
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(ItemPropertyChanged != null)
            {
                // The original sender, which is the item, is kept in the args because the event
                // itself is raised with the collection as source.
                ItemPropertyChanged(this, new ItemPropertyChangedEventArgs(sender, e.PropertyName));
            }
        }
    }
}

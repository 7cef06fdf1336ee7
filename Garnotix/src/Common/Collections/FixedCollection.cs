/*
 * Holds a list whose size is set at construction, either from a sequence or as size copies of a
 * default value, and offers indexed read and write but no add or remove. Writing an element that
 * differs from the stored one raises CollectionElementValueChanged, while writing an equal value
 * raises nothing. SetValues writes through the indexer, so it raises one event per element that
 * actually changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Garnotix.Common.Collections
{
    /// <summary>
    /// A collection, that can not be changed in size.
    /// </summary>
    /// <typeparam name="T">The element type.</typeparam>
    [Serializable]
    public class FixedCollection<T> : IEnumerable<T>
    {
        private readonly List<T> m_array = new List<T>();

        public FixedCollection(IEnumerable<T> values)
        {
            m_array.AddRange(values);
        }

        public FixedCollection(int size, T defaultValue)
        {
            // A zero or negative size adds nothing and gives an empty collection.
            for (int i = 0; i < size; i++)
            {
                m_array.Add(defaultValue);
            }
        }

        public T this[int index]
        {
            get
            {
                return m_array[index];                
            }

            set
            {
                // object.Equals handles nulls, so writing null over null counts as unchanged and
                // raises no event.
                if(object.Equals(m_array[index], value))
                {
                    return;
                }
                m_array[index] = value;
                OnCollectionElementValueChanged();
            }
        }

        public int Count
        {
            get{return m_array.Count;}
        }

        public void SetValues(IEnumerable<T> values)
        {
            // Values go to indices 0, 1, 2 in order. A sequence longer than Count throws once it
            // passes the end, after the earlier elements were already written. A shorter sequence
            // leaves the remaining elements untouched.
            int i = 0;
            foreach (var value in values)
            {
                this[i++] = value;
            }
        }

        /// <summary>
        /// Subscribers are kept out of serialized data, so a deserialized collection starts with no
        /// listeners.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler CollectionElementValueChanged;

        private void OnCollectionElementValueChanged()
        {
            if(CollectionElementValueChanged != null)
            {
                CollectionElementValueChanged(this, EventArgs.Empty);
            }
        }
        #region IEnumerable<T> members
        public IEnumerator<T> GetEnumerator()
        {
            return m_array.GetEnumerator();
        }

        #endregion

        #region IEnumerable members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_array.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Empties the list, after which Count is 0 and every index access throws.
        /// </summary>
        public void Dispose()
        {
            m_array.Clear();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Garnotix.Common.Collections {
    /// <summary>
    /// Collection of unique named keyed items
    /// </summary>
    /// <typeparam name="T">Type of items in collections.</typeparam>
    /// <typeparam name="K">Type of key in the collection.</typeparam>
    [Serializable]
    public class NamedKeyedCollection<T, K> : NamedCollection<T>, INamedKeyedCollection<T,K>
        where T: class, INamedKeyedItem<K>
        where K: struct {

        #region NamedKeyedCollections

        /// <summary>
        /// Initializes a new instance of the collection.
        /// </summary>
        public NamedKeyedCollection() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedKeyedCollection{T,K}"/> class.
        /// </summary>
        /// <param name="list">A collection of items to be copied.</param>        
        public NamedKeyedCollection(IList<T> list) : base(list) {
        }
        #endregion NamedKeyedCollections

        #region Methods

        /// <summary>
        /// Converts the elements in the current collection from one type to another type, and returns a collection containing the converted elements.
        /// </summary>
        /// <param name="converter">A <see cref="Converter{TInput,TOutput}"/> delegate that converts each element from one type to another type.</param>
        /// <typeparam name="TOutput">Output type of the converted collection.</typeparam>
        /// <returns>A collection of the target type containing the converted elements from the current collection.</returns>
        public new INamedKeyedCollection<TOutput,K> ConvertAll<TOutput>(Converter<T, TOutput> converter) 
            where TOutput: class, INamedKeyedItem<K> {

            // This method hides the base ConvertAll rather than overriding it. Called through a
            // NamedCollection<T> reference, the base version runs and returns a plain
            // NamedCollection.
            var outputCollection = new Collection<TOutput>();

            //convert input type to output type
            foreach (T input in this) {
                outputCollection.Add(converter(input));
            }

            //create collection of output type
            return new NamedKeyedCollection<TOutput, K>(outputCollection);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        public override bool Equals(object obj) {
            // An exact type match is required, so this never equals a plain NamedCollection<T>
            // holding the same items.
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }

            var compareCollection = (NamedKeyedCollection<T, K>)obj;
            if (Count != compareCollection.Count) {
                return false;
            }

            for (var i = 0; i < Count; ++i) {
                T item = this[i];
                if (!item.Equals(compareCollection[i])) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        public override int GetHashCode() {

            var hashCode = 0;

            foreach (T item in this) {
                // This uses the same order-insensitive XOR as the base class. Items that appear in
                // pairs cancel each other out.
                hashCode ^= item.GetHashCode();
            }

            return hashCode;
        }

        #endregion Methods

        #region Overriden Methods

        /// <summary>
        /// Checks if elements in the collection have unique keys and unique names.
        /// </summary>
        protected override bool CheckUniqueness() {

            // Keys are checked before names, so a repeated key returns false without the name
            // scan. Keys are compared with EqualityComparer<K>.Default.
            var keys = new List<K>(Count);

            foreach (INamedKeyedItem<K> keyedItem in this) {
                if (keys.Contains(keyedItem.Key)) {
                    return false;
                }

                keys.Add(keyedItem.Key);
            }

            // Both keys and names must be unique for this to return true.
            return base.CheckUniqueness();
        }

        #endregion

        #region Public Indexers

        /// <summary>
        /// Gets the element from the collection with specified <see cref="NamedKeyedItem{K}.Key"/>.
        /// </summary>
        public T this[K key] {
            // When K is int, an int argument picks this indexer over the positional one inherited
            // from Collection<T>, because members of the more derived class win overload
            // resolution.
            get {

                foreach (T el in this) {
                    if (el.Key.Equals(key)) {
                        return el;
                    }
                }

                // Returns null when no item has the key.
                return null;
            }
        }
        #endregion Public Indexers
    }
}

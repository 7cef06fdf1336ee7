using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Garnotix.Common.Collections {
    /// <summary>
    /// Collection of unique named items
    /// </summary>
    /// <typeparam name="T">Type of items in the collection</typeparam>
    [Serializable]
    public class NamedCollection<T> : Collection<T>, INamedCollection<T> where T : class, INamedItem {

        #region NamedCollections

        /// <summary>
        /// Initializes a new instance of the collection.
        /// </summary>
        public NamedCollection() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedCollection{T}"/> class.
        /// </summary>
        /// <param name="list">A collection of items to be copied.</param>
        public NamedCollection(IList<T> list) : base(list) {
        }
        #endregion NamedCollections

        #region INamedCollection Members

        /// <summary>
        /// Returns a collection with all the names from the current collection.
        /// </summary>
        public Collection<string> Names {

            get {
                var names = new Collection<string>();
                foreach (T item in this) {
                    // A null item contributes string.Empty, so two null items count as a duplicate
                    // name in CheckUniqueness.
                    if (item == null) {
                        names.Add(string.Empty);
                        continue;
                    }

                    names.Add(item.Name);
                }
                return names;
            }
        }

        /// <summary>
        /// Checks if all elements in the collection have unique names.
        /// </summary>
        public bool IsUnique {
            get {
                return CheckUniqueness();
            }
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// If overriden it defines the actual implementation for determening if collection consists unique names.
        /// </summary>
        /// <returns><see cref="bool"/> flag.</returns>
        protected virtual bool CheckUniqueness() {
            // List.Contains makes this quadratic in Count. Names compare with ordinal,
            // case-sensitive string equality, and two null names count as equal.
            var names = new List<string>(this.Count);
            
            foreach (string name in this.Names) {
                if (names.Contains(name)) {
                    return false;
                }

                names.Add(name);
            }
            
            return true;
        }

        #endregion Virtual Methods

        #region Public Indexers

        /// <summary>
        /// Gets the element from the collection with specified name.
        /// </summary>
        public T this[string name] {
            get {

                // This is a linear scan that returns the first match. Add does not enforce unique
                // names, so a duplicated name returns the earliest item. It returns null when
                // nothing matches.
                foreach (T el in this) {
                    if (el != null && el.Name == name) {
                        return el;
                    }
                }

                return null;
            }
        }
        #endregion Public Indexers

        #region Methods

        /// <summary>
        /// Converts the elements in the current collection from one type to another type, and returns a collection containing the converted elements.
        /// </summary>
        /// <param name="converter">A <see cref="Converter{TInput,TOutput}"/> delegate that converts each element from one type to another type.</param>
        /// <typeparam name="TOutput">Output type of converted data.</typeparam>
        /// <returns>A collection of the target type containing the converted elements from the current collection.</returns>
        public INamedCollection<TOutput> ConvertAll<TOutput>(Converter<T, TOutput> converter)
            where TOutput: class, INamedItem {

            var outputCollection = new Collection<TOutput>();

            //convert input type to output type
            foreach (T input in this) {
                // Items are converted in order. The converted names are not checked for
                // uniqueness.
                outputCollection.Add(converter(input));
            }

            //create collection of output type
            return new NamedCollection<TOutput>(outputCollection);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        public override bool Equals(object obj) {

            // The runtime types must match exactly, so a derived collection never equals a base
            // one with the same items.
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }

            var compareCollection = (NamedCollection<T>)obj;
            if (Count != compareCollection.Count) {
                return false;
            }

            // The comparison is order-sensitive. [a, b] and [b, a] are not equal.
            for (var i = 0; i < Count; ++i) {
                T item = this[i];
                if (!Equals(item, compareCollection[i])) {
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
                // XOR ignores order and cancels pairs. Hashes 5 and 3 give 6, and [a, a] gives 0,
                // the same as an empty collection. The value changes whenever the contents change.
                hashCode ^= item.GetHashCode();
            }

            return hashCode;
        }

        #endregion Methods
    }
}

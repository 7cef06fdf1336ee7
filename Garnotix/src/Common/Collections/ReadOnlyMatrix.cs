using System;
using System.Diagnostics.CodeAnalysis;

namespace Garnotix.Common.Collections
{
	/// <summary>
	/// Implements a read only matrix. The ToArray() method returns a copy
    /// of the values as a two dimensional array.
	/// </summary>
    /// <typeparam name="T">Type of the elements of the matrix</typeparam>
    [Serializable]
    public sealed class ReadOnlyMatrix<T> : IReadOnlyMatrix
    {
        /// <summary>
        /// Holds the caller's array as passed, not a copy, so changes made through that array show
        /// here.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "Member")]
        private readonly T[,] m_data;

        /// <summary>
		/// Create a new matrix.
		/// </summary>
        public ReadOnlyMatrix(T[,] data)
        {
            m_data = data;
        }

        /// <summary>
        /// Gets a single element of the data.
        /// </summary>
        /// <param name="firstIndex">first index of the element</param>
        /// <param name="secondIndex">second index of the element</param>
        [SuppressMessage("Microsoft.Design", "CA1023:IndexersShouldNotBeMultidimensional")]
        public T this[int firstIndex, int secondIndex]
        {
            get { return m_data[firstIndex, secondIndex]; }
        }

        /// <summary>
		/// Get all data as a two dimensional array.
		/// </summary>
		/// <returns>a copy of all values as a two dimensional array</returns>
        [SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "Return")]
        public T[,] ToArray()
        {
            // Clone is shallow: for reference types the elements themselves are shared. A null
            // array reads as empty.
            return m_data == null ? new T[0, 0] : (T[,])m_data.Clone();
        }

        /// <summary>
        /// Returns the number of elements of the requested dimension.
        /// </summary>
        /// <param name="dimension">dimension</param>
        /// <returns>number of elements</returns>
        public int GetLength(int dimension)
        {
            // A null array reads as empty: length 0, lower bound 0, upper bound -1.
            return m_data == null ? 0 : m_data.GetLength(dimension);
        }

        /// <summary>
        /// Returns the lower bound index of the requested dimension.
        /// </summary>
        /// <param name="dimension">dimension</param>
        /// <returns>index</returns>
        public int GetLowerBound(int dimension)
        {
            return m_data == null ? 0 : m_data.GetLowerBound(dimension);
        }

        /// <summary>
        /// Returns the upper bound index of the requested dimension.
        /// </summary>
        /// <param name="dimension">dimension</param>
        /// <returns>index</returns>
        public int GetUpperBound(int dimension)
        {
            return m_data == null ? -1 : m_data.GetUpperBound(dimension);
        }
    }
}

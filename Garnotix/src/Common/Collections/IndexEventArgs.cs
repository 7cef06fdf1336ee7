/*
 * Event data that carries a single integer index, fixed at construction and read-only afterwards.
 */
using System;

namespace Garnotix.Common.Collections
{
    public class IndexEventArgs : EventArgs
    {
        private readonly int m_index;
        public IndexEventArgs(int index)
        {
            m_index = index;
        }

        public int Index
        {
            get
            {
                return m_index;
            }
        }
    }
}

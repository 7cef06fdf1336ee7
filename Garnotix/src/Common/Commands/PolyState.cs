/*
 * Holds a single value and raises StateChanged whenever it is set to something different.
 * Assigning a value equal by object.Equals is ignored.
 */
using System;

namespace Garnotix.Common.Commands
{
    public class PolyState<T>
    {
        private T m_state;

        /// <summary>
        /// Leaves State at default(T), such as null or 0, without raising an event.
        /// </summary>
        public PolyState()
        {
        }

        public PolyState(T initialState)
        {
            m_state = initialState;
        }

        public T State
        {
            get { return m_state; }
            set
            {
                if(object.Equals(m_state, value))
                {
                    return;
                }
                m_state = value;
                OnStateChanged();
            }
        }

        public event EventHandler StateChanged;

        private void OnStateChanged()
        {
            if (StateChanged != null)
            {
                StateChanged(this, EventArgs.Empty);
            }
        }
    }
}

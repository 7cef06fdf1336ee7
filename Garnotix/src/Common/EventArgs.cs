using System;

namespace Garnotix.Common
{
    /// <summary>
    /// Defines generic event arguments that carry a single value of a given type.
    /// </summary>
    /// <typeparam name="T">Type of data that is initiated with the event</typeparam>
    public class EventArgs<T> : EventArgs
    {
        /// <summary>
        /// Data is fixed once set here, so every handler sees the same value.
        /// </summary>
        public EventArgs(T data)
        {
            Data = data;
        }

        /// <summary>
        /// The data that contains the event.
        /// </summary>
        public T Data { get; private set; }
    }
}

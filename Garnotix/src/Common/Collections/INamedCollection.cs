using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Garnotix.Common.Collections
{
    /// <summary>
    /// A list of named items that can be looked up by name.
    /// </summary>
    public interface INamedCollection<T> : IList<T> where T : class, INamedItem
    {
        Collection<string> Names { get; }

        bool IsUnique { get; }

        T this[string name] { get; }
    }
}

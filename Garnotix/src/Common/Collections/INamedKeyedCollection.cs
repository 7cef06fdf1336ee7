namespace Garnotix.Common.Collections
{
    /// <summary>
    /// A list of named items that can be looked up by name or by key.
    /// </summary>
    public interface INamedKeyedCollection<T, K> : INamedCollection<T>
        where T : class, INamedKeyedItem<K>
        where K : struct
    {
        T this[K key] { get; }
    }
}

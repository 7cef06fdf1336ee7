namespace Garnotix.Common.Collections
{
    /// <summary>
    /// An item that is found by its name or its key in a NamedKeyedCollection.
    /// </summary>
    public interface INamedKeyedItem<K> : INamedItem where K : struct
    {
        K Key { get; }
    }
}

namespace Garnotix.Common.Collections
{
    /// <summary>
    /// An item that is found by its name in a NamedCollection.
    /// </summary>
    public interface INamedItem
    {
        string Name { get; }
    }
}

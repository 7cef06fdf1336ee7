namespace Garnotix.Common.Collections
{
    /// <summary>
    /// What happened to the items of a CollectionChangedEventArgs.
    /// </summary>
    public enum CollectionChangedAction
    {
        Added,
        Removed
    }
}

namespace Garnotix.Common
{
    /// <summary>
    /// A handler without parameters and without a return value.
    /// </summary>
    public delegate void AnonymousEventHandler();
}

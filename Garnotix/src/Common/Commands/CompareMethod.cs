namespace Garnotix.Common.Commands
{
    /// <summary>
    /// How CompareExpression compares the state with its value.
    /// </summary>
    public enum CompareMethod
    {
        Equals,
        Greater,
        Less
    }
}

namespace Garnotix.Common.Collections
{
    /// <summary>
    /// The bounds of a two dimensional matrix, whatever its element type.
    /// </summary>
    public interface IReadOnlyMatrix
    {
        int GetLength(int dimension);

        int GetLowerBound(int dimension);

        int GetUpperBound(int dimension);
    }
}

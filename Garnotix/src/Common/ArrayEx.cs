/*
 * Copies multidimensional arrays element by element through a converter into a new array of the
 * target element type with the same lengths and lower bounds. Two overloads keep the rank (2 and 4
 * dimensions). The other two append a trailing dimension of length 1 at lower bound 0, turning a
 * 2D array into 3D and a 3D one into 4D. Array.CreateInstance is used so non-zero lower bounds
 * carry over, and every loop runs from each lower to upper bound so source and destination share
 * the same indices.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Garnotix.Common
{
    [SuppressMessage("Microsoft.Naming", "CA1706:ShortAcronymsShouldBeUppercase")]
    public static class ArrayEx
    {
        [SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "Return")]
        [SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "0#")]
        public static D[,] ConvertAll<S, D>(S[,] source, Converter<S, D> converter)
        {
            // A null source gives a null result instead of an exception.
            if (source == null)
            {
                return null;
            }

            // Lengths and lower bounds are taken separately because a source with lower bound 1
            // and length 3 covers indices 1 to 3; giving dest the same bounds keeps dest[x, y]
            // valid for every source index.
            var length = new[] {source.GetLength(0), source.GetLength(1)};
            var lowerBounds = new[] {source.GetLowerBound(0), source.GetLowerBound(1)};
            // The cast holds because CreateInstance with two lengths builds a rank-2 array of D.
            var dest = (D[,]) Array.CreateInstance(typeof(D), length, lowerBounds);

            // GetUpperBound returns lower bound plus length minus 1, so the bounds are inclusive;
            // a dimension of length 0 runs no iterations and yields an empty array of the same
            // shape.
            for (int xIndex = source.GetLowerBound(0); xIndex <= source.GetUpperBound(0); xIndex++)
            {
                for (int yIndex = source.GetLowerBound(1); yIndex <= source.GetUpperBound(1); yIndex++)
                {
                    dest[xIndex, yIndex] = converter(source[xIndex, yIndex]);
                }
            }
            return dest;
        }

        [SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "0#")]
        [SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "Return")]
        public static D[,,,] ConvertAll<S, D>(S[,,,] source, Converter<S, D> converter)
        {
            if (source == null)
            {
                return null;
            }

            // Same scheme as the 2D overload, extended to four dimensions, with the last dimension
            // varying fastest in the innermost loop.
            var length = new[] {source.GetLength(0), source.GetLength(1), source.GetLength(2), source.GetLength(3)};
            var lowerBounds = new[]
                      {
                          source.GetLowerBound(0), source.GetLowerBound(1), source.GetLowerBound(2),
                          source.GetLowerBound(3)
                      };

            var dest = (D[,,,]) Array.CreateInstance(typeof(D), length, lowerBounds);

            for (int xIndex = source.GetLowerBound(0); xIndex <= source.GetUpperBound(0); xIndex++)
            {
                for (int yIndex = source.GetLowerBound(1); yIndex <= source.GetUpperBound(1); yIndex++)
                {
                    for (int zIndex = source.GetLowerBound(2); zIndex <= source.GetUpperBound(2); zIndex++)
                    {
                        for (int uIndex = source.GetLowerBound(3); uIndex <= source.GetUpperBound(3); uIndex++)
                        {
                            dest[xIndex, yIndex, zIndex, uIndex] = converter(source[xIndex, yIndex, zIndex, uIndex]);
                        }
                    }
                }
            }
            return dest;
        }

        [SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "0#")]
        [SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "Return")]
        public static D[,,] ConvertAll2D3D<S, D>(S[,] source, Converter<S, D> converter)
        {
            // Unlike ConvertAll, a null source is not turned into a null result; calling GetLength
            // on it throws. The added third dimension has length 1 and lower bound 0, so a 4x5
            // source becomes a 4x5x1 result.
            var length = new[] {source.GetLength(0), source.GetLength(1), 1};
            var lowerBounds = new[] {source.GetLowerBound(0), source.GetLowerBound(1), 0};

            var dest = (D[,,]) Array.CreateInstance(typeof(D), length, lowerBounds);

            for (int xIndex = source.GetLowerBound(0); xIndex <= source.GetUpperBound(0); xIndex++)
            {
                for (int yIndex = source.GetLowerBound(1); yIndex <= source.GetUpperBound(1); yIndex++)
                {
                    // Every element lands in the single slice at index 0 of the added dimension.
                    dest[xIndex, yIndex, 0] = converter(source[xIndex, yIndex]);
                }
            }
            return dest;
        }

        [SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "Return")]
        [SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "0#")]
        public static D[,,,] ConvertAll3D4D<S, D>(S[,,] source, Converter<S, D> converter)
        {
            // As in ConvertAll2D3D, a fourth dimension of length 1 at lower bound 0 is appended,
            // so a 2x3x4 source gives a 2x3x4x1 result read at [x, y, z, 0].
            var length = new[] {source.GetLength(0), source.GetLength(1), source.GetLength(2), 1};
            var lowerBounds = new[] {source.GetLowerBound(0), source.GetLowerBound(1), source.GetLowerBound(2), 0};

            var dest = (D[,,,]) Array.CreateInstance(typeof(D), length, lowerBounds);

            for (int xIndex = source.GetLowerBound(0); xIndex <= source.GetUpperBound(0); xIndex++)
            {
                for (int yIndex = source.GetLowerBound(1); yIndex <= source.GetUpperBound(1); yIndex++)
                {
                    for (int zIndex = source.GetLowerBound(2); zIndex <= source.GetUpperBound(2); zIndex++)
                    {
                        dest[xIndex, yIndex, zIndex, 0] = converter(source[xIndex, yIndex, zIndex]);
                    }
                }
            }
            return dest;
        }
    }
}

/*
 * A console demo of the Garnotix.Common library. It parses the first command-line argument, or
 * 1500 when none is given, then prints the results of a unit formatter and of a circle built from
 * three points.
 */
using System;
using Garnotix.Common;
using Garnotix.Common.Parser;

// Parses a measured value, formats values with their unit prefix and computes a circle.
internal static class Program
{
    private static void Main(string[] args)
    {
        var parser = new UnitTextParser { Input = args.Length > 0 ? args[0] : "1500" };
        parser.Parse(false);
        Console.WriteLine("parsed \"{0}\": {1} {2}", parser.Input, parser.ValueString, parser.Unit);

        var formatter = new MeasureFormatter(0.01M, 3, "{0:G13}", "s");
        formatter.DetermineExponent(0.0021, 0.0155);
        Console.WriteLine("0.0021 s and 0.0155 s: {0} and {1}", formatter.FormatValue(0.0021), formatter.FormatValue(0.0155));

        // Each of the three points lies 4 from the origin, so the circle through them has its
        // center at (0, 0) and a radius of 4.
        var circle = new CircleD2(new[] { new PointD2(4, 0), new PointD2(0, 4), new PointD2(-4, 0) });
        Console.WriteLine("circle through (4,0), (0,4), (-4,0): center ({0}, {1}), radius {2}, length {3:F4}",
            circle.Center.X, circle.Center.Y, circle.Radius, circle.Length);
    }
}

/*
 * Tests for the common library: plane shapes, complex numbers and rounding helpers, a measure
 * formatter and a unit text parser, a command line parser, command proxies with an undo/redo
 * history, named and notifying collections, event raising helpers, and crypto, font, reflection
 * and serialization services. Each test class builds its objects directly and checks results with
 * exact or tolerance-based assertions. Test parallelization is turned off for the whole assembly.
 * Several tests share static state: the command line parser instance, the static
 * SetValueCommand.Value, the font manager and, in the object model tests, the session singleton
 * and registry keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Garnotix.Common;
using Garnotix.Common.Collections;
using Garnotix.Common.Commands;
using Garnotix.Common.ExceptionHandling;
using Garnotix.Common.Parser;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garnotix.Tests
{
    /// <summary>
    /// Checks circles, lines, polygons and rectangles for their derived measures, their hit tests
    /// with a tolerance, and walking a given distance along the outline.
    /// </summary>
    public class GeometryTests
    {
        [Fact]
        public void CircleThroughThreePoints()
        {
            // Three points on the unit circle around the origin, so the fitted circle must have
            // center (0,0), radius 1 and length 2π.
            var circle = new CircleD2(new[] { new PointD2(1, 0), new PointD2(0, 1), new PointD2(-1, 0) });
            Assert.Equal(0, circle.Center.X, 9);
            Assert.Equal(0, circle.Center.Y, 9);
            Assert.Equal(1, circle.Radius, 9);
            Assert.Equal(2 * Math.PI, circle.Length, 9);
            // (0.5,0.5) is about 0.707 from the center, which is inside radius 1.
            Assert.True(circle.PointInside(new PointD2(0.5, 0.5)));
            // (0,-1.05) is 0.05 from the outline, within the tolerance 0.1. The center is 1 away
            // from the outline, so it does not count as on the line.
            Assert.True(circle.PointOnLine(new PointD2(0, -1.05), 0.1));
            Assert.False(circle.PointOnLine(new PointD2(0, 0), 0.1));
            // On the unit circle a walk of π/2 is a quarter turn, and it is expected to end at
            // (0,1), a quarter turn counterclockwise from (1,0).
            PointD2 quarter = circle.GetPointOnLine(Math.PI / 2).Value;
            Assert.Equal(0, quarter.X, 9);
            Assert.Equal(1, quarter.Y, 9);

            // Moving by (2,3) shifts the center to (2,3) and moves the first point from (1,0) to
            // (3,3).
            circle.MoveBy(new PointD2(2, 3));
            Assert.Equal(new PointD2(3, 3), circle.GetPoint(0));
            Assert.Equal(2, circle.Center.X, 9);
            // Setting the radius keeps the center. The first point is then 3 from (2,3), and the
            // length becomes 2π·3 = 6π.
            circle.Radius = 3;
            Assert.Equal(3, circle.GetPoint(0).Distance(new PointD2(2, 3)), 9);
            Assert.Equal(6 * Math.PI, circle.Length, 9);
        }

        [Fact]
        public void CollinearAndCoincidentPointsStillGiveACircle()
        {
            // When two of the points coincide, the expected circle takes the two distinct points
            // as a diameter: (0,0) and (2,0) give center (1,0) and radius 1.
            var twoSame = new CircleD2(new[] { new PointD2(0, 0), new PointD2(2, 0), new PointD2(2, 0) });
            Assert.Equal(new PointD2(1, 0), twoSame.Center);
            Assert.Equal(1, twoSame.Radius, 9);

            // Collinear points have no finite circle through them. The test only requires a radius
            // above 1000, not an exception.
            var collinear = new CircleD2(new[] { new PointD2(0, 0), new PointD2(1, 0), new PointD2(2, 0) });
            Assert.True(collinear.Radius > 1000);
            // Three identical points still construct a circle. With the radius set to 2, points
            // lie 2 from (1,1) and the length is 4π.
            var point = new CircleD2(new[] { new PointD2(1, 1), new PointD2(1, 1), new PointD2(1, 1) });
            point.Radius = 2;
            Assert.Equal(2, point.GetPoint(1).Distance(new PointD2(1, 1)), 9);
            Assert.Equal(4 * Math.PI, point.Length, 9);
            // An array of two points is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new CircleD2(new PointD2[2]));
        }

        [Fact]
        public void LineLengthOnLineAndWalk()
        {
            // A 3-4-5 segment from the origin to (3,4), so its length is exactly 5.
            var line = new LineD2(new[] { new PointD2(0, 0), new PointD2(3, 4) });
            Assert.Equal(5, line.Length);
            // (1.5,2.05) sits 0.05 above the line. The perpendicular distance is 0.05 times the
            // cosine of the slope angle (0.6), about 0.03, which is within 0.1. (6,8) lies on the
            // extended line but beyond the end point, so it is off the segment.
            Assert.True(line.PointOnLine(new PointD2(1.5, 2.05), 0.1));
            Assert.False(line.PointOnLine(new PointD2(6, 8), 0.1));
            // Walking 2.5, half of 5, reaches the midpoint (1.5,2). Walking 6 passes the end and
            // gives null.
            Assert.Equal(new PointD2(1.5, 2), line.GetPointOnLine(2.5).Value);
            Assert.Null(line.GetPointOnLine(6));
            // A segment encloses no area, so even a point on it is not inside.
            Assert.False(line.PointInside(new PointD2(1.5, 2)));
        }

        [Fact]
        public void PolygonWindingOnConcaveShape()
        {
            // A U shape: the notch between the arms is outside.
            var u = new PolygonD2(new[]
            {
                new PointD2(0, 0), new PointD2(3, 0), new PointD2(3, 3), new PointD2(2, 3),
                new PointD2(2, 1), new PointD2(1, 1), new PointD2(1, 3), new PointD2(0, 3)
            }, true);
            // (0.5,2) and (2.5,2) lie in the two arms and (1.5,0.5) lies in the base below the
            // notch. (1.5,2) lies in the notch, which spans x 1..2 and y 1..3. (4,1) is outside
            // the shape entirely.
            Assert.True(u.PointInside(new PointD2(0.5, 2)));
            Assert.True(u.PointInside(new PointD2(2.5, 2)));
            Assert.True(u.PointInside(new PointD2(1.5, 0.5)));
            Assert.False(u.PointInside(new PointD2(1.5, 2)));
            Assert.False(u.PointInside(new PointD2(4, 1)));
            // Closed perimeter with the edge from (0,3) back to (0,0): 3+3+1+2+1+2+1+3 = 16.
            Assert.Equal(16, u.Length);
            // (0,1.5) lies on the closing edge from (0,3) to (0,0).
            Assert.True(u.PointOnLine(new PointD2(0, 1.5), 0.01));

            // The same points as an open chain drop the closing edge. The length is 16-3 = 13,
            // nothing is inside, and (0,1.5) is no longer on the outline.
            var open = new PolygonD2(u.GetPoints(), false);
            Assert.False(open.PointInside(new PointD2(0.5, 2)));
            Assert.Equal(13, open.Length);
            Assert.False(open.PointOnLine(new PointD2(0, 1.5), 0.01));
        }

        [Fact]
        public void PolygonWalkAlong()
        {
            var square = new PolygonD2(new[] { new PointD2(0, 0), new PointD2(2, 0), new PointD2(2, 2), new PointD2(0, 2) }, true);
            // The square's perimeter is 8. A walk of 3 runs 2 along the bottom, then 1 up the
            // right side, to (2,1). A walk of 7 stops 1 short of closing, on the left side at
            // (0,1). A walk of 8 returns to the start (0,0).
            Assert.Equal(new PointD2(2, 1), square.GetPointOnLine(3).Value);
            Assert.Equal(new PointD2(0, 1), square.GetPointOnLine(7).Value);
            Assert.Equal(new PointD2(0, 0), square.GetPointOnLine(8).Value);
            // A negative distance is expected to give the start point (0,0).
            Assert.Equal(new PointD2(0, 0), square.GetPointOnLine(-1).Value);
            // The open chain has three edges and a length of 6. A walk of 6 ends at the last point
            // (0,2), and 7 is beyond the end, which gives null.
            var open = new PolygonD2(square.GetPoints(), false);
            Assert.Equal(new PointD2(0, 2), open.GetPointOnLine(6).Value);
            Assert.Null(open.GetPointOnLine(7));
        }

        [Fact]
        public void RectangleAndSize()
        {
            // The corners are passed maximum first, yet Minimum is still (0,0) and Center is
            // (5,5).
            var rectangle = new RectangleD2(new PointD2(10, 10), new PointD2(0, 0));
            Assert.Equal(new PointD2(0, 0), rectangle.Minimum);
            Assert.Equal(new PointD2(5, 5), rectangle.Center);
            // (10,5) lies on the right edge and counts as inside, so the boundary is included.
            Assert.True(rectangle.PointInside(new PointD2(10, 5)));
            // With tolerance 1, (5,0.5) is 0.5 from the bottom edge. The center is 5 from every
            // edge.
            Assert.True(rectangle.PointOnLine(new PointD2(5, 0.5), 1));
            Assert.False(rectangle.PointOnLine(new PointD2(5, 5), 1));
            // Setting Center moves the 10×10 rectangle without resizing it: center (7,5) gives
            // Maximum (12,10).
            rectangle.Center = new PointD2(7, 5);
            Assert.Equal(new PointD2(12, 10), rectangle.Maximum);
            // Walking along a rectangle's outline is not supported and throws.
            Assert.Throws<NotSupportedException>(() => rectangle.GetPointOnLine(1));
        }
    }

    public class NumberTests
    {
        [Fact]
        public void ComplexArithmeticAndPolarForm()
        {
            // (1+2i)(3+4i) = 3+4i+6i+8i² = -5+10i.
            var a = new Complex(1, 2);
            var b = new Complex(3, 4);
            Assert.Equal(new Complex(-5, 10), a * b);
            Assert.Equal(new Complex(4, 6), a + b);
            Assert.Equal(new Complex(-2, -2), a - b);
            // (1+2i)/(3+4i) = (1+2i)(3-4i)/25 = (11+2i)/25 = 0.44+0.08i.
            Complex q = a / b;
            Assert.Equal(0.44, q.Real, 12);
            Assert.Equal(0.08, q.Imaginary, 12);
            // |3+4i| = 5. Setting Abs to 10 scales both parts by 2 and keeps the angle, giving
            // 6+8i.
            Assert.Equal(5, b.Abs);
            b.Abs = 10;
            Assert.Equal(new Complex(6, 8), b);
            // Zero has no direction, so setting its Abs places it on the positive real axis as
            // 3+0i.
            var zero = new Complex();
            zero.Abs = 3;
            Assert.Equal(new Complex(3, 0), zero);
            var c = new Complex(2, 0);
            // Angle is in degrees: 90 turns 2+0i into 0+2i and keeps the magnitude 2.
            c.Angle = 90;
            Assert.Equal(0, c.Real, 12);
            Assert.Equal(2, c.Imaginary, 12);
            // A negative magnitude is refused.
            Assert.Throws<ArgumentException>(() => c.Abs = -1);
        }

        [Fact]
        public void MathExRoundPowerAndNorm()
        {
            // Rounds to the nearest multiple of the step: 1.26 with step 0.1 gives 1.3. -1.45 lies
            // midway between -1.4 and -1.5 and gives -1.5, away from zero.
            Assert.Equal(1.3M, MathEx.Round(1.26M, 0.1M));
            Assert.Equal(-1.5M, MathEx.Round(-1.45M, 0.1M));
            // 1.3 is 0.05 from 1.25 and 0.2 from 1.5, so with step 0.25 it rounds to 1.25. A
            // negative step throws.
            Assert.Equal(1.25, MathEx.Round(1.3, 0.25));
            Assert.Throws<ArgumentException>(() => MathEx.Round(1.0, -1.0));
            // Decimal power with an integer exponent: 2^-3 = 0.125 and 2^10 = 1024.
            Assert.Equal(0.125M, MathEx.Pow(2M, -3));
            Assert.Equal(1024M, MathEx.Pow(2M, 10));
            // Gives the largest power of ten not above the value: 512 gives 100, and 0.05 gives
            // 0.01 for both decimal and double.
            Assert.Equal(100M, MathEx.GetPowerOfTen(512M));
            Assert.Equal(0.01M, MathEx.GetPowerOfTen(0.05M));
            Assert.Equal(0.01, MathEx.GetPowerOfTen(0.05), 12);
            // sqrt(3²+(-4)²) = 5, so the sign plays no part.
            Assert.Equal(5, MathEx.EuclideanNorm(3, -4), 12);
            // Squaring 3e300 would exceed the double range, yet the expected norm is 5e300, so the
            // computation must avoid the overflow.
            Assert.Equal(5, MathEx.EuclideanNorm(3e300, 4e300) / 1e300, 12);
            // An infinite component gives positive infinity whatever its sign.
            Assert.Equal(double.PositiveInfinity, MathEx.EuclideanNorm(double.NegativeInfinity, 1));
        }

        [Fact]
        public void MovingAverageKeepsTheLastValues()
        {
            // Window of 3. Before any value the average is 0. After four values only the last
            // three, 5.1, 4.2 and 8.1, count, and 3.3 has dropped out.
            var average = new MovingAverage(3);
            Assert.Equal(0, average.Value);
            foreach (double value in new[] { 3.3, 5.1, 4.2, 8.1 })
                average.Add(value);
            Assert.Equal((5.1 + 4.2 + 8.1) / 3, average.Value, 12);
        }
    }

    public class FormatterAndParserTests
    {
        [Fact]
        public void MeasureFormatterFindsTheBestExponent()
        {
            var formatter = new MeasureFormatter(0.01M, 3, "{0:G13}", "m");
            int changes = 0;
            formatter.FormatterChanged += (s, e) => changes++;
            // For the range 1500 to 2500 the formatter picks exponent 3 with prefix k, so ToString
            // shows 2.5km. FormatValue divides by 10³ and RevertValue multiplies back, 1.5 to
            // 1500. FormatterChanged has fired once across these calls.
            formatter.DetermineExponent(1500.0, 2500.0);
            Assert.Equal(3, formatter.Exponent);
            Assert.Equal("k", formatter.UnitPrefix);
            Assert.Equal("2.5km", formatter.ToString());
            Assert.Equal("1.5km", formatter.FormatValue(1500.0));
            Assert.Equal(1500M, formatter.RevertValue(1.5M));
            Assert.Equal(1, changes);

            // SetValue(0.0025) moves to exponent -3, the milli prefix, so prefix plus unit reads
            // mm.
            formatter.SetValue(0.0025);
            Assert.Equal(-3, formatter.Exponent);
            Assert.Equal("mm", formatter.UnitAndPrefix);

            // Without a unit, the exponent 3 for 25000 is written as the suffix e3 instead of a
            // prefix letter.
            var unitless = new MeasureFormatter(0.01M, 3);
            unitless.SetValue(25000.0);
            Assert.Equal("e3", unitless.UnitPrefix);
            // This combination of constructor arguments is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new MeasureFormatter(50M, 1));
        }

        [Fact]
        public void MeasureFormatterThroughINumberFormatter()
        {
            INumberFormatter formatter = new MeasureFormatter(0.01M, 3, "{0:G13}", "s");
            ((MeasureFormatter)formatter).SetValue(0.002);
            Assert.Equal("ms", formatter.Suffix);
            Assert.Equal("1.5", formatter.Format(0.0015));
            Assert.Equal(1.5, formatter.Convert(0.0015), 12);
            Assert.Equal(0.0015, formatter.Revert("1.5"), 12);
            Assert.Throws<InvalidOperationException>(() => formatter.Revert("abc"));

            // The copy constructor carries over the exponent and the value set before, so the copy
            // prints 2ms.
            var copy = new MeasureFormatter((MeasureFormatter)formatter);
            Assert.Equal("2ms", copy.ToString());
        }

        [Fact]
        public void UnitTextParserReadsValueAndPrefix()
        {
            // The default unit is m. A prefix letter after the number completes the unit, so "2.5
            // k" reads as 2.5 km.
            var parser = new UnitTextParser();
            parser.Input = "2.5 k";
            parser.Parse(false);
            Assert.Equal(2.5M, parser.Value);
            Assert.Equal("km", parser.Unit);

            // The letter m is taken as the milli prefix: 1500 mm is rescaled to 1.5 m, and 25 mm
            // on the next input becomes 2.5 cm.
            parser.Input = "1500 m";
            parser.Parse(false);
            Assert.Equal("1.5", parser.ValueString);
            Assert.Equal("m", parser.Unit);

            parser.Input = "25m";
            parser.Parse(false);
            Assert.Equal(2.5M, parser.Value);
            Assert.Equal("cm", parser.Unit);

            // 5000 with the tera prefix is kept as 5000 Tm.
            parser.Input = "5000 T";
            parser.Parse(false);
            Assert.Equal(5000M, parser.Value);
            Assert.Equal("Tm", parser.Unit);

            // After ResetUnit, Parse(true) accepts a negative value in exponent form: -2e3 m
            // becomes -2 km.
            parser.Input = "-2e3";
            parser.ResetUnit();
            parser.Parse(true);
            Assert.Equal(-2M, parser.Value);
            Assert.Equal("km", parser.Unit);

            // With seconds as the default unit, the prefix is folded into the value: "2 k" gives
            // 2000 s. A bare number keeps the unit s.
            var seconds = new UnitTextParser { DefaultIsoUnit = IsoUnit.s, Input = "2 k" };
            seconds.Parse(false);
            Assert.Equal(2000M, seconds.Value);
            Assert.Equal("s", seconds.Unit);
            seconds.Input = "1.5";
            seconds.Parse(false);
            Assert.Equal("s", seconds.Unit);

            // A percent parse gives unit %. With IsoUnit.None, the unit stays empty.
            var percent = new UnitTextParser { DefaultIsoUnit = IsoUnit.PerCent, Input = "20" };
            percent.Parse(false);
            Assert.Equal(20M, percent.Value);
            Assert.Equal("%", percent.Unit);

            var none = new UnitTextParser { DefaultIsoUnit = IsoUnit.None, Input = "1500" };
            none.Parse(false);
            Assert.Equal(string.Empty, none.Unit);
        }

        /// <summary>
        /// Each row gives a default unit, an input and the exact message Parse(false) must throw.
        /// It covers a negative number, text, extra words, a foreign unit, a percent above 100, and
        /// a prefix when no unit is allowed.
        /// </summary>
        [Theory]
        [InlineData(IsoUnit.m, "-5", "No negative numbers allowed.")]
        [InlineData(IsoUnit.m, "abc", "Wrong input. Please insert number and unit.")]
        [InlineData(IsoUnit.m, "12 k x", "Wrong input. Please insert number and unit.")]
        [InlineData(IsoUnit.m, "12 x", "Required unit is m or resp. its well known prefix, e.g. milli-m, mili-m, mm, etc.")]
        [InlineData(IsoUnit.PerCent, "150", "Required input is a number between 0 and 100, optionally followed by % without blank in between.")]
        [InlineData(IsoUnit.None, "5 k", "Wrong input. Please insert number and unit.")]
        public void UnitTextParserRefusesWrongInput(IsoUnit unit, string input, string message)
        {
            var parser = new UnitTextParser { DefaultIsoUnit = unit, Input = input };
            Assert.Equal(message, Assert.Throws<ArgumentException>(() => parser.Parse(false)).Message);
        }

        /// <summary>
        /// Receives parsed arguments by property name. The test shows lower-case argument names
        /// reaching these properties and an enum set from its name.
        /// </summary>
        public class Target
        {
            public int Count { get; set; }
            public bool Verbose { get; set; }
            public string Name { get; set; }
            public double Factor { get; set; }
            public DayOfWeek Day { get; set; }
        }

        [Fact]
        public void CommandLineParserAssignsArguments()
        {
            // A relative name: on this platform an absolute path starts like an argument ("/tmp").
            string file = "commandline-test.txt";
            // The file must exist to be taken as a file name. missing.txt does not exist and does
            // not appear in FileNames.
            File.WriteAllText(file, "");
            try
            {
                var target = new Target();
                // Arguments may start with -, / or -- and use : or = before the value. Surrounding
                // quotes are removed, and a repeated argument keeps its last value (count 6). An
                // argument with no matching property stays in Arguments under its name.
                CommandLineParser.Instance.AssignPropertiesWithArguments(
                    new[] { "-count:5", "/verbose", "--name=\"some text\"", "-factor=2.5", "-unknown:1", file, "missing.txt", "-count:6", "-day:Friday" }, target);
                Assert.Equal(6, target.Count);
                Assert.Equal(DayOfWeek.Friday, target.Day);
                Assert.True(target.Verbose);
                Assert.Equal("some text", target.Name);
                Assert.Equal(2.5, target.Factor);
                // FileNames holds the full path of each existing file given.
                Assert.Equal(new[] { Path.GetFullPath(file) }, CommandLineParser.Instance.FileNames);
                Assert.Equal("1", CommandLineParser.Instance.Arguments["unknown"]);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    public class CommandTests
    {
        /// <summary>
        /// A state expression that mirrors a boolean state and gives the disabled reason "no
        /// rights". Each change of the state calls OnResultChanged, which tells listeners of the
        /// expression about the change.
        /// </summary>
        private sealed class ReasonExpression : StateExpression
        {
            private readonly PolyState<bool> m_state;
            public ReasonExpression(PolyState<bool> state)
            {
                m_state = state;
                state.StateChanged += (s, e) => OnResultChanged();
            }
            public override bool Result { get { return m_state.State; } }
            public override string DisabledReason { get { return "no rights"; } }
        }

        /// <summary>
        /// An undoable command that sets the static Value. Executing stores the previous value in
        /// m_old. CloneUndoRedoData hands m_old out and ApplyUndoRedoData writes it back, so each
        /// history entry can undo to its own old value.
        /// </summary>
        private sealed class SetValueCommand : PolyCommandUndoRedo
        {
            /// <summary>
            /// Static and shared by every instance, so tests reset it before use.
            /// </summary>
            public static int Value;
            private readonly int m_value;
            private int m_old;
            public SetValueCommand(PolyCommandHistoryManager manager, int value)
                : base(manager, 1, "Set " + value) { m_value = value; }
            public SetValueCommand(PolyCommandHistoryManager manager, int value, StateExpression enabled)
                : base(manager, enabled, 1, "Set " + value) { m_value = value; }
            protected override void ApplyUndoRedoData(object data) { m_old = (int)data; }
            protected override object CloneUndoRedoData() { return m_old; }
            protected override void DoExecute(object sender, EventArgs e) { m_old = Value; Value = m_value; }
            protected override void DoUndo() { Value = m_old; }
            protected override void DoRedo() { Value = m_value; }
        }

        [Fact]
        public void ProxyFollowsItsStateAndCarriesTheDisabledReason()
        {
            var rights = new PolyState<bool>(true);
            var level = new PolyState<int>(5);
            // The proxy is enabled while rights is true and level is above 3. It is checked while
            // level is below 10.
            var proxy = new PolyCommandProxy(1, new AndExpression(new ReasonExpression(rights),
                new CompareExpression<int>(level, 3, CompareMethod.Greater)),
                new CompareExpression<int>(level, 10, CompareMethod.Less));
            int runs = 0;
            // With level 5 both conditions hold, so the action runs once and the proxy is checked.
            proxy.Execute(() => runs++);
            Assert.Equal(1, runs);
            Assert.True(proxy.Checked);

            // Level 12 fails the checked condition only. Turning rights off then disables the
            // proxy.
            level.State = 12;
            Assert.False(proxy.Checked);
            rights.State = false;
            Assert.False(proxy.Enabled);
            // A disabled proxy throws instead of running the action. The exception carries the
            // reason from the failing ReasonExpression, and runs stays 1.
            var e = Assert.Throws<PolyCommandDisabledException>(() => proxy.Execute(() => runs++));
            Assert.Equal("no rights", e.DisabledReason);
            Assert.Equal(1, runs);

            // A proxy given one expression follows that state live.
            var simple = new PolyCommandProxy(2, rights);
            Assert.False(simple.Enabled);
            rights.State = true;
            Assert.True(simple.Enabled);
        }

        [Fact]
        public void UndoRedoMovesCommandsBetweenTheStacks()
        {
            var manager = new PolyCommandHistoryManager();
            SetValueCommand.Value = 0;
            int undoChanges = 0;
            manager.UndoEnabledChanged += (s, e) => undoChanges++;
            // Each command records the old value as it executes. UndoEnabledChanged fires only
            // once, when the first command makes undo possible.
            new SetValueCommand(manager, 1).Execute();
            new SetValueCommand(manager, 2).Execute();
            Assert.Equal(2, SetValueCommand.Value);
            // Names come newest first, capped at the given count.
            Assert.Equal(new[] { "Set 2", "Set 1" }, manager.GetUndoCommandNames(5));
            Assert.Equal(1, undoChanges);

            // Each undo moves the top command to the redo stack. Undoing Set 2 restores 1, undoing
            // Set 1 restores 0 and empties the undo stack, and redo applies Set 1 again.
            manager.Undo();
            Assert.Equal(1, SetValueCommand.Value);
            Assert.Equal(new[] { "Set 2" }, manager.GetRedoCommandNames(5));
            manager.Undo();
            Assert.Equal(0, SetValueCommand.Value);
            Assert.False(manager.UndoEnabled);
            manager.Redo();
            Assert.Equal(1, SetValueCommand.Value);
            Assert.True(manager.RedoEnabled);

            // A new command clears the redo stack, so Set 2 is gone and Redo throws
            // InvalidOperationException.
            new SetValueCommand(manager, 3).Execute();
            Assert.False(manager.RedoEnabled);
            Assert.Equal(new[] { "Set 3" }, manager.GetUndoCommandNames(1));
            Assert.Throws<InvalidOperationException>(() => manager.Redo());

            // Only the stack tops are watched; after each move the new top reports its state.
            var history = new PolyCommandHistoryManager();
            var first = new PolyState<bool>(true);
            var second = new PolyState<bool>(true);
            var events = new List<string>();
            history.UndoEnabledChanged += (s, e) => events.Add("undo");
            history.RedoEnabledChanged += (s, e) => events.Add("redo");
            // Set 4 and Set 5 depend on separate states. After undo, redo and undo, Set 4 is the
            // undo top and Set 5 the redo top.
            new SetValueCommand(history, 4, new ReasonExpression(first)).Execute();
            new SetValueCommand(history, 5, new ReasonExpression(second)).Execute();
            history.Undo();
            history.Redo();
            history.Undo();
            events.Clear();
            // Disabling Set 4, the undo top, raises only the undo event.
            first.State = false;
            Assert.Equal(new[] { "undo" }, events);
            first.State = true;
            // Undo then redo of Set 4 leave Set 4 on the undo stack and Set 5 on top of the redo
            // stack.
            history.Undo();
            history.Redo();
            events.Clear();
            // Disabling Set 5, the redo top, raises only the redo event.
            second.State = false;
            Assert.Equal(new[] { "redo" }, events);
            // With Set 4 disabled, undo is off. Set 6 becomes an enabled undo top and raises one
            // undo event. Clearing the redo stack raises nothing, because its disabled top had
            // already made redo unavailable.
            first.State = false;
            events.Clear();
            new SetValueCommand(history, 6).Execute();
            Assert.Equal(new[] { "undo" }, events);
        }
    }

    public class CollectionTests
    {
        /// <summary>
        /// A keyed, named item that reports a rename through PropertyChanged and records that it
        /// was disposed.
        /// </summary>
        private sealed class Item : INamedKeyedItem<int>, INotifyPropertyChanged, IDisposable
        {
            public Item(string name, int key) { Name = name; Key = key; }
            public string Name { get; set; }
            public int Key { get; set; }
            public bool Disposed { get; private set; }
            public event PropertyChangedEventHandler PropertyChanged;
            public void Rename(string name) { Name = name; EventServices.Raise(PropertyChanged, this, "Name"); }
            public void Dispose() { Disposed = true; }
        }

        [Fact]
        public void NamedCollectionsLookUpAndCheckUniqueness()
        {
            // Lookup by key and lookup by name return the same item. A missing key or name gives
            // null instead of throwing.
            var items = new NamedKeyedCollection<Item, int> { new Item("a", 1), new Item("b", 2) };
            Assert.Same(items[2], items["b"]);
            Assert.Null(items["c"]);
            Assert.Null(items[7]);
            // Uniqueness covers both keys and names. A second key 2 breaks it, re-keying to 3
            // restores it, and a second name "a" breaks it again.
            Assert.True(items.IsUnique);
            items.Add(new Item("c", 2));
            Assert.False(items.IsUnique);
            items[2].Key = 3;
            Assert.True(items.IsUnique);
            items.Add(new Item("a", 4));
            Assert.False(items.IsUnique);

            // ConvertAll maps every item into a new collection. Keys 1,3,2,4 become 10,30,20,40,
            // so key 30 finds "B".
            INamedKeyedCollection<Item, int> converted = items.ConvertAll(i => new Item(i.Name.ToUpperInvariant(), i.Key * 10));
            Assert.Equal(4, converted.Count);
            Assert.Equal("B", converted[30].Name);
            // Names keeps the item order, duplicates included, so the converted names are not
            // unique.
            INamedCollection<Item> named = new NamedCollection<Item>(items).ConvertAll(i => new Item(i.Name + "!", 0));
            Assert.Equal(new[] { "a!", "b!", "c!", "a!" }, named.Names);
            Assert.False(named.IsUnique);
        }

        [Fact]
        public void NotifyCollectionsReportChanges()
        {
            var items = new NotifyPropertyChangedCollection<Item>();
            var actions = new List<string>();
            var changed = new List<object>();
            // The handlers record each action with its item count, and each sender that reports a
            // property change.
            items.CollectionChanged += (s, e) => actions.Add(e.Action + ":" + e.Items.Count);
            items.ItemPropertyChanged += (s, e) => changed.Add(e.Sender);
            var first = new Item("a", 1);
            items.Add(first);
            items.Add(new Item("b", 2));
            // Replacing by index reports a removal, then an addition, each of one item.
            items[1] = new Item("c", 3);
            // A member's rename passes through ItemPropertyChanged. After RemoveAt the collection
            // no longer reports it, so the rename to "y" is not seen.
            first.Rename("x");
            items.RemoveAt(0);
            first.Rename("y");
            // Clear with one item left reports Removed:1.
            items.Clear();
            Assert.Equal(new[] { "Added:1", "Added:1", "Removed:1", "Added:1", "Removed:1", "Removed:1" }, actions);
            Assert.Equal(new object[] { first }, changed);
        }

        [Fact]
        public void FixedDisposableMatrixAndArrays()
        {
            var fixedItems = new FixedCollection<int>(3, 0);
            int events = 0;
            fixedItems.CollectionElementValueChanged += (s, e) => events++;
            // Three elements start at 0. SetValues writes from index 0 and leaves the rest, giving
            // 0,5,0, and here raises the value-changed event once.
            fixedItems.SetValues(new[] { 0, 5 });
            Assert.Equal(new[] { 0, 5, 0 }, fixedItems);
            Assert.Equal(1, events);
            // More values than elements are refused with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => fixedItems.SetValues(new[] { 1, 2, 3, 4 }));

            var item = new Item("a", 1);
            // Disposing the collection disposes its members, and the null member does not stop
            // this.
            using (new DisposableCollection<Item> { item, null })
            {
            }
            Assert.True(item.Disposed);

            // A 2×2 array with lower bound 1, so indices run 1..2 in each dimension.
            var data = (int[,])Array.CreateInstance(typeof(int), new[] { 2, 2 }, new[] { 1, 1 });
            data[2, 1] = 7;
            IReadOnlyMatrix matrix = new ReadOnlyMatrix<int>(data);
            Assert.Equal(1, matrix.GetLowerBound(0));
            Assert.Equal(2, matrix.GetUpperBound(1));
            // ToArray returns a separate array, so writing 8 into the copy leaves the matrix at 7.
            int[,] copy = ((ReadOnlyMatrix<int>)matrix).ToArray();
            copy[2, 1] = 8;
            Assert.Equal(7, ((ReadOnlyMatrix<int>)matrix)[2, 1]);
            // A matrix over null reports upper bound -1, as for an empty dimension.
            Assert.Equal(-1, new ReadOnlyMatrix<int>(null).GetUpperBound(0));

            // ConvertAll keeps the lower bounds. ConvertAll2D3D adds a third dimension whose index
            // 0 holds the values. A null array gives null.
            string[,] text = ArrayEx.ConvertAll(data, i => i.ToString());
            Assert.Equal("7", text[2, 1]);
            Assert.Equal(1, text.GetLowerBound(0));
            Assert.Equal("7", ArrayEx.ConvertAll2D3D(data, i => i.ToString())[2, 1, 0]);
            Assert.Null(ArrayEx.ConvertAll<int, string>((int[,])null, i => ""));
        }
    }

    public class EventTests
    {
        /// <summary>
        /// Records the managed thread on which its handler ran.
        /// </summary>
        private sealed class ThreadForm : Form
        {
            public int HandledOn;
            public void OnEvent(object sender, EventArgs e) { HandledOn = Thread.CurrentThread.ManagedThreadId; }
        }

        [Fact]
        public void EventServicesRaiseDirectParallelAndAsync()
        {
            var senders = new List<object>();
            EventHandler handler = (s, e) => { lock (senders) senders.Add(s); };
            handler += (s, e) => { lock (senders) senders.Add(e); };
            // Raise calls each handler of the delegate in order with the given sender and
            // arguments. A null delegate raises nothing and does not throw.
            EventServices.Raise(handler, "direct", EventArgs.Empty);
            Assert.Equal(new object[] { "direct", EventArgs.Empty }, senders);
            EventServices.Raise((EventHandler)null, this, EventArgs.Empty);

            senders.Clear();
            // RaiseInParallel has called every handler by the time it returns, 2 calls here. Then
            // 65 copies of the two-handler delegate add 130 calls, 132 in all. The lock keeps the
            // shared list consistent across threads.
            EventServices.RaiseInParallel(handler, "parallel", EventArgs.Empty);
            Assert.Equal(2, senders.Count);
            EventHandler many = null;
            for (int i = 0; i < 65; i++)
                many += handler;
            EventServices.RaiseInParallel(many, "many", EventArgs.Empty);
            Assert.Equal(132, senders.Count);

            // RaiseAsync may return before the handlers run, so the countdown waits up to five
            // seconds for both of them.
            var done = new CountdownEvent(2);
            EventServices.RaiseAsync((EventHandler)((s, e) => done.Signal()) + ((s, e) => done.Signal()), this, EventArgs.Empty);
            Assert.True(done.Wait(5000));

            var thrown = new InvalidOperationException("handler");
            // RaiseDelegate lets the handler's own exception object through, not a wrapper.
            Assert.Same(thrown, Assert.Throws<InvalidOperationException>(
                () => EventServices.RaiseDelegate((EventHandler)((s, e) => { throw thrown; }), this, EventArgs.Empty)));
        }

        [Fact]
        public void EventServicesMarshalToTheControlsThread()
        {
            using (var form = new ThreadForm())
            {
                // Reading Handle creates the window on this thread. The other thread's Raise is
                // then marshalled to it, and the loop pumps messages so the marshalled call can
                // run before the check.
                IntPtr handle = form.Handle;
                var raising = new Thread(() => EventServices.Raise(new EventHandler(form.OnEvent), this, EventArgs.Empty));
                raising.Start();
                while (raising.IsAlive)
                    System.Windows.Forms.Application.DoEvents();
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, form.HandledOn);
            }
        }

        [Fact]
        public void CheckPropertyAndAnonymousHandlers()
        {
            // The name must match, but an empty property name matches any. A null sender with null
            // arguments passes, while a null sender with real arguments throws.
            Assert.True(EventServices.CheckProperty(this, new PropertyChangedEventArgs("A"), "A"));
            Assert.False(EventServices.CheckProperty(this, new PropertyChangedEventArgs("A"), "B"));
            Assert.True(EventServices.CheckProperty(this, new PropertyChangedEventArgs(""), "B"));
            Assert.True(EventServices.CheckProperty(null, null, "B"));
            Assert.Throws<ArgumentNullException>(() => EventServices.CheckProperty(null, new PropertyChangedEventArgs("A"), "A"));
            // Naming a property that this type lacks throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => EventServices.VerifyPropertyOnTargetType(this, "Missing"));

            var manager = new AnonymousEventHandlerManager();
            var runs = new List<string>();
            manager.Register("A", () => runs.Add("A"));
            manager.Register("B", () => runs.Add("B"));
            manager.Register("C", null);
            // A name runs only its handler, and an unknown name runs nothing. A null name runs all
            // handlers in the order they were registered and skips C's null handler, giving B, A,
            // B.
            manager.Execute(this, "B");
            manager.Execute(this, "Z");
            manager.Execute(this, null);
            Assert.Equal(new[] { "B", "A", "B" }, runs);
            // The indexer gives null for an unregistered name, and registering a name a second
            // time throws.
            Assert.Null(manager["Z"]);
            Assert.Throws<ArgumentException>(() => manager.Register("A", null));
        }
    }

    public class ServicesTests
    {
        [Serializable]
        private sealed class Settings : UISettings
        {
            private int m_size;
            public int Size { get { return m_size; } set { m_size = value; OnPropertyChanged("Size"); } }
            public string Text { get; set; }
            public int this[int index] { get { return m_size + index; } set { } }
            public override void CopyFrom(UISettings other) { PolyReflection.CopyValueTypeProperties(other, this); }
        }

        /// <summary>
        /// Serializes to memory with BinaryFormatter and reads back a new object, to check what
        /// survives serialization.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        [Fact]
        public void CryptoServicesRoundTrip()
        {
            // A new key and IV encrypt the text to bytes unlike its UTF-8 form, and the same pair
            // decrypts it back.
            byte[] key = CryptoServices.GetNewKey();
            byte[] iv = CryptoServices.GetNewIV();
            byte[] secret = CryptoServices.Encrypt("diagnostic data", key, iv);
            Assert.NotEqual("diagnostic data", System.Text.Encoding.UTF8.GetString(secret));
            Assert.Equal("diagnostic data", CryptoServices.Decrypt(secret, key, iv));
        }

        [Fact]
        public void FontManagerSharesAndReleasesFonts()
        {
            // Fonts of the same family and size are shared, while another size gives another font.
            // Release returns the count of remaining users, 1 then 0. A third release throws, and
            // a later request builds a new font.
            Font first = FontManager.CreateFont(FontFamily.GenericSansSerif, 11.5f);
            Font second = FontManager.CreateFont(FontFamily.GenericSansSerif, 11.5f);
            Assert.Same(first, second);
            Assert.NotSame(first, FontManager.CreateFont(FontFamily.GenericSansSerif, 12.5f));
            Assert.Equal(1, FontManager.Instance.Release(second));
            Assert.Equal(0, FontManager.Instance.Release(first));
            Assert.Throws<ArgumentException>(() => FontManager.Instance.Release(first));
            Assert.NotSame(first, FontManager.CreateFont(FontFamily.GenericSansSerif, 11.5f));
        }

        [Fact]
        public void ReflectionCopiesAndSerializationRoundTrips()
        {
            var from = new Settings { Size = 3, Text = "a" };
            var to = new Settings();
            var changed = new List<string>();
            to.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // The copy raises PropertyChanged on the target only for Size, whose setter raises it.
            // The string Text is copied as well.
            to.CopyFrom(from);
            Assert.Equal(3, to.Size);
            Assert.Equal("a", to.Text);
            Assert.Equal(new[] { "Size" }, changed);
            // Copying fields between objects of different types throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => PolyReflection.CopyValueTypeFields(from, new MeasureFormatter(1M, 3)));

            Settings copy = RoundTrip(from);
            Assert.Equal(3, copy.Size);

            // HardwareException keeps its message and device through serialization, and without a
            // device it reports "unknown". PolyCommandDisabledException keeps its DisabledReason.
            HardwareException hardware = RoundTrip(new HardwareException("broken", "camera", new IOException("io")));
            Assert.Equal("camera", hardware.Device);
            Assert.Equal("broken", hardware.Message);
            Assert.Equal("unknown", RoundTrip(new HardwareException("x")).Device);
            PolyCommandDisabledException disabled = RoundTrip(new PolyCommandDisabledException("off", "no rights"));
            Assert.Equal("no rights", disabled.DisabledReason);
        }
    }
}

/*
 * Parses data-file values, written as numbers separated by spaces, into small structs. Each
 * constructor takes the text and fills its fields in the written order.
 */
using System;
using System.Globalization;

namespace Melkhior.Iso
{
    /// <summary>
    /// The values of the data files, each built from its numbers separated by spaces.
    /// </summary>
    internal static class ValueString
    {
        /// <summary>
        /// The text is split on single spaces. A doubled, leading or trailing space leaves an empty
        /// entry, which int.Parse rejects with FormatException. Numbers beyond those a struct reads
        /// are ignored, and too few throw IndexOutOfRangeException in the constructor.
        /// </summary>
        public static int[] Ints(string text) => Array.ConvertAll(text.Split(' '), int.Parse);

        /// <summary>
        /// Parsing uses the invariant culture, so "0.5" reads the same where the local decimal
        /// separator is a comma.
        /// </summary>
        public static float[] Floats(string text) => Array.ConvertAll(text.Split(' '), s => float.Parse(s, CultureInfo.InvariantCulture));
    }

    public struct Point2
    {
        public int X, Y;

        public Point2(string text)
        {
            var v = ValueString.Ints(text);
            X = v[0];
            Y = v[1];
        }
    }

    public struct Point3
    {
        public int X, Y, Z;

        public Point3(string text)
        {
            var v = ValueString.Ints(text);
            X = v[0];
            Y = v[1];
            Z = v[2];
        }
    }

    public struct Size2
    {
        public int Width, Height;

        public Size2(string text)
        {
            var v = ValueString.Ints(text);
            Width = v[0];
            Height = v[1];
        }
    }

    public struct Size3
    {
        public int Width, Height, Depth;

        public Size3(string text)
        {
            var v = ValueString.Ints(text);
            Width = v[0];
            Height = v[1];
            Depth = v[2];
        }
    }

    /// <summary>
    /// Min and Max are taken in the written order and are neither swapped nor checked, so "7 3"
    /// gives Min 7 and Max 3.
    /// </summary>
    public struct Range
    {
        public int Min, Max;

        public Range(string text)
        {
            var v = ValueString.Ints(text);
            Min = v[0];
            Max = v[1];
        }
    }

    public struct RangeFloat
    {
        public float Min, Max;

        public RangeFloat(string text)
        {
            var v = ValueString.Floats(text);
            Min = v[0];
            Max = v[1];
        }
    }

    public struct RGB
    {
        public int R, G, B;

        public RGB(string text)
        {
            var v = ValueString.Ints(text);
            R = v[0];
            G = v[1];
            B = v[2];
        }
    }
}

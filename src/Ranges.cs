/*
 * Defines small value-type ranges (integer, float and 2D) that hold a lower and upper bound, built
 * from explicit bounds or from short number arrays. They can test membership, give a midpoint or
 * average, draw a random value through Utils.GetRandom, and be shifted or scaled by a float.
 * Because they are structs, assignment copies them, so SwapFromTo or a field write changes only
 * the copy it is called on.
 */
using Microsoft.Xna.Framework;
using System.Linq;

namespace SyreVel
{
    public struct IntRange
    {
        public int From, To;

        /// <summary>
        /// Reads at most the first two entries and truncates each toward zero: an empty array gives
        /// 0..0, {2.9f} gives From = To = 2, and entries after the second are ignored.
        /// </summary>
        public IntRange(float[] valueArray)
        {
            if (valueArray.Length > 0)
                From = (int)valueArray[0];
            else From = 0;
            if (valueArray.Length > 1)
                To = (int)valueArray[1];
            else To = From;
        }

        public IntRange(int[] valueArray)
        {
            if (valueArray.Length > 0)
                From = valueArray[0];
            else From = 0;
            if (valueArray.Length > 1)
                To = valueArray[1];
            else To = From;
        }

        /// <summary>
        /// Both bounds are inclusive, so 3..5 accepts 3, 4 and 5; a range whose From is above To
        /// accepts nothing until SwapFromTo reorders it.
        /// </summary>
        public bool IsInRange(int value)
        {
            return (value >= From && value <= To);
        }

        public bool IsZero { get { return From == 0 && To == 0; } }

        public IntRange(int fromTo)
        {
            From = fromTo;
            To = fromTo;
        }

        public IntRange(int from, int to)
        {
            From = from;
            To = to;
        }

        public void SwapFromTo()
        {
            int turnaround = To;
            To = From;
            From = turnaround;
        }

        /// <summary>
        /// Integer division truncates, so 3..8 gives 3 + 5 / 2 = 5.
        /// </summary>
        public int GetMidValue()
        {
            return From + (To - From) / 2;
        }

        public int GetRandom()
        {
            return Utils.GetRandom(From, To, false);
        }

        /// <summary>
        /// Each operator computes in float and then truncates each bound toward zero, e.g. (3, 7) *
        /// 0.5f gives (1, 3) and (3, 7) - 0.5f gives (2, 6).
        /// </summary>
        public static IntRange operator +(IntRange range, float value)
        {
            return new IntRange((int)(range.From + value), (int)(range.To + value));
        }

        public static IntRange operator -(IntRange range, float value)
        {
            return new IntRange((int)(range.From - value), (int)(range.To - value));
        }

        public static IntRange operator *(IntRange range, float value)
        {
            return new IntRange((int)(range.From * value), (int)(range.To * value));
        }

        public static IntRange operator /(IntRange range, float value)
        {
            return new IntRange((int)(range.From / value), (int)(range.To / value));
        }
    }

    public struct FloatRange
    {
        public float From, To;

        /// <summary>
        /// Same array rules as IntRange but without truncation: an empty array gives 0..0 and a
        /// single entry gives a zero-width range.
        /// </summary>
        public FloatRange(float[] valueArray)
        {
            if (valueArray.Length > 0)
                From = valueArray[0];
            else From = 0;
            if (valueArray.Length > 1)
                To = valueArray[1];
            else To = From;
        }

        public FloatRange(int[] valueArray)
        {
            if (valueArray.Length > 0)
                From = valueArray[0];
            else From = 0;
            if (valueArray.Length > 1)
                To = valueArray[1];
            else To = From;
        }

        public FloatRange(float from, float to)
        {
            From = from;
            To = to;
        }

        public FloatRange(FloatRange range)
        {
            From = range.From;
            To = range.To;
        }

        public FloatRange(float fromTo)
        {
            From = fromTo;
            To = fromTo;
        }

        public float GetRandom()
        {
            return Utils.GetRandom(this);
        }

        public float GetAverage()
        {
            return (From + To) / 2f;
        }

        public bool IsZero { get { return From == 0 && To == 0; } }

        /// <summary>
        /// Unlike IntRange.IsInRange, both bounds are exclusive here, so a zero-width range such as
        /// 2..2 contains no value, not even 2.
        /// </summary>
        public bool IsInRange(float value)
        {
            return value > From && value < To;
        }

        public static FloatRange operator +(FloatRange range, float value)
        {
            return new FloatRange(range.From + value, range.To + value);
        }

        public static FloatRange operator -(FloatRange range, float value)
        {
            return new FloatRange(range.From - value, range.To - value);
        }

        public static FloatRange operator *(FloatRange range, float value)
        {
            return new FloatRange(range.From * value, range.To * value);
        }

        public static FloatRange operator /(FloatRange range, float value)
        {
            return new FloatRange(range.From / value, range.To / value);
        }
    }

    public struct Vector2Range
    {
        public float FromX, ToX;
        public float FromY, ToY;

        /// <summary>
        /// The chained comparisons hold only when all four bounds are zero.
        /// </summary>
        public bool IsZero { get { return FromX == 0 && FromX == FromY && ToX == ToY && FromX == ToY; } }

        /// <summary>
        /// Parameters take both From values first and then both To values; the two-value
        /// constructor below relies on this order.
        /// </summary>
        public Vector2Range(float fromX, float fromY, float toX, float toY)
        {
            FromX = fromX;
            ToX = toX;
            FromY = fromY;
            ToY = toY;
        }

        /// <summary>
        /// Applies one from..to range to both axes, e.g. (0, 4) spans x and y from 0 to 4.
        /// </summary>
        public Vector2Range(float from, float to)
            : this(from, from, to, to)
        {
        }

        public Vector2Range(Vector2 from, Vector2 to)
        {
            FromX = from.X;
            ToX = to.X;
            FromY = from.Y;
            ToY = to.Y;
        }

        /// <summary>
        /// X and Y are drawn independently, so the result can be anywhere in the rectangle, not
        /// only on its diagonal.
        /// </summary>
        public Vector2 GetRandom()
        {
            return new Vector2(GetRandomX(), GetRandomY());
        }

        public Vector2 GetAverage()
        {
            return new Vector2((FromX + ToX) / 2f, (FromY + ToY) / 2f);
        }

        public float GetRandomX()
        {
            return Utils.GetRandom(FromX, ToX);
        }

        public float GetRandomY()
        {
            return Utils.GetRandom(FromY, ToY);
        }

        /// <summary>
        /// Scales all four bounds about the origin; this type has no + or - operators.
        /// </summary>
        public static Vector2Range operator *(Vector2Range range, float value)
        {
            return new Vector2Range(range.FromX * value, range.FromY * value, range.ToX * value, range.ToY * value);
        }

        public static Vector2Range operator /(Vector2Range range, float value)
        {
            return new Vector2Range(range.FromX / value, range.FromY / value, range.ToX / value, range.ToY / value);
        }
    }
}

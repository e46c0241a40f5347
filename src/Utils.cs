using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.Sound;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SyreVel
{
    /// <summary>
    /// Shared helpers. Angles in radians are measured clockwise from straight up (screen y points
    /// down), so angle a points along (sin a, -cos a); the *AngleToTarget and ClampAngle helpers
    /// work in degrees.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// '.' as the decimal separator, for numbers written into data files.
        /// </summary>
        public static readonly NumberFormatInfo FloatFI = NumberFormatInfo.InvariantInfo;

        // Whole numbers are shown in groups of three, e.g. 1234567 as "1 234 567".
        private static readonly NumberFormatInfo _groupFI = new NumberFormatInfo { NumberGroupSeparator = " ", NumberDecimalSeparator = "." };

        public const float DegToRadMult = MathHelper.Pi / 180f;

        #region Math

        public static float DegToRad(this float degrees)
        {
            return degrees * DegToRadMult;
        }

        public static float DegreeToRadian(float degrees)
        {
            return DegToRad(degrees);
        }

        public static float RadToDeg(this float radians)
        {
            return radians * (180f / MathHelper.Pi);
        }

        public static float Sin(float a)
        {
            return (float)Math.Sin(a);
        }

        public static float Cos(float a)
        {
            return (float)Math.Cos(a);
        }

        public static float Sqrt(float a)
        {
            return (float)Math.Sqrt(a);
        }

        public static Vector2 Abs(Vector2 v)
        {
            return new Vector2(Math.Abs(v.X), Math.Abs(v.Y));
        }

        public static int Clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static float Clamp(float value, IntRange range)
        {
            return Clamp(value, range.From, range.To);
        }

        public static Vector2 Clamp(Vector2 value, Vector2 min, Vector2 max)
        {
            return Vector2.Clamp(value, min, max);
        }

        /// <summary>
        /// Keeps an angle in degrees inside the arc that runs from range.From to range.To,
        /// clockwise (growing angle) or counter-clockwise. An angle outside goes to the nearer
        /// end, e.g. 100 with -90..90 clockwise gives 90.
        /// </summary>
        public static float ClampAngle(float angle, IntRange range, bool clockwise)
        {
            float from = clockwise ? range.From : range.To;
            float to = clockwise ? range.To : range.From;
            float width = WrapDegrees360(to - from);
            float offset = WrapDegrees360(angle - from);
            if (offset <= width)
                return angle;
            return offset - width < 360 - offset ? to : from;
        }

        // Wraps to 0..360.
        private static float WrapDegrees360(float degrees)
        {
            return ((degrees % 360) + 360) % 360;
        }

        /// <summary>
        /// Moves value toward target by at most step. Returns true once value equals target.
        /// </summary>
        public static bool ChangeValueToTarget(ref this float value, float target, float step)
        {
            if (Math.Abs(target - value) <= step)
            {
                value = target;
                return true;
            }
            value += value < target ? step : -step;
            return false;
        }

        public static bool ChangeValueToTarget(ref double value, double target, double step)
        {
            if (Math.Abs(target - value) <= step)
            {
                value = target;
                return true;
            }
            value += value < target ? step : -step;
            return false;
        }

        /// <summary>
        /// Moves value along the straight line to target by at most step units.
        /// </summary>
        public static bool ChangeValueToTarget(ref Vector2 value, Vector2 target, float step)
        {
            Vector2 delta = target - value;
            float length = delta.Length();
            if (length <= step)
            {
                value = target;
                return true;
            }
            value += delta * (step / length);
            return false;
        }

        /// <summary>
        /// The value is first shifted by offset (e.g. this frame's scroll), then moved toward
        /// target.
        /// </summary>
        public static bool ChangeValueToTarget(ref Vector2 value, Vector2 target, float step, Vector2 offset)
        {
            value += offset;
            return ChangeValueToTarget(ref value, target, step);
        }

        public static bool ChangeValueToTarget(ref Vector3 value, Vector3 target, float step)
        {
            Vector3 delta = target - value;
            float length = delta.Length();
            if (length <= step)
            {
                value = target;
                return true;
            }
            value += delta * (step / length);
            return false;
        }

        /// <summary>
        /// Turns an angle in degrees toward target by at most step, the short way round. Returns
        /// true once it equals target.
        /// </summary>
        public static bool ChangeAngleToTarget(ref this float angle, float target, float step)
        {
            return ChangeAngleToTarget(ref angle, target, step, WrapDegrees360(target - angle) > 180);
        }

        /// <summary>
        /// Turns an angle in degrees toward target in the given direction: back = true lowers the
        /// angle, false raises it. The angle wraps to -180..180 as it passes the back, e.g. 170
        /// raised by 20 gives -170.
        /// </summary>
        public static bool ChangeAngleToTarget(ref this float angle, float target, float step, bool back)
        {
            if (WrapDegrees360(back ? angle - target : target - angle) <= step)
            {
                angle = target;
                return true;
            }
            angle += back ? -step : step;
            if (angle > 180)
                angle -= 360;
            else if (angle <= -180)
                angle += 360;
            return false;
        }

        #endregion

        #region Vectors

        public static Vector2 GetVelocityVector2(float speed, float rotation)
        {
            return new Vector2((float)Math.Sin(rotation) * speed, -(float)Math.Cos(rotation) * speed);
        }

        /// <summary>
        /// The angle that GetVelocityVector2 turns into this vector's direction.
        /// </summary>
        public static float GetRotationFromZero(Vector2 v)
        {
            return (float)Math.Atan2(v.X, -v.Y);
        }

        /// <summary>
        /// The angle pointing from one position to the other, or defaultRotation when they are the
        /// same point.
        /// </summary>
        public static float GetRotationTo(Vector2 from, Vector2 to, float defaultRotation = 0)
        {
            return from == to ? defaultRotation : GetRotationFromZero(to - from);
        }

        public static Vector2 RotateVector2(Vector2 v, float rotation)
        {
            float sin = (float)Math.Sin(rotation);
            float cos = (float)Math.Cos(rotation);
            return new Vector2(v.X * cos - v.Y * sin, v.X * sin + v.Y * cos);
        }

        /// <summary>
        /// The point offset sideways from position, square to the heading rotation: a positive
        /// offset goes to the left of the heading, a negative one to the right.
        /// </summary>
        public static Vector2 GetParallelPoint(Vector2 position, float rotation, float offset)
        {
            return position - new Vector2((float)Math.Cos(rotation), (float)Math.Sin(rotation)) * offset;
        }

        public static float GetDistance(Vector2 a, Vector2 b)
        {
            return Vector2.Distance(a, b);
        }

        /// <summary>
        /// The distance from point to the nearest point of the segment lineStart..lineEnd.
        /// </summary>
        public static float GetMinimumDistance(Vector2 lineStart, Vector2 lineEnd, Vector2 point)
        {
            Vector2 line = lineEnd - lineStart;
            float lengthSq = line.LengthSquared();
            if (lengthSq == 0)
                return Vector2.Distance(point, lineStart);
            float t = MathHelper.Clamp(Vector2.Dot(point - lineStart, line) / lengthSq, 0, 1);
            return Vector2.Distance(point, lineStart + line * t);
        }

        /// <summary>
        /// True when point lies in the width x height rectangle centred on center.
        /// </summary>
        public static bool IsPointInFixedRect(Vector2 point, Vector2 center, int width, int height)
        {
            return Math.Abs(point.X - center.X) <= width / 2f && Math.Abs(point.Y - center.Y) <= height / 2f;
        }

        /// <summary>
        /// The rectangle's corners (top-left, top-right, bottom-right, bottom-left) scaled,
        /// rotated and moved by trans. The array comes from the Allocator and goes back with
        /// DeleteRectangleVertices.
        /// </summary>
        public static Vector2[] GetRectangleVertices(ref Rectangle rect, Transformation trans)
        {
            Vector2[] vertices = GameCore.Allocator.GetRectangleVertices();
            Matrix mat = Matrix.CreateScale(trans.Scale.X, trans.Scale.Y, 1f) * Matrix.CreateRotationZ(trans.Rotation) *
                Matrix.CreateTranslation(trans.Position.X, trans.Position.Y, 0f);
            vertices[0] = Vector2.Transform(new Vector2(rect.Left, rect.Top), mat);
            vertices[1] = Vector2.Transform(new Vector2(rect.Right, rect.Top), mat);
            vertices[2] = Vector2.Transform(new Vector2(rect.Right, rect.Bottom), mat);
            vertices[3] = Vector2.Transform(new Vector2(rect.Left, rect.Bottom), mat);
            return vertices;
        }

        /// <summary>
        /// Splits a 2D matrix into translation, rotation and scale; a mirrored matrix gets a
        /// negative Y scale.
        /// </summary>
        public static void DecomposeMatrix(ref Matrix matrix, out Vector2 translation, out float rotation, out Vector2 scale)
        {
            translation = new Vector2(matrix.M41, matrix.M42);
            rotation = (float)Math.Atan2(matrix.M12, matrix.M11);
            float determinant = matrix.M11 * matrix.M22 - matrix.M12 * matrix.M21;
            scale = new Vector2((float)Math.Sqrt(matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12),
                Math.Sign(determinant) * (float)Math.Sqrt(matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22));
        }

        /// <summary>
        /// One value gives (v, v); missing or empty gives zero.
        /// </summary>
        public static Vector2 GetVector2(float[] a)
        {
            if (a == null || a.Length == 0)
                return Vector2.Zero;
            return new Vector2(a[0], a.Length > 1 ? a[1] : a[0]);
        }

        public static Vector2 GetVector2(int[] a)
        {
            if (a == null || a.Length == 0)
                return Vector2.Zero;
            return new Vector2(a[0], a.Length > 1 ? a[1] : a[0]);
        }

        /// <summary>
        /// One value gives (v, v, v); a missing Z is 0.
        /// </summary>
        public static Vector3 GetVector3(float[] a)
        {
            if (a == null || a.Length == 0)
                return Vector3.Zero;
            if (a.Length == 1)
                return new Vector3(a[0]);
            return new Vector3(a[0], a[1], a.Length > 2 ? a[2] : 0);
        }

        public static void AddVertex(List<PolygonVertex> list, Vector2 position)
        {
            list.Add(GameCore.Allocator.GetPolygonVertex(position));
        }

        /// <summary>
        /// For a 2D array indexed [row, column], turned a quarter clockwise as drawn.
        /// </summary>
        public static int[,] RotateMatrixClockwise(int[,] m)
        {
            int rows = m.GetLength(0), cols = m.GetLength(1);
            int[,] result = new int[cols, rows];
            for (int r = 0; r < cols; r++)
                for (int c = 0; c < rows; c++)
                    result[r, c] = m[rows - 1 - c, r];
            return result;
        }

        public static int[,] RotateMatrixCounterClockwise(int[,] m)
        {
            int rows = m.GetLength(0), cols = m.GetLength(1);
            int[,] result = new int[cols, rows];
            for (int r = 0; r < cols; r++)
                for (int c = 0; c < rows; c++)
                    result[r, c] = m[c, cols - 1 - r];
            return result;
        }

        #endregion

        #region Random

        /// <summary>
        /// A whole number from 0 to max, both included.
        /// </summary>
        public static int GetRandom(int max)
        {
            return GetRandom(0, max);
        }

        /// <summary>
        /// A whole number between the bounds, which may come in either order. Both are included
        /// unless excludeMax is set, which leaves out the larger one.
        /// </summary>
        public static int GetRandom(int from, int to, bool excludeMax = false)
        {
            int min = Math.Min(from, to), max = Math.Max(from, to);
            return Random.Shared.Next(min, excludeMax && max > min ? max : max + 1);
        }

        public static float GetRandom(float from, float to)
        {
            return from + Random.Shared.NextSingle() * (to - from);
        }

        public static float GetRandom(FloatRange range)
        {
            return GetRandom(range.From, range.To);
        }

        public static int GetRandom(IntRange range)
        {
            return GetRandom(range.From, range.To, false);
        }

        public static Vector2 GetRandomVector2(float fromX, float fromY, float toX, float toY)
        {
            return new Vector2(GetRandom(fromX, toX), GetRandom(fromY, toY));
        }

        /// <summary>
        /// An empty or missing array gives defaultValue.
        /// </summary>
        public static T GetRandomItem<T>(this T[] array, T defaultValue = default)
        {
            return array.IsNullOrEmpty() ? defaultValue : array[Random.Shared.Next(array.Length)];
        }

        public static T GetRandomItem<T>(List<T> list)
        {
            return GetRandomListItem(list);
        }

        public static T GetRandomListItem<T>(List<T> list, T defaultValue = default)
        {
            return list.IsNullOrEmpty() ? defaultValue : list[Random.Shared.Next(list.Count)];
        }

        /// <summary>
        /// A new list of up to count different items of list in random order; count of zero or
        /// less gives an empty list.
        /// </summary>
        public static List<T> GetRandomItemList<T>(List<T> list, int count)
        {
            List<T> pool = new List<T>(list);
            List<T> result = new List<T>();
            while (result.Count < count && pool.Count > 0)
            {
                int i = Random.Shared.Next(pool.Count);
                result.Add(pool[i]);
                pool.RemoveAt(i);
            }
            return result;
        }

        #endregion

        #region Collections and strings

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static void AddList<T>(List<T> list, List<T> other)
        {
            if (other != null)
                list.AddRange(other);
        }

        /// <summary>
        /// Case-insensitive; null equals only null.
        /// </summary>
        public static bool Equals(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lower-cases only when the string has an upper-case letter, so lower-case strings (and
        /// null) come back as they are, with no new string.
        /// </summary>
        public static string ToLowerLazy(this string s)
        {
            if (s == null)
                return null;
            foreach (char c in s)
            {
                if (char.IsUpper(c))
                    return s.ToLowerInvariant();
            }
            return s;
        }

        /// <summary>
        /// "1", "true", "on" and "yes" (any case) are true; anything else is false.
        /// </summary>
        public static bool ParseBool(string s)
        {
            s = s?.Trim();
            return s == "1" || Equals(s, "true") || Equals(s, "on") || Equals(s, "yes");
        }

        /// <summary>
        /// Parses with '.' as the decimal separator; text that is not a number gives defaultValue.
        /// </summary>
        public static float StringToFloat(string s, float defaultValue)
        {
            float result;
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Comma-separated whole numbers; an item that is not a number counts as 0, as in
        /// IniFile.GetIntArray. Null gives null.
        /// </summary>
        public static int[] GetIntArray(string s)
        {
            if (s == null)
                return null;
            string[] items = s.Split(',', StringSplitOptions.RemoveEmptyEntries);
            int[] result = new int[items.Length];
            for (int i = 0; i < items.Length; i++)
                int.TryParse(items[i], out result[i]);
            return result;
        }

        /// <summary>
        /// Succeeds when s holds from minCount to maxCount comma-separated numbers; otherwise the
        /// result is null.
        /// </summary>
        public static bool TryGetIntArray(string s, int minCount, int maxCount, out int[] result)
        {
            result = GetIntArray(s);
            if (result == null || result.Length < minCount || result.Length > maxCount)
                result = null;
            return result != null;
        }

        public static bool TryGetFloatArray(string s, int minCount, int maxCount, out float[] result)
        {
            result = null;
            if (s == null)
                return false;
            string[] items = s.Split(',', StringSplitOptions.RemoveEmptyEntries);
            if (items.Length < minCount || items.Length > maxCount)
                return false;
            result = new float[items.Length];
            for (int i = 0; i < items.Length; i++)
                result[i] = StringToFloat(items[i], 0);
            return true;
        }

        public static string GetDotNetVersion()
        {
            return System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;
        }

        #endregion

        #region Formats

        /// <summary>
        /// Up to four decimals with '.', e.g. 0.25 as "0.25" and 1 as "1", for data files.
        /// </summary>
        public static string FormatFloat4(float value)
        {
            return value.ToString("0.####", FloatFI);
        }

        public static string FormatFloat2(float value)
        {
            return value.ToString("0.##", FloatFI);
        }

        public static string FormatDouble2(double value)
        {
            return value.ToString("0.##", FloatFI);
        }

        /// <summary>
        /// Always one decimal, e.g. 12 as "12.0".
        /// </summary>
        public static string FormatDecimal1(float value)
        {
            return value.ToString("0.0", FloatFI);
        }

        /// <summary>
        /// A whole number in groups of three, e.g. -1234567 as "-1 234 567".
        /// </summary>
        public static string FormatMoney(long value)
        {
            return value.ToString("#,0", _groupFI);
        }

        /// <summary>
        /// The price with the cash sign, in colour 9 when the player cannot afford it and colour 1
        /// otherwise.
        /// </summary>
        public static string FormatPrice(int price, bool isTooExpensive)
        {
            return (isTooExpensive ? "\\9" : "\\1") + "✐ " + FormatMoney(price);
        }

        /// <summary>
        /// Millions and billions are shortened to two decimals and M or B, e.g. 1234567 as
        /// "1.23M"; smaller values show in groups of three with up to two decimals, e.g. 1234.5
        /// as "1 234.5".
        /// </summary>
        public static string FormatBigNumber(double value)
        {
            double abs = Math.Abs(value);
            if (abs >= 1e9)
                return (value / 1e9).ToString("0.##", FloatFI) + "B";
            if (abs >= 1e6)
                return (value / 1e6).ToString("0.##", FloatFI) + "M";
            return value.ToString("#,0.##", _groupFI);
        }

        #endregion

        #region Colors and sound

        /// <summary>
        /// Scales R, G and B by factor and keeps alpha, e.g. for a darker edge of the same
        /// opacity.
        /// </summary>
        public static Color MultiplyColor(Color color, float factor)
        {
            return new Color((int)(color.R * factor), (int)(color.G * factor), (int)(color.B * factor), color.A);
        }

        /// <summary>
        /// The colour to draw with under premultiplied alpha: Additive scales RGB by alpha and
        /// zeroes alpha so the sprite adds onto the background; every other mode premultiplies.
        /// </summary>
        public static Color GetColorByBlendMode(Color color, BlendModeEnum blendMode)
        {
            if (blendMode == BlendModeEnum.Additive)
            {
                color *= color.A / 255f;
                color.A = 0;
                return color;
            }
            return Color.FromNonPremultiplied(color.R, color.G, color.B, color.A);
        }

        public static BlendState GetBlendState(BlendModeEnum blendMode)
        {
            return DataUtils.BlendMode2State(blendMode);
        }

        public static float GetExponentialVolume(this int normalVolume)
        {
            return SoundUtils.GetExponentialVolume(normalVolume);
        }

        public static float GetNormalVolume(this float exponentialVolume)
        {
            return SoundUtils.GetNormalVolume(exponentialVolume);
        }

        #endregion
    }
}

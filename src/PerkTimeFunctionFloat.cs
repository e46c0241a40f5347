/*
 * Linear ramps over time for a float, a Vector2 and an RGB colour. Each returns the start value
 * plus the delta scaled by (time - StartTime) / Duration. A zero Duration returns the start value
 * and so avoids dividing by zero. Time is not clamped, so values extrapolate before StartTime and
 * past the end.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace SyreVel
{
    public class TimeFunctionValue
    {
        public float StartTime;
        public float Duration;
    }

    public class TimeFunctionFloat : TimeFunctionValue
    {
        public float StartValue;
        public float DeltaValue;

        public List<TimeFunctionFloat> MyList;

        /// <summary>
        /// Start 10, delta 5, StartTime 2, Duration 4 and time 4 give 10 + 5 * 2 / 4 = 12.5.
        /// </summary>
        public float GetValue(float time)
        {
            if (Duration == 0) return StartValue;

            return StartValue + DeltaValue * (time - StartTime) / Duration;
        }

        /// <summary>
        /// MyList is not copied into the clone.
        /// </summary>
        public TimeFunctionFloat Clone()
        {
            return new TimeFunctionFloat() { StartTime = StartTime, StartValue = StartValue, Duration = Duration, DeltaValue = DeltaValue };
        }
    }

    public class TimeFunctionVector2 : TimeFunctionValue
    {
        public Vector2 StartValue;
        public Vector2 DeltaValue;

        public List<TimeFunctionVector2> MyList;

        public Vector2 GetValue(float time)
        {
            if (Duration == 0) return StartValue;

            return StartValue + DeltaValue * (time - StartTime) / Duration;
        }

        public TimeFunctionVector2 Clone()
        {
            return new TimeFunctionVector2() { StartTime = StartTime, StartValue = StartValue, Duration = Duration, DeltaValue = DeltaValue };
        }
    }

    public class TimeFunctionColor : TimeFunctionValue
    {
        public int StartR;
        public int StartG;
        public int StartB;
        public int DeltaR;
        public int DeltaG;
        public int DeltaB;

        public List<TimeFunctionColor> MyList;

        /// <summary>
        /// Each channel is computed in float and truncated to int, and the Color int constructor
        /// clamps each result to 0..255.
        /// </summary>
        public Color GetValue(float time)
        {
            if (Duration == 0)
                return new Color(StartR, StartG, StartB);

            return new Color((int)(StartR + DeltaR * (time - StartTime) / Duration),
                             (int)(StartG + DeltaG * (time - StartTime) / Duration),
                             (int)(StartB + DeltaB * (time - StartTime) / Duration));
        }

        public TimeFunctionColor Clone()
        {
            return new TimeFunctionColor() { StartTime = StartTime, StartR = StartR, StartG = StartG, StartB = StartB, Duration = Duration, DeltaR = DeltaR, DeltaG = DeltaG, DeltaB = DeltaB };
        }
    }
}

using System;

namespace Utilities
{
    /// <summary>
    /// Single-precision maths, so callers need no double casts.
    /// </summary>
    public static class FloatMath
    {
        public const float PI = (float)Math.PI;
        public const float ROOT2 = 1.41421356f;

        public static float Sin(float Angle)
        {
            return MathF.Sin(Angle);
        }

        public static float Cos(float Angle)
        {
            return MathF.Cos(Angle);
        }

        public static float Atan(float Value)
        {
            return MathF.Atan(Value);
        }

        public static float Sqrt(float Value)
        {
            return MathF.Sqrt(Value);
        }

        public static float Clamp(float Value, float Min, float Max)
        {
            return Value < Min ? Min : (Value > Max ? Max : Value);
        }

        /// <summary>
        /// A at 0, B at 1; T is not clamped.
        /// </summary>
        public static float Lerp(float A, float B, float T)
        {
            return A + (B - A) * T;
        }
    }
}

// Stand-in for the game's API (TaleWorlds.Library): plain, only what the module and the host's part use.
using System;

namespace TaleWorlds.Library
{
    public struct Vec2
    {
        public float X;
        public float Y;

        public Vec2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static bool operator ==(Vec2 a, Vec2 b) => a.X == b.X && a.Y == b.Y;

        public static bool operator !=(Vec2 a, Vec2 b) => !(a == b);

        public override bool Equals(object obj) => obj is Vec2 other && this == other;

        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode();
    }

    public static class MBMath
    {
        public static float ClampFloat(float value, float minValue, float maxValue) => Math.Max(minValue, Math.Min(maxValue, value));
    }

    public static class MBRandom
    {
        private static readonly Random _random = new Random();

        /// <summary>A real random draw from [min, max).</summary>
        public static float RandomFloatRanged(float min, float max) => min + (float)_random.NextDouble() * (max - min);
    }
}

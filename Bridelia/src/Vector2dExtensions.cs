using System;
using OpenTK;
using Interop;

namespace Bridelia
{
    /// <summary>
    /// Extension methods for Vector2d.
    /// </summary>
    public static class Vector2dExtensions
    {
        /// <summary>
        /// Used to calculate the angle between the two vectors,
        /// where a is the source vector, and b is the target vector.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static double AngleBetween(this Vector2d a, ref Vector2d b)
        {
            // Cross and dot scale together, so vector lengths do not affect the angle. For
            // example, a=(1,0) and b=(0,1) give 90. A zero vector yields 0.
            double cross = a.X * b.Y - a.Y * b.X;
            double dot = a.X * b.X + a.Y * b.Y;
            
            return MathHelper.RadiansToDegrees(Math.Atan2(cross, dot));
        }
    }
}

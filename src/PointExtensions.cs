using System;
using System.Drawing;

namespace LogicSim
{
    /// <summary>
    /// Geometry helpers on points.
    /// </summary>
    internal static class PointExtensions
    {
        /// <summary>
        /// Angle in radians of the line from <paramref name="p1"/> to <paramref name="p2"/>, as
        /// CircuitItem.GetAngle gives it.
        /// </summary>
        public static double angleFrom(this Point p1, Point p2)
        {
            return Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
        }
    }
}

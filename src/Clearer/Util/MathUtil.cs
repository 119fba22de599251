using System;

namespace Clearer.Util
{
    public class MathUtil
    {
        /// <summary>
        /// The value kept within min and max.
        /// </summary>
        public static double range(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(value, max));
        }
    }
}

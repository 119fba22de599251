using System;
using System.Windows;

namespace Clearer.Util
{
    public class CommonUtil
    {
        public static int calcAnimateYTime(UIElement element, double destY)
        {
            return CommonUtil.calcAnimateYTime(element, destY, 1);
        }

        /// <summary>
        /// Milliseconds for the element to travel from its TranslateY to destY: longer for a
        /// longer way, but not in proportion, so a far move is not slow; e.g. 80 px gives 134 ms
        /// and 800 px 424 ms. A factor below 1 makes it quicker.
        /// </summary>
        public static int calcAnimateYTime(UIElement element, double destY, double factor)
        {
            double distance = Math.Abs(destY - TransformUtil.getTranslateY(element));
            return (int)(Math.Sqrt(distance) * 15 * factor);
        }
    }
}

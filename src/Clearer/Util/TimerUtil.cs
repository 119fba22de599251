using System;
using System.Windows.Threading;

namespace Clearer.Util
{
    public class TimerUtil
    {
        /// <summary>
        /// Runs the action once on the UI thread after that many milliseconds.
        /// </summary>
        public static void Perform(Action action, int milliseconds)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }
    }
}

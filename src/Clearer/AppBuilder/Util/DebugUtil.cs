using System.Diagnostics;

namespace AppBuilder.Util
{
    public class DebugUtil
    {
        /// <summary>
        /// Writes the message to the debugger's output; a release build leaves the call out.
        /// </summary>
        public static void write(string message)
        {
            Debug.WriteLine(message);
        }
    }
}

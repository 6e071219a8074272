/*
 * Writes a message to the debug output, prefixed with the local time as hours:minutes:seconds.
 */
using System.Diagnostics;
using System;

namespace Zentadex
{
    class Logger
    {
        public static void WriteLine(string message)
        {
            Debug.WriteLine("Busylight HTTP (" + DateTime.Now.ToString("HH:mm:ss") + "): " + message);
        }
    }
}

/*
 * Each message is prefixed with a local timestamp, including milliseconds, and a level tag, then
 * printed to the RAGE game console. The public methods differ only in the tag they pass.
 */
using System;
using System.Runtime.CompilerServices;
using Rage;

namespace PolicingRedefined.Engine
{
    internal static class Logger
    {
        private const string DefaultInfo = "[{0}] Policing Redefined: [{1}] {2}";
        private const string DateFormat = "M/d/yyyy h:mm:ss tt.fff";

        internal static void LogException(Exception ex, string location)
        {
            // Exception.ToString includes the type, message and stack trace, so the full trace
            // reaches the console.
            Log("ERROR - " + location, ex.ToString());
        }

        internal static void LogDebug(string msg)
        {
            Log("DEBUG", msg);
        }

        internal static void LogWarn(string msg)
        {
            Log("WARN", msg);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void Log(string type, string msg)
        {
            Game.Console.Print(string.Format(DefaultInfo, DateTime.Now.ToString(DateFormat), type, msg));
        }
    }
}

// Stand-in for the Vintage Story game server and its modding API, written from AdminToolkit's calls; not the game.
using System;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>The server's log, written to the console a line each.</summary>
    public class ConsoleLogger : ILogger
    {
        /// <summary>Logs a notification.</summary>
        public void Notification(string format, params object[] args)
        {
            Log("Notification", format, args);
        }

        /// <summary>Logs a warning.</summary>
        public void Warning(string format, params object[] args)
        {
            Log("Warning", format, args);
        }

        /// <summary>Logs an error.</summary>
        public void Error(string format, params object[] args)
        {
            Log("Error", format, args);
        }

        /// <summary>Logs a debug line.</summary>
        public void Debug(string format, params object[] args)
        {
            Log("Debug", format, args);
        }

        /// <summary>Logs a verbose debug line.</summary>
        public void VerboseDebug(string format, params object[] args)
        {
            Log("VerboseDebug", format, args);
        }

        /// <summary>Logs an event.</summary>
        public void Event(string format, params object[] args)
        {
            Log("Event", format, args);
        }

        private static void Log(string level, string format, object[] args)
        {
            Console.WriteLine("{0}: {1}", level, String.Format(format, args));
        }
    }
}

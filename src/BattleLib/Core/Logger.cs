/*
 * Static logging helper. Each overload routes to the last one, which sends a local timestamp, the
 * tag, a tab and the message to the Unity console through Debug.Log.
 */
using System;

namespace BattleLib.Core
{
    public static class Logger
    {
        public enum MessageLevelEnum
        {
            Error = 0, System = 1, Debug = 2
        }

        /// <summary>
        /// This determines what type of logs are writted on the console during execution.
        /// </summary>
        public static MessageLevelEnum Level { get; set; }


        public static void WriteLine(MessageLevelEnum Level, string Tag, Exception e)
        {
            // Logs e.ToString(), which includes the exception type, message and stack trace; a
            // null e throws here.
            WriteLine(Level, Tag, e.ToString(), ConsoleColor.Red);
        }

        public static void WriteLine(MessageLevelEnum Level, string Tag, string Message)
        {
            WriteLine(Level, Tag, Message, ConsoleColor.DarkCyan);
        }

        public static void WriteLine(MessageLevelEnum Level, string Tag, Exception e, ConsoleColor Color)
        {
            WriteLine(Level, Tag, e.ToString(), Color);
        }

        public static void WriteLine(MessageLevelEnum Level, string Tag, string Message, ConsoleColor Color)
        {
            // Uses DateTime.Now, so times are local. For tag "Net" and message "up", the line is
            // the timestamp, a space, "Net", a tab, then "up".
            UnityEngine.Debug.Log(DateTime.Now + " " + Tag + "\t" + Message);
        }

    }
}

// Stand-in for Unity's UnityEngine.Debug: prints to the console. Stand-in only: GetRecentLines/ClearRecentLines let
// tests read what was logged, and echo turns printing off.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        const int Keep = 2000;
        static readonly List<string> s_Lines = new List<string>();
        /// Stand-in only: print log lines to the console (default true).
        public static bool echo = true;

        static void Write(LogType type, string text)
        {
            string line = (type == LogType.Log ? "" : "[" + type + "] ") + text;
            lock (s_Lines)
            {
                s_Lines.Add(line);
                if (s_Lines.Count > Keep) s_Lines.RemoveRange(0, s_Lines.Count - Keep);
            }
            if (echo) { if (type == LogType.Log) Console.WriteLine(line); else Console.Error.WriteLine(line); }
        }
        /// Stand-in only: the last lines logged (errors are prefixed "[Error] ", warnings "[Warning] ", exceptions "[Exception] ").
        public static string[] GetRecentLines() { lock (s_Lines) return s_Lines.ToArray(); }
        public static void ClearRecentLines() { lock (s_Lines) s_Lines.Clear(); }

        public static void Log(object message) { Write(LogType.Log, message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message) { Write(LogType.Warning, message == null ? "Null" : message.ToString()); }
        public static void LogError(object message) { Write(LogType.Error, message == null ? "Null" : message.ToString()); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception == null ? "Null" : exception.ToString()); }
    }
}

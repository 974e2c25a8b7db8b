/*
 * Writes timestamped, level-tagged lines to every registered trace listener; Init adds the console
 * and a temp-folder log file and turns on auto-flush, so it must run before logging reaches them.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PairToolLib;

public static class Logger
{
    public enum LogLevel { INFO, ERROR }

    // Log to the console and to SoftAP.log in the temp folder
    public static void Init()
    {
        Trace.Listeners.Add(new ConsoleTraceListener());
        Trace.Listeners.Add(new TextWriterTraceListener(Path.GetTempPath() + "SoftAP.log"));
        Trace.AutoFlush = true;
    }

    public static void WriteLine(LogLevel level, string format, params object[] args)
    {
        // The message is formatted first and passed as an argument, so braces in it are not
        // reinterpreted by the outer format.
        Trace.WriteLine(String.Format("{0:s} {1} {2}", DateTime.Now, level, String.Format(format, args)));
    }
}

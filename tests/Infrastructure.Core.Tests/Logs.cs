/*
 * Reads back what logging wrote during a test. CaptureConsole returns the console text an action
 * wrote, and ExceptionlessEvents returns the events file named in the app settings, or empty text
 * when the file does not exist.
 */
using System;
using System.IO;

namespace Infrastructure.Core.Tests
{
    /// <summary>
    /// What the Tracker's submitters wrote: the console, and the Exceptionless stand-in's file.
    /// </summary>
    public static class Logs
    {
        public static readonly string ExceptionlessFile = Path.GetFullPath(System.Configuration.ConfigurationManager.AppSettings["Exceptionless:EventsFile"]);

        public static string CaptureConsole(Action action)
        {
            var original = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so the real console comes back even when the action throws.
                Console.SetOut(original);
            }
            return writer.ToString();
        }

        public static string ExceptionlessEvents()
        {
            return File.Exists(ExceptionlessFile) ? File.ReadAllText(ExceptionlessFile) : string.Empty;
        }
    }
}

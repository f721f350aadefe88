using System;
using System.IO;
using System.Reflection;

namespace SharedStack.Utilities
{
    public static class Logger
    {
        /// <summary>
        /// Appends the time and the exception to the .log file named after the running program
        /// </summary>
        public static void logException(Exception e)
        {
            String path = Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".log");
            File.AppendAllText(path, DateTime.Now + " " + e + Environment.NewLine);
        }
    }
}

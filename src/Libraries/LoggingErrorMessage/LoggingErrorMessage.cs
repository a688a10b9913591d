using System;
using System.IO;

namespace LoggingErrorMessage
{
    /// <summary>
    /// Writes error messages into text files of a log folder.
    /// </summary>
    public static class LoggingErrorMessage
    {
        /// <summary>
        /// Appends a dated line to logPath + fileName with the extension .txt, creating the folder if missing.
        /// </summary>
        public static void WriteErrorLog(string logPath, string fileName, string functionName, string message)
        {
            Directory.CreateDirectory(logPath);
            File.AppendAllText(Path.Combine(logPath, Path.ChangeExtension(fileName, ".txt")),
                               DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + functionName + ": " + message + Environment.NewLine);
        }
    }
}

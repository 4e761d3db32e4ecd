using System;
using System.IO;

namespace EvraVia
{
    /// <summary>
    /// Writes one log file per calendar day under LogPath. Call init before any Log method, or the
    /// writer is still null.
    /// </summary>
    public class Logger
    {
        private static StreamWriter LogWriter;
        public static string LogPath = "Logs/";
        public static string logFile = "";

        private static DateTime lastLog;

        /// <summary>
        /// initiiert den Logger
        /// </summary>
        public static void init()
        {
            if (!Directory.Exists(LogPath))
                Directory.CreateDirectory(LogPath);
            // The file is opened for append, so restarting on the same day extends the existing
            // file.
            logFile = Path.Combine(LogPath, "EvraVia_" + DateTime.Now.ToString("yyyyMMdd") + ".log");

            lastLog = new DateTime(DateTime.Now.Ticks);
            // On a new day the previous day's writer is closed before the new file is opened.
            LogWriter?.Close();
            LogWriter = new StreamWriter(logFile, true);
            LogWriter.WriteLine("Application started");
            LogWriter.AutoFlush = true;
        }

        /// <summary>
        /// erstellt einen Excepiton Log inkl Stacktrace im Log File
        /// </summary>
        /// <param name="e">Exception</param>
        public static void LogException(Exception e)
        {
            CheckDateTime();
            LogWriter.WriteLine("[" + DateTime.Now.ToString("HH:mm yyyy.MM.dd") + "][Error] " + e.Message);
            LogWriter.WriteLine("[" + DateTime.Now.ToString("HH:mm yyyy.MM.dd") + "][Error] " + e.StackTrace);
        }

        /// <summary>
        /// Loggt eine Nachricht in die log Datei
        /// </summary>
        /// <param name="message">Nachricht</param>
        public static void LogInfo(string message)
        {
            CheckDateTime();
            LogWriter.WriteLine("[" + DateTime.Now.ToString("HH:mm yyyy.MM.dd") + "][Info] " + message);
        }

        /// <summary>
        /// Testet ob sich der Datum geändert hat und erstellt dann ein neuen Log
        /// </summary>
        private static void CheckDateTime()
        {
            // Only dates are compared. The switch to a new file happens on the first log call
            // after midnight, and that file also begins with "Application started".
            if (DateTime.Now.Date > lastLog.Date)
            {
                init();
            }
        }
    }
}

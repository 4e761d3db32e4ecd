/*
 * Sends the log to a fresh GUID-named directory, writes one info line and one exception, and reads
 * back today's EvraVia_yyyyMMdd.log to find the start line and both tagged entries.
 */
namespace EvraVia.Tests
{
    using System;
    using System.IO;
    using Xunit;

    public class LoggerTests
    {
        [Fact]
        public void LogWritesTheDaysFile()
        {
            Logger.LogPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Logger.init();
            Logger.LogInfo("Pegel geladen");
            Logger.LogException(new InvalidOperationException("Seite fehlt"));

            string file = Path.Combine(Logger.LogPath, "EvraVia_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            string log;
            // FileShare.ReadWrite allows reading while the log may still be open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                log = reader.ReadToEnd();

            Assert.Contains("Application started", log);
            Assert.Contains("[Info] Pegel geladen", log);
            Assert.Contains("[Error] Seite fehlt", log);
        }
    }
}

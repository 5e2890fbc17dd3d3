// Stand-in for the Kafka log sender (LogSenderLibrary), which can't be had here: no Kafka broker is
// reachable. Each event is written, built from its arguments, as one line to a local log file in the
// folder named by the LOGSENDER_DIR environment variable, else in the temp folder.
using System;
using System.IO;

namespace LogSenderLibrary.Senders
{
    public class KafkaSender
    {
        public string LogPath { get; }

        public KafkaSender()
        {
            string dir = Environment.GetEnvironmentVariable("LOGSENDER_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Path.GetTempPath();
            Directory.CreateDirectory(dir);
            LogPath = Path.Combine(dir, "kafka-events.log");
        }

        public void SendLogEventFromTemplate(string eventName, string docTitle, bool result, DateTime buildDateTime)
        {
            string line = string.Join("\t", DateTime.Now.ToString("o"), Environment.UserName, eventName, docTitle,
                result ? "success" : "failure", buildDateTime.ToString("o"));
            File.AppendAllText(LogPath, line + Environment.NewLine);
        }
    }
}

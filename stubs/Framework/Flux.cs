// Stand-in for the maker's logging library (MIROLIX.Flux): appends each entry to the file that
// appSettings "LogFile" names.
using System;
using System.Configuration;
using System.IO;

namespace MIROLIX.Flux
{
    public enum EventType
    {
        Error
    }

    public class Log
    {
        static readonly object writing = new object();

        public void WriteLog(EventType type, string source, Exception exception, string idUser = null)
        {
            WriteLog(type, source, exception == null ? "" : exception.ToString(), idUser);
        }

        public void WriteLog(EventType type, string source, string message, string idUser = null)
        {
            string file = ConfigurationManager.AppSettings["LogFile"];
            if (string.IsNullOrEmpty(file)) return;
            lock (writing)
                File.AppendAllText(file, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2} [{3}] {4}{5}",
                    DateTime.Now, type, source, idUser, message, Environment.NewLine));
        }
    }
}

// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
using System;
using System.IO;
using System.Text;

namespace Toolbox.Core.Helpers
{
    /// <summary>
    /// Writes timestamped lines with their level to Toolbox.log in the user's temp folder.
    /// AppendToLog and Error gather lines that FlushLog writes.
    /// </summary>
    public class Logger
    {
        private readonly StringBuilder _pending = new StringBuilder();

        private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "Toolbox.log");

        public void Debug(string text)
        {
            Write(Line("DEBUG", text));
        }

        public void Info(string text)
        {
            Write(Line("INFO", text));
        }

        /// <summary>
        /// With flush, the error and every gathered line are written at once.
        /// </summary>
        public void Error(string text, bool flush)
        {
            _pending.Append(Line("ERROR", text));
            if (flush)
            {
                FlushLog();
            }
        }

        public void AppendToLog(string text)
        {
            _pending.Append(Line("TRACE", text));
        }

        public void FlushLog()
        {
            Write(_pending.ToString());
            _pending.Clear();
        }

        private static string Line(string level, string text)
        {
            return $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {text}{Environment.NewLine}";
        }

        private static void Write(string lines)
        {
            File.AppendAllText(LogPath, lines);
        }
    }
}

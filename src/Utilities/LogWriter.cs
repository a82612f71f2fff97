/*
 * A TextWriter that sends each string written to it three ways: into a bounded in-memory
 * StringBuilder, on to the wrapped writer, and out through an event. A private lock guards the
 * builder, so GetCurrentLogs returns a consistent snapshot while other threads write. When the
 * builder is near its limit, the oldest text is dropped first.
 */
namespace Com.Norritor.Cake.CakeApp.Utilities
{
    using System;
    using System.IO;
    using System.Text;

    internal class LogWriter : TextWriter
    {
        private readonly object lockObject = new object();

        public LogWriter(TextWriter consoleWriter, int maxCharacters)
        {
            // The maxCapacity limit is the ceiling that the trimming in WriteToStringBuilder keeps
            // the log under.
            LogStringBuilder = new StringBuilder(capacity: 1000, maxCapacity: maxCharacters);
            ConsoleWriter = consoleWriter;
        }

        public event EventHandler<LogWriterEventArgs> WriteEvent;

        public event EventHandler<LogWriterEventArgs> WriteLineEvent;

        public override Encoding Encoding => Encoding.UTF8;

        private StringBuilder LogStringBuilder { get; }

        private TextWriter ConsoleWriter { get; }

        /// <summary>
        /// The builder is updated under the lock, while the console write and the event run outside
        /// it.
        /// </summary>
        public override void Write(string value)
        {
            this.WriteToStringBuilder(value);
            this.ConsoleWriter.Write(value);
            WriteEvent?.Invoke(this, new LogWriterEventArgs(value, newLine: false));
        }

        public override void WriteLine(string value)
        {
            // The stored copy includes the line break, but the event receives the bare value and
            // flags it with NewLine instead.
            this.WriteToStringBuilder(value + Environment.NewLine);
            ConsoleWriter.WriteLine(value);
            WriteLineEvent?.Invoke(this, new LogWriterEventArgs(value, newLine: true));
        }

        public string GetCurrentLogs()
        {
            lock (lockObject)
            {
                return LogStringBuilder.ToString();
            }
        }

        private void WriteToStringBuilder(string value)
        {
            value = value ?? string.Empty;

            lock (lockObject)
            {
                // Since the number of characters is close to (or at) the maximum capacity of the StringBuilder,
                // remove the first hundredth of it or the NEXT string to be written, whichever is greater
                // in length.
                if (LogStringBuilder.Length + value.Length > LogStringBuilder.MaxCapacity)
                {
                    // With a limit of 100000000 characters, this drops 1000000 characters from the
                    // front, or the incoming string's length if that is larger.
                    LogStringBuilder.Remove(startIndex: 0, length: Math.Max(value.Length, LogStringBuilder.MaxCapacity / 100));
                }

                LogStringBuilder.Append(value);
            }
        }
    }

    /// <summary>
    /// Carries the written text together with a flag telling WriteLine events apart from Write
    /// events.
    /// </summary>
    public class LogWriterEventArgs : EventArgs
    {
        public LogWriterEventArgs(string value, bool newLine)
        {
            this.Value = value;
            this.NewLine = newLine;
        }

        public string Value { get; }

        public bool NewLine { get; }
    }
}

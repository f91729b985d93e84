/*
 * Emulates a system event log by appending text lines to a per-source ".log" file under a root
 * directory. The static Initialize call must come first to set that root; until then WriteEntry
 * still validates its arguments but writes nothing. The static six-argument WriteEntry does all
 * the work, and every other overload forwards to it. Instance overloads supply the source given to
 * the constructor, and overloads that leave fields out use type Warning, event ID 0, category 0
 * and no raw data. Each entry opens the file, appends, flushes and closes it again.
 */
using System;
using System.IO;

namespace torneTec.Common.ManagedAbstractionLayer.EventLogSubstitute
{
    /// <summary>
    /// Event Log emulator class.
    /// </summary> 
    public class EventLog
    {
        /// <summary>
        /// The Log-File-Path is set on <see cref="Initialize"/>.
        /// </summary> 
        private static bool initialized = false;

        /// <summary>
        /// Root directory for all log files; if it is missing, the first write creates it.
        /// </summary>
        private static string logRootPath = string.Empty;

        /// <summary>
        /// Separator for elements of a logged-line-entry.
        /// </summary>
        private static string delimiter = " | ";

        #region instance members
        private string currentLogName = string.Empty;

        private string currentMachineName = string.Empty;

        private string currentSource = string.Empty;

        /// <summary>
        /// Only the source is read later, by the instance WriteEntry overloads; it becomes the file
        /// name, so a null or empty source makes every instance write throw.
        /// </summary>
        public EventLog(string logName, string machineName, string source)
        {
            this.currentLogName = logName;
            this.currentMachineName = machineName;
            this.currentSource = source;
        }

        /// <summary>
        /// Initialize the path-member of the Event log.
        /// </summary>
        /// <param name="path">The complied path.</param>
        public static void Initialize(string path)
        {
            // Nothing is checked here; a later call replaces the root, and writes after it go to
            // the new directory.
            logRootPath = path;
            initialized = true;
        }

        /// <summary>
        /// See <see cref="System.Diagnostics.EventLog.WriteEntry(System.String, System.String, System.Diagnostics.EventLogEntryType, System.Int32, System.Int16, System.Byte[])"/>.
        /// </summary>
        /// <param name="source">An string that specifies the event source registered for the event log. The event source specifies the application name for the log entry.</param>
        /// <param name="message"></param>
        /// <param name="type"></param>
        /// <param name="eventID"></param>
        /// <param name="category"></param>
        /// <param name="rawData"></param>
        public static void WriteEntry(string source, string message, EventLogEntryType type, int eventID, Int16 category, byte[] rawData)
        {
            // Validation runs before the initialized check, so bad arguments throw even when
            // writes would be skipped.
            if (string.IsNullOrEmpty(source))
                throw new ArgumentException("The source value is an empty string (\"\") or the source value is null.");

            // Accepts 0 through 65535 inclusive.
            if (eventID < 0 || eventID > UInt16.MaxValue)
                throw new ArgumentException("eventID is less than zero or greater than System.UInt16.MaxValue.");


            // Before Initialize, the entry is silently dropped.
            if (initialized)
            {
                string finalSource = (!string.IsNullOrEmpty(source)) ? source : "tornetec";

                if (!Directory.Exists(logRootPath))
                {
                    Directory.CreateDirectory(logRootPath);
                }

                // For example, root "/var/log/app" and source "Service" give
                // "/var/log/app/Service.log".
                string filePath = Path.Combine(logRootPath, finalSource + ".log");

                // File.Create returns an open stream, and closing it at once releases the handle
                // before AppendText reopens the file.
                if (!File.Exists(filePath))
                {
                    File.Create(filePath).Close();
                }

                // line to be written in log-file:
                // UniversalTime | EventID | category | type | message
                // 2017-06-16 11:31:53Z | 1234 | 7 | Information | Hello World!


                string messageLine =
                    DateTime.UtcNow.ToString("u") + delimiter +
                    eventID.ToString("D4") + delimiter +
                    category.ToString("D1") + delimiter +
                    type.ToString() + new string(' ', 11 - type.ToString().Length) + delimiter +
                    message;

                // The line built above pads eventID to at least four digits (7 becomes "0007",
                // 12345 stays "12345") and pads the type name with spaces to eleven characters
                // ("Error" gets six) so the columns line up.
                using (StreamWriter file = File.AppendText(filePath))
                {
                    file.WriteLine(messageLine);

                    // Raw bytes are written as dash-separated hex between marker lines, e.g.
                    // {0x01, 0xAB} becomes "01-AB".
                    if (rawData != null)
                    {
                        file.WriteLine("<START DATA>");
                        file.WriteLine(BitConverter.ToString(rawData));
                        file.WriteLine("<END DATA>");
                    }
                    // we want data to be flushed instantly
                    file.Flush();
                }

            }

        }


        /// <summary>
        /// The shortest form logs as a Warning with event ID 0 and category 0.
        /// </summary>
        public static void WriteEntry(string source, string message)
        {
            WriteEntry(source, message, EventLogEntryType.Warning, 0, 0, null);
        }

        public static void WriteEntry(string source, string message, EventLogEntryType type)
        {
            WriteEntry(source, message, type, 0, 0, null);
        }

        public static void WriteEntry(string source, string message, EventLogEntryType type, int eventID)
        {
            WriteEntry(source, message, type, eventID, 0, null);
        }

        public static void WriteEntry(string source, string message, EventLogEntryType type, int eventID, Int16 category)
        {
            WriteEntry(source, message, type, eventID, category, null);
        }

        public void WriteEntry(string message, EventLogEntryType type, int eventID, Int16 category, byte[] rawData)
        {
            WriteEntry(this.currentSource, message, type, eventID, category, rawData);
        }

        public void WriteEntry(string message, EventLogEntryType type, int eventID, Int16 category)
        {
            WriteEntry(this.currentSource, message, type, eventID, category, null);
        }

        public void WriteEntry(string message, EventLogEntryType type, int eventID)
        {
            WriteEntry(this.currentSource, message, type, eventID, 0, null);
        }

        public void WriteEntry(string message, EventLogEntryType type)
        {
            WriteEntry(this.currentSource, message, type, 0, 0, null);
        }

        public void WriteEntry(string message)
        {
            WriteEntry(this.currentSource, message, EventLogEntryType.Warning, 0, 0, null);
        }

        #endregion
    }
}

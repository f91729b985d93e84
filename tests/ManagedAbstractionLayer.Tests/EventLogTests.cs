using System;
using System.Globalization;
using System.IO;
using torneTec.Common.ManagedAbstractionLayer.EventLogSubstitute;
using Xunit;

namespace torneTec.Common.ManagedAbstractionLayer.Tests
{
    public class EventLogTests
    {
        [Fact]
        public void WriteEntry_AppendsLineAndRawDataToSourceLog()
        {
            string logFile = Path.Combine(TestRoot.Path, "EventLog", "eventlogtest.log");

            // The previous TZ value is kept so the finally block can restore it, even when the
            // variable was unset (null).
            string timeZone = Environment.GetEnvironmentVariable("TZ");
            // A zone far from UTC makes the timestamp check below fail if the entry were stamped
            // in local time. ClearCachedData makes TimeZoneInfo read TZ again.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                EventLog.WriteEntry("eventlogtest", "disk full", EventLogEntryType.Error, 42, 3, new byte[] { 0x01, 0x02, 0xFF });
            }
            finally
            {
                // Restored in finally because the environment is process-wide and the later tests
                // share it.
                Environment.SetEnvironmentVariable("TZ", timeZone);
                TimeZoneInfo.ClearCachedData();
            }

            string[] lines = File.ReadAllLines(logFile);
            // The first 20 characters hold a "yyyy-MM-dd HH:mm:ssZ" stamp. Parsed as UTC, it must
            // lie within five minutes before UtcNow.
            DateTime written = DateTime.ParseExact(lines[0].Substring(0, 20), "u", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            Assert.InRange(DateTime.UtcNow - written, TimeSpan.Zero, TimeSpan.FromMinutes(5));
            Assert.Equal(4, lines.Length);
            // The event id is padded to four digits (42 gives 0042). The type name is padded to
            // eleven characters, the length of "Information".
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\dZ \| 0042 \| 3 \| Error       \| disk full$", lines[0]);
            // The raw bytes follow on their own line as two-digit uppercase hex joined by dashes,
            // between start and end markers.
            Assert.Equal(new string[] { "<START DATA>", "01-02-FF", "<END DATA>" }, lines[1..]);
        }

        [Fact]
        public void WriteEntry_RejectsEmptySourceAndOutOfRangeEventId()
        {
            Assert.Throws<ArgumentException>(() => EventLog.WriteEntry("", "message"));
            // 65536 is the first id past the 16-bit range.
            Assert.Throws<ArgumentException>(() => EventLog.WriteEntry("eventlogtest", "message", EventLogEntryType.Information, UInt16.MaxValue + 1));
        }
    }
}

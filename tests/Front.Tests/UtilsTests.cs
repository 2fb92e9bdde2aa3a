/*
 * Checks two helpers: Time.GetTime turning a Unix seconds string, with or without a fraction, into
 * local time, and Log's day files in the log folder beside the assembly, where today's file must
 * be written and only dated files past the age limit removed.
 */
using System;
using System.IO;
using Front.utils;
using Xunit;

namespace Front.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void GetTimeReadsSecondsWithAFraction()
        {
            DateTime expected = new DateTime(2023, 11, 14, 22, 13, 20, 123, DateTimeKind.Utc).ToLocalTime();
            // The fraction .123 must come back as 123 milliseconds; a whole-seconds string gives
            // the same time without them.
            Assert.Equal(expected, Time.GetTime(Convert.ToString(1700000000.123m)));
            Assert.Equal(expected.AddMilliseconds(-123), Time.GetTime("1700000000"));
        }

        [Fact]
        public void ClearOldLogFileDeletesOnlyOldDayFiles()
        {
            string dir = Path.Combine(Path.GetDirectoryName(typeof(Log).Assembly.Location), "log");
            Directory.CreateDirectory(dir);
            // Files 31 and 40 days old are past the 30-day limit and one 29 days old is inside it;
            // the _error name checks that a suffix after the date is still recognised.
            string old = Path.Combine(dir, DateTime.Today.AddDays(-31).ToString("yyyy-MM-dd") + ".log");
            string oldError = Path.Combine(dir, DateTime.Today.AddDays(-40).ToString("yyyy-MM-dd") + "_error.log");
            string recent = Path.Combine(dir, DateTime.Today.AddDays(-29).ToString("yyyy-MM-dd") + ".log");
            // A name without a date must survive the cleanup.
            string other = Path.Combine(dir, "notes.log");
            foreach (string f in new[] { old, oldError, recent, other })
            {
                File.WriteAllText(f, "x");
            }
            string marker = "utils-test-" + Guid.NewGuid().ToString("N");
            // Writes today's file, which must survive the cleanup and hold the marker after a
            // space.
            Log.Write_Day(marker);

            Log.ClearOldLogFile(30);

            Assert.False(File.Exists(old));
            Assert.False(File.Exists(oldError));
            Assert.True(File.Exists(recent));
            Assert.True(File.Exists(other));
            string today = File.ReadAllText(Path.Combine(dir, DateTime.Today.ToString("yyyy-MM-dd") + ".log"));
            Assert.Contains(" " + marker, today);
            // Removes the files this test created, leaving today's log in place.
            File.Delete(recent);
            File.Delete(other);
        }
    }
}

/*
 * Checks three rules that need no running app: the ordinal suffix on comment dates, the culture
 * reported for a device locale with a script subtag, and the error raised when an audio recording
 * cannot start. Each test changes a thread-wide or process-wide setting, such as the current
 * culture or the HOME variable, and restores it in finally.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LearningDiary;
using LearningDiary.Droid;
using Xunit;

namespace LearningDiary.Tests
{
    public class RuleTests
    {
        [Fact]
        public void CommentDatesTakeTheirOrdinalSuffix()
        {
            var previous = Thread.CurrentThread.CurrentCulture;
            // en-GB fixes the month abbreviation as Dec. Day 11 takes th although it ends in 1,
            // while 21 and 22 take st and nd.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                Assert.Equal("Dec 1st 2026", ObservationCommentsPage.ToStringWithOrdinal(new DateTime(2026, 12, 1)));
                Assert.Equal("Dec 2nd 2026", ObservationCommentsPage.ToStringWithOrdinal(new DateTime(2026, 12, 2)));
                Assert.Equal("Dec 3rd 2026", ObservationCommentsPage.ToStringWithOrdinal(new DateTime(2026, 12, 3)));
                Assert.Equal("Dec 11th 2026", ObservationCommentsPage.ToStringWithOrdinal(new DateTime(2026, 12, 11)));
                Assert.Equal("Dec 21st 2026", ObservationCommentsPage.ToStringWithOrdinal(new DateTime(2026, 12, 21)));
                Assert.Equal("Dec 22nd 2026", ObservationCommentsPage.ToStringWithOrdinal(new DateTime(2026, 12, 22)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        [Fact]
        public void ADeviceLocaleWithAScriptGivesItsCulture()
        {
            var previous = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-Hans-CN");
            try
            {
                // The returned name must keep the Hans script subtag.
                Assert.Equal("zh-Hans-CN", new Localize().GetCurrentCultureInfo().Name);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        [Fact]
        public async Task ARecordingThatCannotStartIsReported()
        {
            // A fresh folder under the temp path serves as HOME, so the recordings folder path
            // resolves inside it.
            var home = Path.Combine(Path.GetTempPath(), "learningdiary-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            // A file stands where the recordings folder goes.
            File.WriteAllText(Path.Combine(home, "ILDDirectory"), "");
            var previous = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", home);
            try
            {
                // With a file named ILDDirectory in the way, StartAsync(0) must fail with an
                // IOException or one of its subtypes.
                await Assert.ThrowsAnyAsync<IOException>(() => new RecordAudio().StartAsync(0));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", previous);
                // Deletes the temporary HOME and everything in it after HOME is set back.
                Directory.Delete(home, true);
            }
        }
    }
}

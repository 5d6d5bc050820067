using System;
using System.Globalization;
using System.Threading;
using LearningDiary;
using Xunit;

namespace LearningDiary.Tests
{
    public class RuleTests
    {
        [Fact]
        public void CommentDatesTakeTheirOrdinalSuffix()
        {
            var previous = Thread.CurrentThread.CurrentCulture;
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
    }
}

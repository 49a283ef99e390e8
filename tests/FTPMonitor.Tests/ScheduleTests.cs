/*
 * Checks Schedule.CalculateNextTime, which takes a start time in ticks and a schedule text and
 * gives the next due time in ticks.
 */
using System;
using Talsatia.Common;
using Xunit;

namespace FTPMonitor.Tests
{
	public class ScheduleTests
	{
		static long Next(DateTime from, string schedule)
		{
			return Schedule.CalculateNextTime(from.Ticks, schedule);
		}

		[Fact]
		public void DailyIsLaterThatDayOrElseTheNextDay()
		{
			Assert.Equal(new DateTime(2026, 1, 31, 12, 0, 0).Ticks, Next(new DateTime(2026, 1, 31, 11, 59, 0), "daily=12:00"));
			// A start exactly at the daily time counts as past, so the next run is 12:00 on the
			// following day.
			Assert.Equal(new DateTime(2026, 2, 1, 12, 0, 0).Ticks, Next(new DateTime(2026, 1, 31, 12, 0, 0), "daily=12:00"));
			Assert.Equal(new DateTime(2027, 1, 1, 0, 0, 0).Ticks, Next(new DateTime(2026, 12, 31, 23, 59, 0), "daily=00:00"));
		}

		[Theory]
		[InlineData(null)]
		[InlineData("")]
		[InlineData("weekly=12:00")]
		[InlineData("daily=25:00")]
		[InlineData("daily=noon")]
		public void ScheduleItCannotReadThrows(string schedule)
		{
			Assert.ThrowsAny<Exception>(() => Next(DateTime.Now, schedule));
		}
	}
}

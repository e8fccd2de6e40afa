/*
 * Tests ASConfigController.GetNextStart on schedules of kind "O" (once), "D" (chosen weekdays) and
 * "R" (repeat). Each schedule first goes through GetConfigString and SetFromConfigString in
 * Stored, so every check also covers the stored form.
 */
using System;
using DotNetNuke.Common.Utilities;
using Xunit;
using ZalneLix.AdvancedScheduler;

namespace ZalneLix.QueryManager.Tests
{
    /// <summary>The Advanced Scheduler's next start of a job from its stored schedule (once, weekdays, repeat, end date).</summary>
    public class NextStartTests
    {
        /// <summary>
        /// A new controller filled from the schedule's config string only.
        /// </summary>
        private static ASConfigController Stored(ASConfigController schedule)
        {
            ASConfigController stored = new ASConfigController();
            stored.SetFromConfigString(schedule.GetConfigString());
            return stored;
        }

        [Fact]
        public void OnceStartsAtItsStartDate()
        {
            ASConfigController schedule = new ASConfigController();
            schedule.ScheduleKind = "O";
            schedule.DateStart = new DateTime(2031, 3, 4, 5, 6, 0);

            // A once schedule returns its DateStart whatever now is.
            Assert.Equal(new DateTime(2031, 3, 4, 5, 6, 0), Stored(schedule).GetNextStart(DateTime.Now));
        }

        [Fact]
        public void WeekdaysStartOnTheNextChosenDayAtTheStartTime()
        {
            ASConfigController schedule = new ASConfigController();
            schedule.ScheduleKind = "D";
            schedule.DateStart = new DateTime(2020, 1, 1, 6, 30, 0);
            schedule.DaysOfWeek.Add(DayOfWeek.Wednesday);

            DateTime now = DateTime.Now;
            DateTime next = Stored(schedule).GetNextStart(now);

            Assert.Equal(DayOfWeek.Wednesday, next.DayOfWeek);
            Assert.Equal(new TimeSpan(6, 30, 0), next.TimeOfDay);
            // The next Wednesday at the start's time of day is always within seven days of now.
            Assert.InRange(next, now, now.AddDays(7));
        }

        [Fact]
        public void RepeatAddsItsIntervalToNowAndStopsAfterTheEndDate()
        {
            ASConfigController schedule = new ASConfigController();
            schedule.ScheduleKind = "R";
            schedule.RepeatValue = 2;
            schedule.RepeatUnit = "w";

            DateTime before = DateTime.Now;
            // A repeat of 2 "w" adds 14 days to the current time, not to the argument given a year
            // back; the range is bounded by clock readings taken before and after.
            DateTime next = Stored(schedule).GetNextStart(before.AddYears(-1));
            Assert.InRange(next, before.AddDays(14), DateTime.Now.AddDays(14));

            schedule.DateEnd = DateTime.Now.AddDays(13);
            // The end date, 13 days ahead, falls before the next start 14 days ahead, so the
            // schedule returns Null.NullDate.
            Assert.Equal(Null.NullDate, Stored(schedule).GetNextStart(DateTime.Now));

            schedule.RepeatUnit = "fortnight";
            // An unknown repeat unit makes GetNextStart throw.
            Assert.Throws<ApplicationException>(() => Stored(schedule).GetNextStart(DateTime.Now));
        }
    }
}

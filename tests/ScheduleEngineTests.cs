/*
 * Checks ScheduleEngine.Evaluate on a Wednesday with the default day plan: a 120-minute daily
 * limit, a 16:00–20:00 window and a bedtime that ends at 07:00. It also checks that the master
 * switch and manual overrides take precedence over bedtime.
 */
using TeldaRex.Core.Engine;
using TeldaRex.Core.Model;

namespace TeldaRex.Tests;

public class ScheduleEngineTests
{
    // 2026-12-16 is a Wednesday.
    private static DateTime At(int day, int hour, int minute = 0) => new(2026, 12, day, hour, minute, 0, DateTimeKind.Local);

    private static TimePolicy AllOn() => new() { ScheduleEnabled = true, DailyLimitEnabled = true, BedtimeEnabled = true };

    [Fact]
    public void WednesdayAfternoonIsAllowedUntilTheLimitRunsOut()
    {
        var d = ScheduleEngine.Evaluate(AllOn(), new AccessState { UsedMinutesToday = 30 }, At(16, 17));
        Assert.True(d.IsAllowed);
        // 120 minus 30 used leaves 90, so the next change is 17:00 plus 90 minutes, 18:30, before
        // the window closes at 20:00.
        Assert.Equal(90, d.RemainingMinutesToday);
        Assert.Equal(At(16, 18, 30), d.NextChangeAt);
    }

    [Fact]
    public void ManualOverridesComeBeforeBedtime()
    {
        var now = At(16, 3);
        var locked = new AccessState { Override = { Mode = OverrideMode.ForceLock, UntilUtc = now.AddHours(2).ToUniversalTime() } };
        var d = ScheduleEngine.Evaluate(AllOn(), locked, now);
        Assert.Equal(BlockReason.ManualLock, d.Reason);
        Assert.False(d.IsAllowed);
        // The UTC end time is reported back in local time.
        Assert.Equal(now.AddHours(2), d.NextChangeAt);

        var unlocked = new AccessState { Override = { Mode = OverrideMode.ForceUnlock } };
        d = ScheduleEngine.Evaluate(AllOn(), unlocked, now);
        Assert.True(d.IsAllowed);
        // ForceUnlock reports -1 remaining minutes instead of a count.
        Assert.Equal(-1, d.RemainingMinutesToday);

        d = ScheduleEngine.Evaluate(AllOn(), new AccessState(), now);
        Assert.Equal(BlockReason.Bedtime, d.Reason);
        Assert.Equal(At(16, 7), d.NextChangeAt);
    }

    [Fact]
    public void ScheduleAndLimitBlock()
    {
        var d = ScheduleEngine.Evaluate(AllOn(), new AccessState(), At(16, 12));
        Assert.Equal(BlockReason.OutsideSchedule, d.Reason);
        Assert.Equal(At(16, 16), d.NextChangeAt);

        var withBonus = new AccessState { UsedMinutesToday = 130, BonusMinutesToday = 15 };
        // Bonus extends the limit: 120 + 15 − 130 = 5 minutes.
        Assert.Equal(5, ScheduleEngine.Evaluate(AllOn(), withBonus, At(16, 17)).RemainingMinutesToday);
        withBonus.UsedMinutesToday = 135;
        d = ScheduleEngine.Evaluate(AllOn(), withBonus, At(16, 17));
        Assert.Equal(BlockReason.DailyLimitReached, d.Reason);
        // Once the limit is used up, the next change is the midnight that starts the next day.
        Assert.Equal(At(17, 0), d.NextChangeAt);
    }

    [Fact]
    public void MasterSwitchOffAllowsAndUtcIsRefused()
    {
        var policy = AllOn();
        policy.Enabled = false;
        var locked = new AccessState { Override = { Mode = OverrideMode.ForceLock } };
        // With the master switch off, even ForceLock allows access.
        Assert.True(ScheduleEngine.Evaluate(policy, locked, At(16, 3)).IsAllowed);
        Assert.Throws<ArgumentException>(() => ScheduleEngine.Evaluate(AllOn(), new AccessState(), DateTime.UtcNow));
    }

    [Fact]
    public void PlanForAddsAMissingDayAndOvernightRangesWrap()
    {
        var policy = new TimePolicy { Week = [] };
        // An empty Week gets a default plan added for the requested day, and that plan is kept.
        Assert.Equal(120, policy.PlanFor(DayOfWeek.Friday).DailyLimitMinutes);
        Assert.Single(policy.Week);
        // An overnight range wraps midnight: 3 hours up to midnight plus 7 after it makes 600
        // minutes.
        Assert.Equal(600, TimeRange.FromClock(21, 0, 7, 0).DurationMinutes);
    }
}

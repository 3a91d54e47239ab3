/*
 * Checks AccessState.RollOver. Moving to a new local day zeroes the day's usage, bonus and work
 * counts. An expired manual override is reset, while an override with no end time is kept.
 */
using TeldaRex.Core.Model;

namespace TeldaRex.Tests;

public class AccessStateTests
{
    [Fact]
    public void NextDayResetsUsageBonusAndWork()
    {
        var day = new DateOnly(2026, 12, 16);
        // The Work initializer has no new, so it sets members on the existing WorkProgress instead
        // of replacing it.
        var state = new AccessState { Day = day, UsedMinutesToday = 50, BonusMinutesToday = 10, Work = { Day = day, Aura = 2, Roomer = 3 } };
        state.RollOver(new DateTime(2026, 12, 17, 8, 0, 0, DateTimeKind.Local));
        Assert.Equal(new DateOnly(2026, 12, 17), state.Day);
        Assert.Equal((0, 0, 0), (state.UsedMinutesToday, state.BonusMinutesToday, state.Work.CountFor(WorkSource.All)));
    }

    [Fact]
    public void ExpiredOverrideIsClearedAndOpenEndedOneStays()
    {
        // GamesOverride has no UntilUtc, so it has no expiry and must survive the rollover.
        var state = new AccessState
        {
            Override = { Mode = OverrideMode.ForceLock, UntilUtc = DateTime.UtcNow.AddMinutes(-1) },
            GamesOverride = { Mode = OverrideMode.ForceUnlock },
        };
        state.RollOver(new DateTime(2026, 12, 16, 8, 0, 0, DateTimeKind.Local));
        Assert.Equal(OverrideMode.None, state.Override.Mode);
        Assert.Null(state.Override.UntilUtc);
        Assert.Equal(OverrideMode.ForceUnlock, state.GamesOverride.Mode);
    }
}

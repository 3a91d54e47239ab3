/*
 * Tracks one day's used and bonus minutes, per-app work counts and two manual overrides. RollOver
 * should run with the local time before these are read, so counters reset on a new day and expired
 * overrides are cleared.
 */
namespace TeldaRex.Core.Model;

public sealed class AccessState
{
    public DateOnly Day { get; set; } = DateOnly.FromDateTime(DateTime.Now);
    public int UsedMinutesToday { get; set; }
    public int BonusMinutesToday { get; set; }
    public ManualOverride Override { get; set; } = new();
    public WorkProgress Work { get; set; } = new();
    public ManualOverride GamesOverride { get; set; } = new();

    public void RollOver(DateTime nowLocal)
    {
        var day = DateOnly.FromDateTime(nowLocal);
        if (day != Day)
        {
            Day = day;
            UsedMinutesToday = 0;
            BonusMinutesToday = 0;
        }

        // Work keeps its own Day, so its counts are reset separately whenever that date differs,
        // even if Day already matched.
        if (Work.Day != day)
        {
            Work.Day = day;
            Work.Aura = Work.Vibe = Work.Argus = Work.Roomer = 0;
        }

        ExpireOverride(Override);
        ExpireOverride(GamesOverride);
    }

    private static void ExpireOverride(ManualOverride ov)
    {
        if (ov.Mode != OverrideMode.None && ov.UntilUtc is { } until && until <= DateTime.UtcNow)
        {
            ov.Mode = OverrideMode.None;
            ov.UntilUtc = null;
        }
    }
}

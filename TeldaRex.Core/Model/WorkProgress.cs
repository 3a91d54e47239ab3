/*
 * Holds the day's counts per source app. CountFor adds only the counts whose flags are set in the
 * given WorkSource mask.
 */
namespace TeldaRex.Core.Model;

/// <summary>Counts per source app for the current day.</summary>
public sealed class WorkProgress
{
    public DateOnly Day { get; set; } = DateOnly.FromDateTime(DateTime.Now);
    public int Aura { get; set; }
    public int Vibe { get; set; }
    public int Argus { get; set; }
    public int Roomer { get; set; }
    public DateTime? LastSyncUtc { get; set; }

    public int CountFor(WorkSource sources)
    {
        // For example, with Aura 3 and Argus 2, a mask of Aura | Argus returns 5.
        int n = 0;
        if (sources.HasFlag(WorkSource.Aura)) n += Aura;
        if (sources.HasFlag(WorkSource.Vibe)) n += Vibe;
        if (sources.HasFlag(WorkSource.Argus)) n += Argus;
        if (sources.HasFlag(WorkSource.Roomer)) n += Roomer;
        return n;
    }
}

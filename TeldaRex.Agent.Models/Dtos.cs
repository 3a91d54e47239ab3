/*
 * Plain records carrying the agent's status snapshot and the bodies of its login, unlock, bonus
 * and work-progress requests. StatusDto fields use init-only setters, so values are set once at
 * construction and changed later only through record copies.
 */
using TeldaRex.Agent.Services;
using TeldaRex.Core.Updates;

namespace TeldaRex.Agent.Models;

public sealed record StatusDto
{
    /// <summary>
    /// Defaults to the verifier's current version whenever no value is supplied at construction.
    /// </summary>
    public string AgentVersion { get; init; } = ReleaseVerifier.CurrentVersion;
    public UpdateStatus Update { get; init; } = new();
    public bool Allowed { get; init; }
    public string Reason { get; init; } = "None";
    public string Message { get; init; } = "";
    /// <summary>
    /// Defaults to -1 rather than 0, so an unset value stays distinguishable from zero minutes
    /// left.
    /// </summary>
    public int RemainingMinutes { get; init; } = -1;
    public DateTime? NextChangeAt { get; init; }
    public int UsedMinutes { get; init; }
    public int BonusMinutes { get; init; }
    public int LimitToday { get; init; }
    public string OverrideMode { get; init; } = "None";
    public DateTime? OverrideUntil { get; init; }
    public bool Enabled { get; init; }
    public bool ScheduleEnabled { get; init; }
    public bool DailyLimitEnabled { get; init; }
    public bool BedtimeEnabled { get; init; }
    public bool QuotaEnabled { get; init; }
    /// <summary>
    /// Unlike Allowed, which defaults to false, this starts as true.
    /// </summary>
    public bool GamesAllowed { get; init; } = true;
    public int WorkDone { get; init; }
    public int WorkTarget { get; init; }
    public int WorkRemaining { get; init; }
    public string WorkMessage { get; init; } = "";
    public string GamesOverrideMode { get; init; } = "None";
    public DateTime? GamesOverrideUntil { get; init; }
    public DateTime? WorkLastSync { get; init; }
    public DateTime ServerTime { get; init; }
}

public sealed record LoginDto(string Pin);
/// <summary>
/// Nullable, so a body may leave the minutes unset.
/// </summary>
public sealed record UnlockDto(int? Minutes);
public sealed record BonusDto(int Minutes);
/// <summary>
/// Each count is nullable, so a request may leave out any of them.
/// </summary>
public sealed record WorkProgressDto(int? Aura, int? Vibe, int? Argus, int? Roomer);

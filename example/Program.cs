/*
 * Evaluates a time policy for the current moment and prints the resulting status as JSON. The
 * optional first argument is the policy file path and the optional second is the number of minutes
 * already used today. ScheduleEngine decides screen access, and GamesGate decides games under a
 * work quota that is always switched on here. Both results, the policy switches and the fields of
 * a fresh AccessState are copied into one StatusDto.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using TeldaRex.Agent.Models;
using TeldaRex.Core;
using TeldaRex.Core.Engine;
using TeldaRex.Core.Model;

// dotnet run --project example -- [policy.json] [usedMinutesToday]
TimePolicy policy;
try
{
    // Only a JsonException becomes an error message and exit code 1; any other failure from Load
    // propagates.
    policy = PolicyStore.Load(args.Length > 0 ? args[0] : PolicyStore.DefaultPath);
}
catch (JsonException e)
{
    Console.Error.WriteLine($"Invalid policy file: {e.Message}");
    return 1;
}

// Local time is required because ScheduleEngine.Evaluate throws ArgumentException for a UTC
// DateTime.
var now = DateTime.Now;
var state = new AccessState { UsedMinutesToday = args.Length > 1 ? int.Parse(args[1]) : 0 };
var access = ScheduleEngine.Evaluate(policy, state, now);
var games = GamesGate.Evaluate(new WorkQuotaPolicy { Enabled = true }, state.Work, state.GamesOverride, now);

var status = new StatusDto
{
    Allowed = access.IsAllowed,
    Reason = access.Reason.ToString(),
    Message = access.Message,
    RemainingMinutes = access.RemainingMinutesToday,
    NextChangeAt = access.NextChangeAt,
    UsedMinutes = state.UsedMinutesToday,
    BonusMinutes = state.BonusMinutesToday,
    LimitToday = policy.PlanFor(now.DayOfWeek).DailyLimitMinutes,
    OverrideMode = state.Override.Mode.ToString(),
    OverrideUntil = state.Override.UntilUtc,
    Enabled = policy.Enabled,
    ScheduleEnabled = policy.ScheduleEnabled,
    DailyLimitEnabled = policy.DailyLimitEnabled,
    BedtimeEnabled = policy.BedtimeEnabled,
    QuotaEnabled = true,
    GamesAllowed = games.GamesAllowed,
    WorkDone = games.Done,
    WorkTarget = games.Target,
    WorkRemaining = games.Remaining,
    WorkMessage = games.Message,
    GamesOverrideMode = state.GamesOverride.Mode.ToString(),
    GamesOverrideUntil = state.GamesOverride.UntilUtc,
    WorkLastSync = state.Work.LastSyncUtc,
    ServerTime = now,
};

Console.WriteLine(JsonSerializer.Serialize(status, new JsonSerializerOptions(JsonSerializerDefaults.Web)
{
    WriteIndented = true,
    Encoder = JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.All),
}));
return 0;

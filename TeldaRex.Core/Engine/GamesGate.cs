/*
 * Decides whether games are unlocked by comparing today's completed work with a daily target.
 * Evaluate checks in a fixed order. A rule that is off, or a zero target, allows. An active manual
 * unlock allows, an active manual lock blocks, and then the quota decides. Allow and Block build
 * the GamesDecision, and Plural supplies the noun form for the remaining-count message.
 */
using TeldaRex.Core.Model;

namespace TeldaRex.Core.Engine;

/// <summary>Решение воротилки по выполненным нормам.</summary>
public sealed class GamesDecision
{
    public bool GamesAllowed { get; init; }

    /// <summary>Сколько сделано за сегодня (по выбранным сервисам).</summary>
    public int Done { get; init; }

    /// <summary>Норма на день; 0 — при GamesAllowed=true означает «выключено, доступ всегда».</summary>
    public int Target { get; init; }

    /// <summary>Осталось выполнить (0, если доступ открыт).</summary>
    public int Remaining { get; init; }

    public string Message { get; init; } = "";
}

/// <summary>
/// Воротилка «сначала work, потом games».
/// </summary>
public static class GamesGate
{
    public static GamesDecision Evaluate(WorkQuotaPolicy policy, WorkProgress progress,
        ManualOverride gamesOverride, DateTime now)
    {
        ArgumentNullException.ThrowIfNull(policy);
        // Missing progress or override objects are replaced with new instances, so the member
        // calls below need no null checks.
        progress ??= new WorkProgress();
        gamesOverride ??= new ManualOverride();
        // Local and Unspecified kinds pass; ToUniversalTime below treats Unspecified as local.
        if (now.Kind == DateTimeKind.Utc)
            throw new ArgumentException("now должен быть локальным временем (DateTime.Now)", nameof(now));

        int target = Math.Max(0, policy.DailyTarget);
        int done = progress.CountFor(policy.Sources);
        // Both clamps keep the counts non-negative: a target of 5 with 7 done gives left 0, not
        // -2.
        int left = Math.Max(0, target - done);

        // This exit comes before the override checks, so a manual lock has no effect while the
        // rule is off or the target is 0.
        if (!policy.Enabled || target == 0)
            return Allow(done, target, "Правило «игры после работы» выключено");
        var nowUtc = now.ToUniversalTime();

        if (gamesOverride.Mode == OverrideMode.ForceUnlock && gamesOverride.IsActive(nowUtc))
        {
            DateTime? ends = gamesOverride.UntilUtc?.ToLocalTime();
            return Allow(done, target, ends is null ? "Игры открыты вручную" : $"Игры открыты до {ends:HH:mm}");
        }
        if (gamesOverride.Mode == OverrideMode.ForceLock && gamesOverride.IsActive(nowUtc))
            return Block(done, target, left, "Игры закрыты вручную");

        if (left == 0)
            return Allow(done, target, "Норма выполнена — игры открыты");
        return Block(done, target, left, $"Осталось {left} {Plural(left)}");
    }

    private static GamesDecision Allow(int done, int target, string msg) =>
        new() { GamesAllowed = true, Done = done, Target = target, Remaining = 0, Message = msg };

    private static GamesDecision Block(int done, int target, int remaining, string msg) =>
        new() { GamesAllowed = false, Done = done, Target = target, Remaining = remaining, Message = msg };

    public static string Plural(int n)
    {
        // Russian agreement is applied here. Endings 11–14 are caught first via n % 100, so 12
        // takes the plural form although it ends in 2. Then 1 and 21 take the singular, and 2–4
        // and 22–24 take the paucal form.
        int mod = n % 100;
        int last = n % 10;
        if (mod is >= 11 and <= 14) return "проверок";
        return last switch
        {
            1 => "проверка",
            >= 2 and <= 4 => "проверки",
            _ => "проверок",
        };
    }
}

using TeldaRex.Core.Model;

namespace TeldaRex.Core.Engine;

public enum AccessStatus { Allowed, Blocked }

public enum BlockReason
{
    None,
    ManualLock,     // вручную закрыт
    Bedtime,        // отбой
    OutsideSchedule,// вне разрешённого окна
    DailyLimitReached,
}

/// <summary>Итоговое решение движка.</summary>
public sealed class AccessDecision
{
    public AccessStatus Status { get; init; }
    /// <summary>Почему заблокировано (None, если разрешено).</summary>
    public BlockReason Reason { get; init; }
    /// <summary>Когда ожидается следующее изменение к лучшему (локальное время); null — неизвестно/никогда.</summary>
    public DateTime? NextChangeAt { get; init; }
    /// <summary>Минут до исчерпания дневного лимита с учётом бонуса; -1 — без лимита/неизвестно.</summary>
    public int RemainingMinutesToday { get; init; }
    public string Message { get; init; } = "";

    public bool IsAllowed => Status == AccessStatus.Allowed;

    public static AccessDecision Allow(BlockReason reason, DateTime? nextChange, int remaining, string message) =>
        new() { Status = AccessStatus.Allowed, Reason = reason, NextChangeAt = nextChange, RemainingMinutesToday = remaining, Message = message };

    public static AccessDecision Block(BlockReason reason, DateTime? nextChange, int remaining, string message) =>
        new() { Status = AccessStatus.Blocked, Reason = reason, NextChangeAt = nextChange, RemainingMinutesToday = remaining, Message = message };
}

/// <summary>
/// Чистый комбинированный движок родительского контроля.
///
/// Порядок проверки (чем выше — тем приоритетнее):
/// 1. Вручную закрыто — строгая блокировка, без возможности снятия по лимиту.
/// 2. Вручную открыто (до времени) — разрешить.
/// 3. Отбой — блокировка в окне сна.
/// 4. Расписание — сейчас вне разрешённого окна (если включено).
/// 5. Дневной лимит — сегодняшние минуты исчерпаны (если включено).
/// 6. Иначе — разрешить.
/// </summary>
public static class ScheduleEngine
{
    /// <param name="now">Локальное текущее время (для расписания и лимита в «календарном» дне).</param>
    public static AccessDecision Evaluate(TimePolicy policy, AccessState state, DateTime now)
    {
        ArgumentNullException.ThrowIfNull(policy);
        state ??= new AccessState();
        // Day plans and minute windows are in wall-clock time, so UTC input is refused rather than
        // silently shifted.
        if (now.Kind == DateTimeKind.Utc)
            throw new ArgumentException("now должен быть локальным временем (DateTime.Now)", nameof(now));

        // 0) Мастер-выключатель: ничто не блокируется.
        if (!policy.Enabled)
            return AccessDecision.Allow(BlockReason.None, null, -1, "Родительский контроль выключен");

        var nowUtc = now.ToUniversalTime();
        var ov = state.Override ?? new ManualOverride();

        // 1) Жёсткая блокировка
        if (ov.Mode == OverrideMode.ForceLock && ov.IsActive(nowUtc))
        {
            var until = ov.UntilUtc?.ToLocalTime();
            // Remaining is reported as 0 when blocked, and -1 means no limit or unknown.
            return AccessDecision.Block(BlockReason.ManualLock, until, 0,
                until is null ? "Заблокировано вручную" : $"Заблокировано вручную до {until:HH:mm}");
        }

        // 2) Жёсткое разрешение
        if (ov.Mode == OverrideMode.ForceUnlock && ov.IsActive(nowUtc))
        {
            var until = ov.UntilUtc?.ToLocalTime();
            return AccessDecision.Allow(BlockReason.None, until, -1,
                until is null ? "Разблокировано вручную" : $"Разблокировано до {until:HH:mm}");
        }

        // 3) Отбой
        if (policy.BedtimeEnabled && TryGetActiveBedtimeEnd(policy, now, out var bedtimeEnd))
            return AccessDecision.Block(BlockReason.Bedtime, bedtimeEnd, 0, $"Время сна до {bedtimeEnd:HH:mm}");

        // 4) Расписание
        if (policy.ScheduleEnabled)
        {
            var plan = policy.PlanFor(now.DayOfWeek);
            // Windows are minutes since local midnight. Start is inclusive and end is exclusive.
            int nowMin = (int)now.TimeOfDay.TotalMinutes;
            if (!IsInsideAnyWindow(plan.AllowedWindows, nowMin))
            {
                // Покажем, когда следующее окно
                var next = NextWindowStart(policy, now);
                return AccessDecision.Block(BlockReason.OutsideSchedule, next, 0,
                    next is null ? "Вне расписания" : $"Вне расписания, доступ с {next:HH:mm}");
            }
        }

        // 5) Дневной лимит
        if (policy.DailyLimitEnabled)
        {
            var plan = policy.PlanFor(now.DayOfWeek);
            // Negative limits or bonus are treated as 0. For example, a limit of 60 plus a bonus
            // of 15 with 80 used leaves 15 minutes.
            var limitWithBonus = Math.Max(0, plan.DailyLimitMinutes) + Math.Max(0, state.BonusMinutesToday);
            var used = Math.Max(0, state.UsedMinutesToday);
            var remaining = limitWithBonus - used;
            if (remaining <= 0)
                return AccessDecision.Block(BlockReason.DailyLimitReached, now.Date.AddDays(1), 0, "Дневной лимит исчерпан");

            // Когда следующее изменение: либо кончится лимит, либо окно расписания
            var next = EarliestChange(policy, now, remaining);
            return AccessDecision.Allow(BlockReason.None, next, remaining, $"Доступ открыт, осталось {remaining} мин");
        }

        // 6) Открыто
        return AccessDecision.Allow(BlockReason.None, EarliestChange(policy, now, null), -1, "Доступ открыт");
    }

    /// <summary>
    /// Если сейчас (или «ночью» с прошлого дня) активно окно отбоя — вернуть его конец.
    /// Понимает окна, переходящие через полночь.
    /// </summary>
    private static bool TryGetActiveBedtimeEnd(TimePolicy policy, DateTime now, out DateTime endsAt)
    {
        endsAt = default;
        // The loop checks today first, then yesterday, so a window such as 22:00–07:00 started the
        // previous evening still blocks at 03:00.
        for (int back = 0; back >= -1; back--)
        {
            // Проверяем сегодня и остаток «ночи» со вчера.
            var day = now.Date.AddDays(back);
            var bedtime = policy.PlanFor(day.DayOfWeek).Bedtime;
            if (bedtime is null) continue;
            var start = day.AddMinutes(bedtime.StartMinutes);
            // An end at or before the start means the window runs past midnight. Equal start and
            // end therefore means a full 24 hours.
            var end = bedtime.EndMinutes <= bedtime.StartMinutes
                ? day.AddDays(1).AddMinutes(bedtime.EndMinutes)
                : day.AddMinutes(bedtime.EndMinutes);
            if (now >= start && now < end)
            {
                endsAt = end;
                return true;
            }
        }
        return false;
    }

    private static bool IsInsideAnyWindow(IEnumerable<TimeRange> windows, int nowMinutes)
    {
        foreach (var w in windows)
        {
            if (nowMinutes >= w.StartMinutes && nowMinutes < w.EndMinutes)
                return true;
        }
        return false;
    }

    /// <summary>Ближайшее будущее начало окна от <paramref name="now"/>. null — окон нет вообще.</summary>
    private static DateTime? NextWindowStart(TimePolicy policy, DateTime now)
    {
        // Проверяем текущий день (после now) и ближайшие дни (до 7 — на случай длинного выключения).
        int nowMin = (int)now.TimeOfDay.TotalMinutes;
        // Offsets 0 to 7 cover today's later starts plus a full week, including the same weekday a
        // week ahead. It returns null only if no plan has any window.
        for (int dayOffset = 0; dayOffset < 8; dayOffset++)
        {
            var day = now.Date.AddDays(dayOffset);
            var plan = policy.PlanFor(day.DayOfWeek);
            var starts = plan.AllowedWindows
                .Select(w => w.StartMinutes)
                .Where(s => dayOffset > 0 || s > nowMin)
                .OrderBy(s => s)
                .ToArray();
            if (starts.Length > 0)
                return day.AddMinutes(starts[0]);
        }
        return null;
    }

    /// <summary>Самое раннее из: конец окна расписания, конец дневного лимита, конец дня, начало отбоя.</summary>
    private static DateTime? EarliestChange(TimePolicy policy, DateTime now, int? remainingMinutes)
    {
        // Midnight is always a candidate, so the result is never later than the start of tomorrow.
        var candidates = new List<DateTime> { now.Date.AddDays(1) }; // в крайнем случае — завтра
        if (remainingMinutes is { } rm && rm >= 0)
            candidates.Add(now.AddMinutes(rm));

        if (policy.ScheduleEnabled)
        {
            var plan = policy.PlanFor(now.DayOfWeek);
            int nowMin = (int)now.TimeOfDay.TotalMinutes;
            foreach (var w in plan.AllowedWindows)
            {
                // Only the window containing now is used, and its end is bounded to today's date.
                if (nowMin >= w.StartMinutes && nowMin < w.EndMinutes)
                    candidates.Add(now.Date.AddMinutes(w.EndMinutes));
            }
        }

        if (policy.BedtimeEnabled)
        {
            var bedtime = policy.PlanFor(now.DayOfWeek).Bedtime;
            if (bedtime is not null)
            {
                var bStart = now.Date.AddMinutes(bedtime.StartMinutes);
                // Only today's bedtime start is considered, and only if it is still ahead.
                if (bStart > now) candidates.Add(bStart);
            }
        }

        // Candidates equal to now are dropped, leaving the strictly future ones.
        var next = candidates.Where(c => c > now).OrderBy(c => c).ToList();
        return next.Count > 0 ? next[0] : null;
    }
}

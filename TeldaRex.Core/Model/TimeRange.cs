using System.Text.Json.Serialization;

namespace TeldaRex.Core.Model;

/// <summary>
/// A window within one day expressed in minutes after midnight. When EndMinutes is less than
/// StartMinutes the range wraps through midnight (e.g. 21:00–07:00).
/// </summary>
public sealed class TimeRange
{
    public int StartMinutes { get; set; }
    public int EndMinutes { get; set; }

    public TimeRange() { }

    public TimeRange(int startMinutes, int endMinutes)
    {
        // 1440 is allowed so a window can end at midnight; the parameterless constructor used by
        // JSON skips this clamp.
        StartMinutes = Math.Clamp(startMinutes, 0, 1440);
        EndMinutes = Math.Clamp(endMinutes, 0, 1440);
    }

    public static TimeRange FromClock(int startHour, int startMinute, int endHour, int endMinute) =>
        new(startHour * 60 + startMinute, endHour * 60 + endMinute);

    /// <summary>
    /// Equal start and end counts as an empty range, not a full day.
    /// </summary>
    [JsonIgnore] public bool IsOvernight => EndMinutes < StartMinutes;
    /// <summary>
    /// 21:00–07:00 is (1440 - 1260) + 420 = 600 minutes.
    /// </summary>
    [JsonIgnore] public int DurationMinutes => IsOvernight ? (1440 - StartMinutes) + EndMinutes : EndMinutes - StartMinutes;

    public static string FormatMinutes(int minutesOfDay)
    {
        // 1440 formats as "24:00", the end of the day.
        int clamped = Math.Clamp(minutesOfDay, 0, 1440);
        return $"{clamped / 60:00}:{clamped % 60:00}";
    }

    public override string ToString() => $"{FormatMinutes(StartMinutes)}–{FormatMinutes(EndMinutes)}";
}

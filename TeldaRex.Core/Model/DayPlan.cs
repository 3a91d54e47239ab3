namespace TeldaRex.Core.Model;

/// <summary>
/// Effective rules for one weekday.
/// </summary>
public sealed class DayPlan
{
    public DayOfWeek Day { get; set; }
    public List<TimeRange> AllowedWindows { get; set; } = new();
    /// <summary>
    /// Used when a plan is created without an explicit limit.
    /// </summary>
    public int DailyLimitMinutes { get; set; } = 120;
    public TimeRange? Bedtime { get; set; }
}

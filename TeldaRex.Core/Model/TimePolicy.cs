/*
 * Holds the on/off switches and one plan per weekday. PlanFor never returns null: it appends a
 * default DayPlan for a missing day, so Week can grow.
 */
namespace TeldaRex.Core.Model;

/// <summary>
/// The whole policy.
/// </summary>
public sealed class TimePolicy
{
    public bool Enabled { get; set; } = true;
    public bool ScheduleEnabled { get; set; }
    public bool DailyLimitEnabled { get; set; }
    public bool BedtimeEnabled { get; set; }
    public List<DayPlan> Week { get; set; } = DefaultWeek();

    public DayPlan PlanFor(DayOfWeek day)
    {
        // The first match wins, so any later duplicate for the same day is ignored.
        foreach (var p in Week) if (p.Day == day) return p;
        var created = new DayPlan { Day = day };
        Week.Add(created);
        return created;
    }

    /// <summary>
    /// Weekdays allow 16:00–20:00 and 120 minutes, weekends 09:00–21:00 and 180, and every day gets
    /// an overnight 21:00–07:00 bedtime.
    /// </summary>
    public static List<DayPlan> DefaultWeek()
    {
        var week = new List<DayPlan>();
        foreach (var d in new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday })
        {
            bool weekend = d is DayOfWeek.Saturday or DayOfWeek.Sunday;
            week.Add(new DayPlan
            {
                Day = d,
                DailyLimitMinutes = weekend ? 180 : 120,
                AllowedWindows = [TimeRange.FromClock(weekend ? 9 : 16, 0, weekend ? 21 : 20, 0)],
                Bedtime = TimeRange.FromClock(21, 0, 7, 0)
            });
        }
        return week;
    }
}

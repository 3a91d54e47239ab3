/*
 * Daily work target, default 5, counted over Sources, default all.
 */
namespace TeldaRex.Core.Model;

public sealed class WorkQuotaPolicy
{
    public bool Enabled { get; set; }
    public int DailyTarget { get; set; } = 5;
    public WorkSource Sources { get; set; } = WorkSource.All;
}

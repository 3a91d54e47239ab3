/*
 * Checks GamesGate.Evaluate, which allows or blocks games from a work quota policy, the day's work
 * progress and a manual override. It also checks the helper that picks the Russian count word.
 */
using TeldaRex.Core.Engine;
using TeldaRex.Core.Model;

namespace TeldaRex.Tests;

public class GamesGateTests
{
    private static readonly DateTime Now = new(2026, 12, 16, 17, 0, 0, DateTimeKind.Local);
    private static readonly WorkQuotaPolicy On = new() { Enabled = true };

    /// <summary>
    /// Builds progress from Aura alone, so each case varies only the done count, the policy and the
    /// override mode.
    /// </summary>
    private static GamesDecision Gate(WorkQuotaPolicy policy, int aura, OverrideMode mode = OverrideMode.None) =>
        GamesGate.Evaluate(policy, new WorkProgress { Aura = aura }, new ManualOverride { Mode = mode }, Now);

    [Fact]
    public void UnfinishedWorkBlocksGames()
    {
        var d = GamesGate.Evaluate(On, new WorkProgress { Aura = 2, Vibe = 1 }, new ManualOverride(), Now);
        Assert.False(d.GamesAllowed);
        Assert.Equal(2, d.Remaining);
        Assert.Equal("Осталось 2 проверки", d.Message);
    }

    [Fact]
    public void RuleOffOverridesAndMetQuota()
    {
        // These cases fix the precedence: a disabled rule allows games even under ForceLock, a
        // zero target allows with no work, ForceUnlock allows unfinished work, and ForceLock
        // blocks even when the quota is met.
        Assert.True(Gate(new WorkQuotaPolicy(), 0, OverrideMode.ForceLock).GamesAllowed);
        Assert.True(Gate(new WorkQuotaPolicy { Enabled = true, DailyTarget = 0 }, 0).GamesAllowed);
        Assert.True(Gate(On, 0, OverrideMode.ForceUnlock).GamesAllowed);
        var locked = Gate(On, 5, OverrideMode.ForceLock);
        Assert.False(locked.GamesAllowed);
        var met = Gate(On, 5);
        Assert.True(met.GamesAllowed);
        Assert.Equal(0, met.Remaining);
    }

    [Fact]
    public void PluralFollowsRussianRules()
    {
        // 12 takes the many form although it ends in 2, while 21 takes the singular form like 1.
        Assert.Equal(["проверка", "проверки", "проверок", "проверок", "проверка"],
            new[] { 1, 3, 5, 12, 21 }.Select(GamesGate.Plural));
    }
}

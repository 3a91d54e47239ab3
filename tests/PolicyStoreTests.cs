/*
 * Checks that PolicyStore round-trips a TimePolicy through a JSON file. A missing file or a JSON
 * null gives the defaults, and malformed JSON throws.
 */
using System.Text.Json;
using TeldaRex.Core;
using TeldaRex.Core.Model;

namespace TeldaRex.Tests;

public class PolicyStoreTests
{
    [Fact]
    public void SavedPolicyLoadsBack()
    {
        // The path sits in a new folder with a nested subfolder, so Save has to create the missing
        // directories.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "sub", "policy.json");
        var policy = new TimePolicy { ScheduleEnabled = true, BedtimeEnabled = true };
        var monday = policy.PlanFor(DayOfWeek.Monday);
        monday.DailyLimitMinutes = 45;
        monday.AllowedWindows.Add(TimeRange.FromClock(7, 0, 8, 0));
        monday.Bedtime = null;
        PolicyStore.Save(path, policy);

        var back = PolicyStore.Load(path);
        var loaded = back.PlanFor(DayOfWeek.Monday);
        Assert.Equal((true, true, false), (back.ScheduleEnabled, back.BedtimeEnabled, back.DailyLimitEnabled));
        Assert.Equal(45, loaded.DailyLimitMinutes);
        // The default Monday window stays first and the added one follows, so window order is kept
        // and not sorted.
        Assert.Equal(["16:00–20:00", "07:00–08:00"], loaded.AllowedWindows.Select(w => w.ToString()));
        Assert.Null(loaded.Bedtime);
        // Deletes the random top folder, two levels above the file.
        Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(path))!, true);
    }

    [Fact]
    public void MissingNullAndMalformedFiles()
    {
        Assert.Equal(7, PolicyStore.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).Week.Count);
        Assert.True(PolicyStore.Deserialize("null").Enabled);
        Assert.Throws<JsonException>(() => PolicyStore.Deserialize("{\"enabled\":"));
        // Days are written by enum name, and the spacing after "day": shows the output is
        // indented.
        Assert.Contains("\"day\": \"Monday\"", PolicyStore.Serialize(new TimePolicy()));
    }
}

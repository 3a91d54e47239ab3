/*
 * Checks that a new StatusDto, serialized with web defaults, carries the current agent version, -1
 * remaining minutes and games allowed under camelCase names.
 */
using System.Text.Json;
using TeldaRex.Agent.Models;
using TeldaRex.Core.Updates;

namespace TeldaRex.Tests;

public class StatusDtoTests
{
    [Fact]
    public void DefaultStatusSerializesItsDefaults()
    {
        var json = JsonDocument.Parse(JsonSerializer.Serialize(new StatusDto(), JsonSerializerOptions.Web)).RootElement;
        Assert.Equal(ReleaseVerifier.CurrentVersion, json.GetProperty("agentVersion").GetString());
        Assert.Equal(-1, json.GetProperty("remainingMinutes").GetInt32());
        Assert.True(json.GetProperty("gamesAllowed").GetBoolean());
    }
}

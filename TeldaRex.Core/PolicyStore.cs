/*
 * Saves and loads TimePolicy as indented camelCase JSON with enums written by name. Load returns a
 * default policy when the file is absent, and Deserialize does the same when the JSON is null.
 */
using System.Text.Json;
using TeldaRex.Core.Model;

namespace TeldaRex.Core;

public static class PolicyStore
{
    /// <summary>
    /// Null properties, such as an unset Bedtime, are left out on write.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
    };

    public static string Serialize(TimePolicy policy) => JsonSerializer.Serialize(policy, Options);

    public static TimePolicy Deserialize(string json) => JsonSerializer.Deserialize<TimePolicy>(json, Options) ?? new TimePolicy();

    public static void Save(string path, TimePolicy policy)
    {
        var dir = Path.GetDirectoryName(path);
        // A bare file name has no directory part, so no directory is created.
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        File.WriteAllText(path, Serialize(policy));
    }

    public static TimePolicy Load(string path)
    {
        return File.Exists(path) ? Deserialize(File.ReadAllText(path)) : new TimePolicy();
    }

    public static string DefaultPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "TeldaRex", "policy.json");
}

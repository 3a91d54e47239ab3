/*
 * Checks a signed update manifest and the downloaded installer. Verify caps the envelope size and
 * checks the RSA SHA-256 signature over the base64 payload using the embedded or supplied PEM key.
 * Only after that does it parse and validate the release. VerifyFile then compares the file's size
 * and SHA-256 hash with that release.
 */
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading;

namespace TeldaRex.Core.Updates;

public sealed record SignedRelease(string Payload, string Signature);
public sealed record AgentRelease(string Version, string Url, string Sha256, long Size, DateTimeOffset PublishedAt, string Notes);

/// <summary>Verifies the server manifest with the public key embedded in the assembly.</summary>
public static partial class ReleaseVerifier
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Three-part form, for example 1.4.2, the same shape VersionPattern accepts.
    /// </summary>
    public static string CurrentVersion => typeof(ReleaseVerifier).Assembly.GetName().Version!.ToString(3);
    public static string PublicKey
    {
        get
        {
            using var s = typeof(ReleaseVerifier).Assembly.GetManifestResourceStream("TeldaRex.Core.Updates.update-public.pem")!;
            using var r = new StreamReader(s);
            return r.ReadToEnd();
        }
    }

    public static AgentRelease Verify(string envelope, Uri origin, string? publicKey = null)
    {
        // Anything over 32768 characters is rejected before parsing.
        if (envelope.Length > 32 * 1024) throw new InvalidDataException("Release manifest too large");
        var signed = JsonSerializer.Deserialize<SignedRelease>(envelope, Json) ?? throw new InvalidDataException("Missing manifest");
        var payload = Convert.FromBase64String(signed.Payload);
        using var rsa = RSA.Create();
        rsa.ImportFromPem(publicKey ?? PublicKey);
        // The signature covers the raw payload bytes and is checked before they are deserialized,
        // so no field of an unsigned payload is used.
        if (!rsa.VerifyData(payload, Convert.FromBase64String(signed.Signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            throw new CryptographicException("Invalid release signature");
        var rel = JsonSerializer.Deserialize<AgentRelease>(payload, Json) ?? throw new InvalidDataException("Missing release");
        // The pattern requires exactly three numbers with no leading zeros, so "1.2" and "01.2.3"
        // fail. This keeps the version fit to embed in the URL path below.
        if (!VersionPattern().IsMatch(rel.Version) || !Version.TryParse(rel.Version, out _)) throw new InvalidDataException("Invalid release version");
        // The URL must use HTTPS on the origin's host and port. It must have no credentials, query
        // or fragment, and its path must be exactly, for example,
        // /download/releases/1.4.2/TeldaRex-Setup.exe.
        if (!Uri.TryCreate(rel.Url, UriKind.Absolute, out var url) || url.Scheme != "https" || origin.Scheme != "https" ||
            !string.Equals(url.Host, origin.Host, StringComparison.OrdinalIgnoreCase) || url.Port != origin.Port || url.UserInfo.Length > 0 || url.Query.Length > 0 || url.Fragment.Length > 0 ||
            url.AbsolutePath != $"/download/releases/{rel.Version}/TeldaRex-Setup.exe") throw new InvalidDataException("Unexpected release URL");
        if (rel.Size is < 1024 or > 250_000_000 || !HashPattern().IsMatch(rel.Sha256)) throw new InvalidDataException("Invalid installer size or hash");
        // Notes must be present but may be empty, and PublishedAt may be at most one hour ahead of
        // now.
        if (rel.Notes == null || rel.Notes.Length > 4000 || rel.PublishedAt > DateTimeOffset.UtcNow.AddHours(1)) throw new InvalidDataException("Invalid release metadata");
        return rel;
    }
    /// <summary>
    /// Returns false if either string fails to parse. Parts compare numerically, so "1.10.0" is
    /// newer than "1.9.0".
    /// </summary>
    public static bool IsNewer(string candidate, string current) => Version.TryParse(candidate, out var a) && Version.TryParse(current, out var b) && a > b;
    public static async Task VerifyFile(string path, AgentRelease release, CancellationToken ct = default)
    {
        // The size check runs before hashing. ToHexString gives uppercase, hence the
        // case-insensitive comparison.
        if (new FileInfo(path).Length != release.Size) throw new InvalidDataException("Installer size mismatch");
        await using var file = File.OpenRead(path);
        var hash = await SHA256.HashDataAsync(file, ct);
        if (!string.Equals(Convert.ToHexString(hash), release.Sha256, StringComparison.OrdinalIgnoreCase)) throw new CryptographicException("Installer hash mismatch");
    }
    [GeneratedRegex("^(0|[1-9]\\d*)\\.(0|[1-9]\\d*)\\.(0|[1-9]\\d*)$")] private static partial Regex VersionPattern();
    [GeneratedRegex("^[a-fA-F0-9]{64}$")] private static partial Regex HashPattern();
}

/*
 * Checks ReleaseVerifier, which accepts a release manifest only if its signature verifies against
 * an RSA public key and its fields pass checks. It then confirms a downloaded file's size and
 * SHA-256. The manifests are signed with a key created for this class, and its PEM is passed as
 * the key.
 */
using System.Security.Cryptography;
using System.Text.Json;
using TeldaRex.Core.Updates;

namespace TeldaRex.Tests;

public class ReleaseVerifierTests
{
    private static readonly RSA Key = RSA.Create(2048);
    private static readonly string Pem = Key.ExportSubjectPublicKeyInfoPem();
    private static readonly Uri Origin = new("https://updates.example.test/manifest");
    private static readonly AgentRelease Good = new("1.2.3", "https://updates.example.test/download/releases/1.2.3/TeldaRex-Setup.exe",
        new string('a', 64), 2048, DateTimeOffset.UtcNow.AddDays(-1), "notes");

    /// <summary>
    /// Signs the exact bytes written with ReleaseVerifier.Json, using SHA-256 and PKCS#1 v1.5
    /// padding, then wraps payload and signature as Base64 in SignedRelease JSON, the form Verify
    /// parses.
    /// </summary>
    private static string Sign(AgentRelease release)
    {
        var payload = JsonSerializer.SerializeToUtf8Bytes(release, ReleaseVerifier.Json);
        var signature = Key.SignData(payload, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return JsonSerializer.Serialize(new SignedRelease(Convert.ToBase64String(payload), Convert.ToBase64String(signature)), ReleaseVerifier.Json);
    }

    [Fact]
    public async Task SignedManifestAndItsInstallerPass()
    {
        var path = Path.GetTempFileName();
        var bytes = RandomNumberGenerator.GetBytes(2048);
        File.WriteAllBytes(path, bytes);
        // The real lowercase hex hash of the random bytes replaces Good's Sha256, so the file
        // check can succeed.
        var release = ReleaseVerifier.Verify(Sign(Good with { Sha256 = Convert.ToHexStringLower(SHA256.HashData(bytes)) }), Origin, Pem);
        Assert.Equal("1.2.3", release.Version);
        await ReleaseVerifier.VerifyFile(path, release);

        // A size mismatch fails with InvalidDataException, while a wrong hash at the right size
        // fails with CryptographicException.
        await Assert.ThrowsAsync<InvalidDataException>(() => ReleaseVerifier.VerifyFile(path, release with { Size = 2049 }));
        await Assert.ThrowsAsync<CryptographicException>(() => ReleaseVerifier.VerifyFile(path, Good));
        File.Delete(path);
    }

    [Fact]
    public void BadSignatureOrKeyIsRejected()
    {
        var signed = JsonSerializer.Deserialize<SignedRelease>(Sign(Good), ReleaseVerifier.Json)!;
        var sig = Convert.FromBase64String(signed.Signature);
        sig[0] ^= 1;
        var tampered = JsonSerializer.Serialize(signed with { Signature = Convert.ToBase64String(sig) }, ReleaseVerifier.Json);
        Assert.Throws<CryptographicException>(() => ReleaseVerifier.Verify(tampered, Origin, Pem));
        // Without the test key argument the signature does not verify.
        Assert.Throws<CryptographicException>(() => ReleaseVerifier.Verify(Sign(Good), Origin));
    }

    [Fact]
    public void ManifestFieldsAreChecked()
    {
        // A URL on a different host, on a different port, or outside the manifest's path is
        // rejected.
        foreach (var url in new[] { "https://other.example.test", "https://updates.example.test:8443", "https://updates.example.test/x" })
            Assert.Throws<InvalidDataException>(() => ReleaseVerifier.Verify(Sign(Good with { Url = url + "/download/releases/1.2.3/TeldaRex-Setup.exe" }), Origin, Pem));
        // A version with a leading zero is rejected, as are a size of 1023 bytes, a publish time
        // two hours ahead and a 33 KiB manifest.
        Assert.Throws<InvalidDataException>(() => ReleaseVerifier.Verify(Sign(Good with { Version = "1.02.3" }), Origin, Pem));
        Assert.Throws<InvalidDataException>(() => ReleaseVerifier.Verify(Sign(Good with { Size = 1023 }), Origin, Pem));
        Assert.Throws<InvalidDataException>(() => ReleaseVerifier.Verify(Sign(Good with { PublishedAt = DateTimeOffset.UtcNow.AddHours(2) }), Origin, Pem));
        Assert.Throws<InvalidDataException>(() => ReleaseVerifier.Verify(new string(' ', 33 * 1024), Origin, Pem));
    }

    [Fact]
    public void IsNewerComparesVersions()
    {
        // Versions compare numerically per part, so 1.2.10 is newer than 1.2.9; equal versions and
        // a non-numeric one are reported as not newer rather than throwing.
        Assert.True(ReleaseVerifier.IsNewer("1.2.10", "1.2.9"));
        Assert.False(ReleaseVerifier.IsNewer("1.2.9", "1.2.9"));
        Assert.False(ReleaseVerifier.IsNewer("next", "1.2.9"));
    }
}

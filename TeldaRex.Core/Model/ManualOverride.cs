/*
 * Active while Mode is not None and UntilUtc is null or still in the future.
 */
namespace TeldaRex.Core.Model;

public sealed class ManualOverride
{
    public OverrideMode Mode { get; set; } = OverrideMode.None;

    /// <summary>Stored in UTC.</summary>
    public DateTime? UntilUtc { get; set; }

    public bool IsActive(DateTime utcNow) => Mode != OverrideMode.None && (UntilUtc == null || utcNow < UntilUtc);
}

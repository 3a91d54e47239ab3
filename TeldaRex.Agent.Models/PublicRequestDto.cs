/*
 * Immutable request data: an optional minute count and a kind string.
 */
namespace TeldaRex.Agent.Models
{
    /// <summary>
    /// Minutes may be null, and record equality compares both values.
    /// </summary>
    public sealed record PublicRequestDto(int? Minutes, string Kind);
}

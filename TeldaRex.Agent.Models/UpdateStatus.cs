namespace TeldaRex.Agent.Services;

/// <summary>
/// The update state carried in <see cref="TeldaRex.Agent.Models.StatusDto.Update"/>; no caller reads a member of it yet.
/// </summary>
public sealed record UpdateStatus;

using System;

namespace TeldaRex.Core.Model
{
    /// <summary>
    /// These are bit flags, so sources combine with OR. All is the union of the four named sources.
    /// </summary>
    [Flags]
    public enum WorkSource
    {
        None = 0,
        Aura = 1 << 0,
        Vibe = 1 << 1,
        Argus = 1 << 2,
        Roomer = 1 << 3,
        All = Aura | Vibe | Argus | Roomer,
    }

    public enum OverrideMode
    {
        None = 0,      // без переопределений, действуют расписание/лимит/отбой
        ForceLock = 1, // прямо сейчас жёстко закрыто вручную
        /// <summary>
        /// Without UntilUtc, the override stays open with no time limit.
        /// </summary>
        ForceUnlock = 2, // временно открыто без ограничений до UntilUtc
    }
}

/*
 * Combinable bit flags for causes of death; None is zero, with no bits set.
 */
using System;

namespace Derby.Gameplay
{
    [Flags]
    public enum DeathFlags
    {
        None = 0,
        Impact = 1 << 0,
        Suicide = 1 << 1,
        ContactTimer = 1 << 2
    }
}

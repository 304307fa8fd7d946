/*
 * Bit flags for console commands and variables; CheatProtected and Developer are aliases of Cheat
 * and Dev.
 */
using System;

namespace AlvoLor.Core
{
    [Flags]
    public enum ConFlags
    {
        None = 0,
        Cheat = 1,
        CheatProtected = Cheat,
        DontRecord = 2,
        Dev = 4,
        Developer = Dev,
        User = 8,
        Replicate = 16,
        Server = 32,
        HideFromList = 64
    }
}

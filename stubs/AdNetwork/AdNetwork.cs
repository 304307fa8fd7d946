// Stand-in for the ad network SDK: no ads are available, so every show request answers "not shown" with an error.
using System;

public static class AdNetwork
{
    /// <summary>Asks to show an ad; onClosed would run when a shown ad closes.</summary>
    public static bool Show(string placement, out string error, Action onClosed)
    {
        error = "No ad network is available (placement \"" + placement + "\").";
        return false;
    }
}

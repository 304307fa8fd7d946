using System;
using AlvoLor.Core;

namespace AlvoLor.Ads
{
    public class AdPlacement
    {
        public AdPlacement(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Shows ads through the ad network; a subclass may suppress ads that are not forced.
    /// </summary>
    public class AdManager : Manager<AdManager>
    {
        public static event Action<AdPlacement> OnAdClosed;

        /// <summary>
        /// Returns whether an ad is shown; force shows it even when ads are suppressed.
        /// </summary>
        public static bool ShowAd(string placement, out string error, bool force)
        {
            if (!force && Instance != null && !Instance.CanShowAds())
            {
                error = "Ads are disabled.";
                return false;
            }

            return AdNetwork.Show(placement, out error, () =>
            {
                if (OnAdClosed != null)
                    OnAdClosed(new AdPlacement(placement));
            });
        }

        protected virtual bool CanShowAds()
        {
            return true;
        }
    }
}

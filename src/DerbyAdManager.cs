/*
 * Gates ads on a remove-ads purchase. AwakeManager subscribes to BillingManager's purchase and
 * restore events, and OnDestroy unsubscribes them. A completed purchase of the remove-ads product
 * sets the static AreAdsRemoved flag, and CanShowAds then answers false. A successful restore only
 * marks the player profile as restored and saves it; it does not set the flag here.
 */
using System;
using AlvoLor.Ads;
using AlvoLor.Billing;
using Derby.Progression;
using UnityEngine;

namespace Derby
{
    /// <summary>
    /// Suppresses non-forced ads once the remove-ads product (id "remove_ads") is bought; the flag
    /// is kept in PlayerPrefs.
    /// </summary>
    public class DerbyAdManager : AdManager
    {
        public const string RemoveAdsProductId = "remove_ads";
        private const string AdsRemovedKey = "AdsRemoved";

        public static event Action<bool> OnAreAdsRemovedChanged;

        public static bool AreAdsRemoved
        {
            // Any stored value other than 1 reads as false, including a missing key.
            get { return PlayerPrefs.GetInt(AdsRemovedKey, 0) == 1; }
            private set
            {
                // Setting the value it already has does nothing, so the save and
                // OnAreAdsRemovedChanged happen only on a real change; this class never sets the
                // flag back to false.
                if (value == AreAdsRemoved)
                    return;
                PlayerPrefs.SetInt(AdsRemovedKey, value ? 1 : 0);
                PlayerPrefs.Save();
                if (OnAreAdsRemovedChanged != null)
                    OnAreAdsRemovedChanged(value);
            }
        }

        protected override void AwakeManager()
        {
            base.AwakeManager();
            BillingManager.OnPurchaseCompleted += OnPurchaseCompleted;
            BillingManager.OnPurchasesRestored += OnPurchasesRestored;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            BillingManager.OnPurchaseCompleted -= OnPurchaseCompleted;
            BillingManager.OnPurchasesRestored -= OnPurchasesRestored;
        }

        protected override bool CanShowAds()
        {
            return !AreAdsRemoved;
        }

        private void OnPurchaseCompleted(Product product)
        {
            // A null product or any other product id leaves the flag as it is.
            if (product != null && product.Id == RemoveAdsProductId)
                AreAdsRemoved = true;
        }

        private void OnPurchasesRestored(bool wasSuccessful)
        {
            // A failed restore changes nothing in the profile.
            if (!wasSuccessful)
                return;
            DerbyPlayerProfile.Instance.HavePurchasesBeenRestored = true;
            DerbyPlayerProfile.Instance.Save();
        }
    }
}

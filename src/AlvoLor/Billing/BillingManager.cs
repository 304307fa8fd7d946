/*
 * Sends purchases and restores to the app store and turns its callbacks into Product events.
 * InitiatePurchase remembers each product by id. When the store reports a completed purchase, that
 * id is mapped back to the Product object, or a new Product is created for an id never seen here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoLor.Billing
{
    /// <summary>
    /// A store product, identified by its store id.
    /// </summary>
    public class Product : ScriptableObject
    {
        public string Id;
    }

    public enum PurchaseFailureReason
    {
        Unknown,
        PurchasingUnavailable
    }

    /// <summary>
    /// Buys products from the app store and reports the results.
    /// </summary>
    public static class BillingManager
    {
        private static readonly Dictionary<string, Product> products = new Dictionary<string, Product>();

        static BillingManager()
        {
            // The static constructor subscribes once, so completions are caught from the first use
            // of the class on.
            AppStore.PurchaseCompleted += OnStorePurchaseCompleted;
        }

        public static event Action<Product> OnPurchaseCompleted;
        public static event Action<Product, PurchaseFailureReason> OnPurchaseFailed;
        public static event Action<bool> OnPurchasesRestored;

        public static bool CanRestorePurchases
        {
            get { return AppStore.CanRestore; }
        }

        public static void InitiatePurchase(Product product)
        {
            if (product == null)
            {
                Debug.LogWarning("Cannot purchase: no product.");
                return;
            }

            // A null Id is stored under the empty string, and a later product with the same id
            // replaces the earlier entry.
            products[product.Id ?? string.Empty] = product;
            // Every store error is reported as PurchasingUnavailable; the store's error text only
            // goes to the log.
            AppStore.Purchase(product.Id, (id, error) =>
            {
                Debug.LogWarningFormat("Purchase of {0} failed: {1}", id, error);
                if (OnPurchaseFailed != null)
                    OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
            });
        }

        public static void RestorePurchases()
        {
            AppStore.Restore(ok =>
            {
                if (OnPurchasesRestored != null)
                    OnPurchasesRestored(ok);
            });
        }

        private static void OnStorePurchaseCompleted(string id)
        {
            Product product;
            // An unknown id, for example one from a restored purchase, gets a new Product that is
            // cached, so later completions of that id return the same object.
            if (!products.TryGetValue(id, out product))
            {
                product = ScriptableObject.CreateInstance<Product>();
                product.Id = id;
                products[id] = product;
            }

            if (OnPurchaseCompleted != null)
                OnPurchaseCompleted(product);
        }
    }
}

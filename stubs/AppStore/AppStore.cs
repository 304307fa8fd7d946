// Stand-in for the app store SDK: every purchase answers failed (unpaid); only a test may complete one.
using System;

public static class AppStore
{
    public const string UnavailableError = "The store is not available.";

    /// <summary>Raised with a product id when a purchase completes (only through CompletePurchaseForTest).</summary>
    public static event Action<string> PurchaseCompleted;

    /// <summary>Restoring is offered; like a purchase, it answers failed (nothing paid).</summary>
    public static bool CanRestore
    {
        get { return true; }
    }

    /// <summary>Requests a purchase; onFailed gets the product id and the error.</summary>
    public static void Purchase(string productId, Action<string, string> onFailed)
    {
        onFailed(productId, UnavailableError);
    }

    public static void Restore(Action<bool> onFinished)
    {
        onFinished(false);
    }

    /// <summary>For tests: completes a purchase of the product as if it had been paid.</summary>
    public static void CompletePurchaseForTest(string productId)
    {
        if (PurchaseCompleted != null)
            PurchaseCompleted(productId);
    }
}

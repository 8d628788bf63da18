// Stand-in for the Simple IAP System billing asset (SIS): no store is reached, so every purchase answers
// unpaid, reported through the failure event as a real failure is; only a product that a test's own
// call marked bought (SetPurchase) answers paid, through the success event, and isPurchased.
using System;
using System.Collections.Generic;

namespace SIS
{
    public static class IAPManager
    {
        // product id, and the store's message on a failure
        public static event Action<string> purchaseSucceededEvent;
        public static event Action<string, string> purchaseFailedEvent;

        public static void PurchaseProduct(string productId)
        {
            if (DBManager.isPurchased(productId))
                purchaseSucceededEvent?.Invoke(productId);
            else
                purchaseFailedEvent?.Invoke(productId, "unpaid");
        }

        // a new start of the game (the host's): no listener, nothing bought
        public static void Reset()
        {
            purchaseSucceededEvent = null;
            purchaseFailedEvent = null;
            DBManager._purchased.Clear();
        }

        public static string GetProductLocalPriceString(string productId)
        {
            return "-";
        }
    }

    public static class DBManager
    {
        internal static readonly HashSet<string> _purchased = new HashSet<string>();

        public static bool isPurchased(string productId) { return _purchased.Contains(productId); }
        public static void SetPurchase(string productId) { _purchased.Add(productId); }
    }
}

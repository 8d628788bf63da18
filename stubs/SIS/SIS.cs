// Stand-in for the Simple IAP System billing asset (SIS): no store is reached, so every purchase answers
// unpaid, reported through the failure event as a real failure is; isPurchased is false unless a
// test's own call sets it.
using System;
using System.Collections.Generic;

namespace SIS
{
    public static class IAPManager
    {
        // product id and the store's message
        public static event Action<string, string> purchaseFailedEvent;

        public static void PurchaseProduct(string productId)
        {
            purchaseFailedEvent?.Invoke(productId, "unpaid");
        }

        public static string GetProductLocalPriceString(string productId)
        {
            return "-";
        }
    }

    public static class DBManager
    {
        static readonly HashSet<string> _purchased = new HashSet<string>();

        public static bool isPurchased(string productId) { return _purchased.Contains(productId); }
        public static void SetPurchase(string productId) { _purchased.Add(productId); }
    }
}

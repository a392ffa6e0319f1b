// Stand-in for OpenIAB (OnePF) in-app billing: every purchase answers unpaid unless a test marked it paid.
using System;
using System.Collections.Generic;

namespace OnePF
{
    public static class OpenIAB
    {
        public static event Action<string> purchaseSucceededEvent;
        public static event Action<string> purchaseFailedEvent;

        private static readonly HashSet<string> s_PaidForTests = new HashSet<string>();

        public static void purchaseProduct(string sku, string developerPayload)
        {
            bool paid;
            lock (s_PaidForTests) paid = sku != null && s_PaidForTests.Remove(sku);
            if (paid)
            {
                if (purchaseSucceededEvent != null) purchaseSucceededEvent(sku);
            }
            else if (purchaseFailedEvent != null) purchaseFailedEvent("unpaid");
        }

        /// <summary>Only tests may call this: the next purchase of sku succeeds, once.</summary>
        public static void TestMarkPaid(string sku)
        {
            lock (s_PaidForTests) s_PaidForTests.Add(sku);
        }
    }
}

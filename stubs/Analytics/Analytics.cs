// Stand-in for Google Universal Analytics for Unity: each hit is logged, nothing is sent.
using System.Globalization;
using UnityEngine;

public static class Analytics
{
    public static GoogleUniversalAnalytics gua = new GoogleUniversalAnalytics();
}

public class GoogleUniversalAnalytics
{
    public void sendEventHit(string category, string action, string label = null, int value = -1)
    {
        Debug.Log("Analytics event hit: category=" + category + " action=" + action
            + (label != null ? " label=" + label : "") + (value >= 0 ? " value=" + value : ""));
    }

    public void sendItemHit(string transactionId, string itemName, double price, int quantity, string itemCode, string itemCategory, string currencyCode)
    {
        Debug.Log("Analytics item hit: transaction=" + transactionId + " item=" + itemName + " price="
            + price.ToString(CultureInfo.InvariantCulture) + " quantity=" + quantity + " code=" + itemCode
            + " category=" + itemCategory + " currency=" + currencyCode);
    }
}

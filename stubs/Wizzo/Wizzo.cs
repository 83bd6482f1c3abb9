// Stand-in for the Wizzo tracking SDK (Wizzo, Wizzo.ACTION, Wizzo.PURCHASETYPE), written from the
// game's WizzoController: records and prints each event.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Wizzo
{
    public enum ACTION
    {
        LEVELCOMPLETE,
        ACHIEVEMENT
    }

    public enum PURCHASETYPE
    {
        REMOVE_ADS,
        EXTRA_CONTENT,
        ITEM_BUNDLES
    }

    // Every event of this run, e.g. "action LEVELCOMPLETE",
    // "purchase 1.99 USD GPA.1 REMOVE_ADS com.example.removeads".
    public static List<string> Events = new List<string>();

    static Wizzo()
    {
        Engine.OnReset(() => Events.Clear());
    }

    public static void TrackAction(ACTION action)
    {
        Record("action " + action);
    }

    public static void TrackPurchase(float price, string currency, string orderId, PURCHASETYPE type, string sku, string receipt)
    {
        Record("purchase " + price.ToString(CultureInfo.InvariantCulture) + " " + currency + " " + orderId + " " + type + " " + sku);
    }

    private static void Record(string text)
    {
        Events.Add(text);
        Debug.Log("Wizzo: " + text);
    }
}

// Stand-ins for the phone's services: adverts (AdHandler), analytics (GoogleAnalytics), the
// cross-promotion banners (IAS_Manager), billing (IAB_Manager) and the screen density (JarLoader).
// Nothing is rebuilt: each keeps what it was told and prints one line a call.
using System.Collections.Generic;
using UnityEngine;

public static class AdHandler
{
    public static bool bannerShown;
    public static bool interstitialReady;

    public static void init(bool testMode) { Debug.Log("AdHandler.init(" + testMode + ")"); }

    public static void showAdvert(bool top, bool smart)
    {
        bannerShown = true;
        Debug.Log("AdHandler.showAdvert: banner on");
    }

    public static void hideAdvert()
    {
        bannerShown = false;
        Debug.Log("AdHandler.hideAdvert: banner off");
    }

    public static void showInterstitial(bool cache)
    {
        interstitialReady = true;
        Debug.Log("AdHandler.showInterstitial: interstitial requested");
    }

    public static void showInterstitialIfReady()
    {
        Debug.Log("AdHandler.showInterstitialIfReady: " + (interstitialReady ? "shown" : "none ready"));
        interstitialReady = false;
    }
}

public class GoogleAnalytics : MonoBehaviour
{
    public static GoogleAnalytics Instance;

    void Awake() { Instance = this; }

    public void LogEvent(string category, string action) { Debug.Log("GoogleAnalytics.LogEvent: " + category + ", " + action); }

    public void LogScreen(string screen) { Debug.Log("GoogleAnalytics.LogScreen: " + screen); }
}

public class IAS_Manager : MonoBehaviour
{
    public static IAS_Manager Instance;

    void Awake() { Instance = this; }

    public void ResetMainBanners() { Debug.Log("IAS_Manager.ResetMainBanners"); }

    public void ResetBackscreenBanners() { Debug.Log("IAS_Manager.ResetBackscreenBanners"); }
}

/// <summary>
/// Billing. It answers unpaid: every purchase is refused and nothing is bought; only a test's own
/// call to markBoughtForTest marks an item bought.
/// </summary>
public class IAB_Manager : MonoBehaviour
{
    public class ItemDetails
    {
        public string ProductID;
    }

    public static IAB_Manager Instance;
    public List<ItemDetails> ItemDetailsList = new List<ItemDetails>();
    static HashSet<string> bought = new HashSet<string>();

    void Awake() { Instance = this; }

    public static void purchaseItem(string productID) { Debug.Log("IAB_Manager.purchaseItem(" + productID + "): refused, not paid"); }

    public static bool CheckPurchase(string productID) { return bought.Contains(productID); }

    public static bool boughtOneThing() { return bought.Count > 0; }

    internal static void markBoughtForTest(string productID) { bought.Add(productID); }
}

public static class JarLoader
{
    // The phone's screen density; 0 when unknown. The host may set it.
    public static float density;

    public static float GetDensity() { return density; }
}

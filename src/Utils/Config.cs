namespace ISOCraft.Android.Utils;

public static class Config
{
    public static bool EnableAds = true;
    public static bool EnableAdsTest = true;
    // The publisher's own banner unit id; until it is set, the test unit serves.
    public static string AdUnitId = "";
    public static string AdUnitIdTest = "ca-app-pub-3940256099942544/6300978111";
}

using Android.App;
using Android.Content;
using ISOCraft.Android.Utils;

namespace ISOCraft.Android.License;

public static class AppLicense
{
    // Shows the licence when forced or while it is not yet accepted; only SetFirstLaunch accepts it.
    public static bool ShowLicense(Activity activity, string text, bool forceShow, string okText, EventHandler<DialogClickEventArgs> ok,
        string exitText = null, EventHandler<DialogClickEventArgs> exit = null) =>
        Show(activity, "license", activity.GetString(Resource.String.LICENSE), text, forceShow, okText, ok, exitText, exit);

    internal static bool Show(Activity activity, string key, string title, string text, bool forceShow, string okText,
        EventHandler<DialogClickEventArgs> ok, string exitText, EventHandler<DialogClickEventArgs> exit)
    {
        if (!forceShow && Accepted(activity, key))
            return false;
        ActivityCommon.PromptDialog(activity, title, text, okText, ok, exitText, exit);
        return true;
    }

    internal static bool Accepted(Context context, string key) => Preferences(context).GetBoolean(key, false);

    internal static void Accept(Context context, string key) => Preferences(context).Edit().PutBoolean(key, true).Apply();

    private static ISharedPreferences Preferences(Context context) => context.GetSharedPreferences("accepted", FileCreationMode.Private);

    public static string GetLicenseHeader(Context context) => context.GetString(Resource.String.app_name) + "\n\n";

    public static string GetLicenseText(Context context, int rawId)
    {
        using var reader = new StreamReader(context.Resources.OpenRawResource(rawId));
        return reader.ReadToEnd();
    }

    public static void SetFirstLaunch(Context context) => Accept(context, "license");
}

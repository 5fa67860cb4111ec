using Android.App;
using Android.Content;
using ISOCraft.Android.License;

namespace ISOCraft.Android.Privacy;

public static class AppPrivacy
{
    // Shows the policy when forced or while it is not yet accepted; only SetFirstLaunch accepts it.
    public static bool ShowPrivacyPolicy(Activity activity, bool forceShow, string okText, EventHandler<DialogClickEventArgs> ok,
        string exitText, EventHandler<DialogClickEventArgs> exit) =>
        AppLicense.Show(activity, "privacy", activity.GetString(Resource.String.PRIVACY_POLICY),
            activity.GetString(Resource.String.PRIVACY_POLICY_TEXT), forceShow, okText, ok, exitText, exit);

    public static void SetFirstLaunch(Context context) => AppLicense.Accept(context, "privacy");
}

using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace ISOCraft.Android.Src.Settings;

[Activity(Label = "@string/SETTINGS", Theme = "@style/AppTheme")]
public class SettingsActivity : AppCompatActivity
{
    protected override void OnCreate(Bundle bundle)
    {
        base.OnCreate(bundle);
        SetContentView(Resource.Layout.settings);
        ISOSettings settings = ISOSettings.getInstance();

        CheckBox showThumbnails = FindViewById<CheckBox>(Resource.Id.showThumbnails);
        showThumbnails.Checked = settings.GetShowThumbnails();
        showThumbnails.Click += (s, e) => settings.SetShowThumbnails(showThumbnails.Checked);

        CheckBox useJoliet = FindViewById<CheckBox>(Resource.Id.useJoliet);
        useJoliet.Checked = settings.GetUseJoliet();
        useJoliet.Click += (s, e) => settings.SetUseJoliet(useJoliet.Checked);
    }
}

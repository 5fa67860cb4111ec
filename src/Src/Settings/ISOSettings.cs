using Android.App;
using Android.Content;

namespace ISOCraft.Android.Src.Settings;

// The app's settings, kept in its SharedPreferences.
public class ISOSettings
{
    private static readonly ISOSettings instance = new();

    public static ISOSettings getInstance() => instance;

    private static ISharedPreferences Preferences => Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);

    public bool GetShowThumbnails() => Preferences.GetBoolean("showThumbnails", true);
    public void SetShowThumbnails(bool value) => Preferences.Edit().PutBoolean("showThumbnails", value).Apply();
    public bool GetUseJoliet() => Preferences.GetBoolean("useJoliet", true);
    public void SetUseJoliet(bool value) => Preferences.Edit().PutBoolean("useJoliet", value).Apply();
    public string GetExportLastDir() => Preferences.GetString("exportLastDir", null);
    public void SetExportLastDir(string value) => Preferences.Edit().PutString("exportLastDir", value).Apply();
    public string GetImportLastFile() => Preferences.GetString("importLastFile", null);
    public void SetImportLastFile(string value) => Preferences.Edit().PutString("importLastFile", value).Apply();
}

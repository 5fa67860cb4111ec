using Android.App;
using Android.Content;
using Android.Widget;
using AndroidX.DocumentFile.Provider;
using ISOCraft.Android.FS;
using ISOCraft.Android.Src.Settings;

namespace ISOCraft.Android.Utils;

public static class ActivityCommon
{
    // A null button text leaves that button out.
    public static void PromptDialog(Activity activity, string title, string body, string button1, EventHandler<DialogClickEventArgs> handler1,
        string button2, EventHandler<DialogClickEventArgs> handler2)
    {
        var builder = new AlertDialog.Builder(activity).SetTitle(title).SetMessage(body);
        if (button1 != null)
            builder.SetPositiveButton(button1, handler1);
        if (button2 != null)
            builder.SetNegativeButton(button2, handler2);
        builder.Show();
    }

    public static void PromptText(Activity activity, string title, string text, Action<string> onOk)
    {
        var input = new EditText(activity) { Text = text };
        new AlertDialog.Builder(activity).SetTitle(title).SetView(input)
            .SetPositiveButton(activity.GetString(Resource.String.OK), (s, e) => onOk(input.Text))
            .SetNegativeButton(activity.GetString(Resource.String.CANCEL), null)
            .Show();
    }

    public static void PromptImport(Activity activity)
    {
        string lastDir = ISOSettings.getInstance().GetImportLastFile();
        PromptDialog(activity, activity.GetString(Resource.String.ADD_FILES), null,
            activity.GetString(Resource.String.FILES),
            (s, e) => AndroidFileChooser.PromptSAFOpenDocument(activity, false, lastDir, AndroidFileChooser.RequestImportFiles),
            activity.GetString(Resource.String.FOLDER),
            (s, e) => AndroidFileChooser.PromptSAFOpenDocument(activity, true, lastDir, AndroidFileChooser.RequestImportFolder));
    }

    public static DocumentFile GetOutputDir(Activity activity, Intent data) => DocumentFile.FromTreeUri(activity, data.Data);
}

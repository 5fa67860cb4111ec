using Android.App;
using Android.Content;
using Android.Provider;
using AndroidX.DocumentFile.Provider;

namespace ISOCraft.Android.FS;

public static class AndroidFileChooser
{
    public const int RequestOpenISO = 2001;
    public const int RequestExtractISO = 2002;
    public const int RequestImportFiles = 2003;
    public const int RequestImportFolder = 2004;
    public const int RequestExportFolder = 2005;

    // The system picker: a folder tree, or one document (several when single is false), starting at lastDir.
    public static void PromptSAFOpenDocument(Activity activity, bool folder, string lastDir, int requestCode, bool single = false, string mimeType = "*/*")
    {
        Intent intent = new Intent(folder ? Intent.ActionOpenDocumentTree : Intent.ActionOpenDocument);
        if (!folder)
        {
            intent.AddCategory(Intent.CategoryOpenable).SetType(mimeType).PutExtra(Intent.ExtraAllowMultiple, !single);
        }
        if (lastDir != null)
        {
            intent.PutExtra(DocumentsContract.ExtraInitialUri, global::Android.Net.Uri.Parse(lastDir));
        }
        activity.StartActivityForResult(intent, requestCode);
    }

    public static AndroidFile[] GetFilesFromIntent(Activity activity, Intent data, bool folder = false)
    {
        var uris = data.ClipData == null ? new[] { data.Data }
            : Enumerable.Range(0, data.ClipData.ItemCount).Select(i => data.ClipData.GetItemAt(i).Uri).ToArray();
        return uris.Select(u => new AndroidFile(folder ? DocumentFile.FromTreeUri(activity, u) : DocumentFile.FromSingleUri(activity, u))).ToArray();
    }
}

// Stand-in for the Android platform: contexts, intents, preferences, URIs and documents, over the real file system.
using System.Text.Json;
using Android.App;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public Res.Resources Resources => new();
        public ContentResolver ContentResolver => new();

        public string GetString(int id) => ResourceTable.String(id);

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (Device.Prefs)
            {
                return Device.Prefs.TryGetValue(name, out var p) ? p : Device.Prefs[name] = new SharedPreferences(Path.Combine(Device.DataDir, name + ".json"));
            }
        }

        public void StartActivity(Intent intent) => Device.StartActivity(intent);
        public bool BindService(Intent service, IServiceConnection connection, Bind flags) => Device.Bind(service, connection);
        public void UnbindService(IServiceConnection connection) => Device.Unbind(connection);
    }

    public enum FileCreationMode { Private }

    public enum Bind { AutoCreate = 1 }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }

    // Kept as a file in the data folder, so values outlive a restart.
    internal class SharedPreferences(string path) : ISharedPreferences, ISharedPreferencesEditor
    {
        private readonly Dictionary<string, string> values = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new();

        public bool GetBoolean(string key, bool defValue) => bool.Parse(GetString(key, defValue.ToString()));
        public string GetString(string key, string defValue) { lock (values) return values.GetValueOrDefault(key, defValue); }
        /// <summary>
        /// Edit returns the preferences object itself, so each Put is visible to GetString at once,
        /// whereas on Android an editor's changes stay hidden until Apply or Commit.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => PutString(key, value.ToString());
        public ISharedPreferencesEditor PutString(string key, string value) { lock (values) values[key] = value; return this; }
        /// <summary>
        /// Writes the whole map to disk before returning, whereas Android's Apply updates memory
        /// and writes the file in the background.
        /// </summary>
        public void Apply() { lock (values) File.WriteAllText(path, JsonSerializer.Serialize(values)); }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionOpenDocumentTree = "android.intent.action.OPEN_DOCUMENT_TREE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, System.Type type) { Component = type; }

        public string Action { get; set; }
        public Net.Uri Data { get; set; }
        public ClipData ClipData { get; set; }
        public string Type { get; set; }
        public System.Type Component { get; set; }
        public Dictionary<string, object> Extras { get; } = new();

        /// <summary>
        /// The category is dropped here, whereas Android adds it to the intent's categories.
        /// </summary>
        public Intent AddCategory(string category) => this;
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string name, object value) { Extras[name] = value; return this; }
    }

    public class ClipData(Net.Uri[] uris) : Java.Lang.Object
    {
        public int ItemCount => uris.Length;
        public Item GetItemAt(int index) => new(uris[index]);

        public class Item(Net.Uri uri)
        {
            public Net.Uri Uri => uri;
        }
    }

    public class ContentResolver
    {
        public const string SchemeFile = "file";
        public const string SchemeContent = "content";

        public Stream OpenInputStream(Net.Uri uri) => File.OpenRead(uri.Path);
        /// <summary>
        /// Ignores the mode and always creates or truncates the file at the URI's path, whatever
        /// the scheme, whereas Android honours modes such as "wa" for append and resolves content
        /// URIs through their provider.
        /// </summary>
        public Stream OpenOutputStream(Net.Uri uri, string mode) => File.Create(uri.Path);
    }

    public class ComponentName : Java.Lang.Object
    {
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, OS.IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public class DialogClickEventArgs(int which) : EventArgs
    {
        public int Which => which;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum Permission { Granted = 0, Denied = -1 }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Stream OpenRawResource(int id) => File.OpenRead(ResourceTable.File("raw", id));
    }
}

namespace Android.Net
{
    public class Uri(string text) : Java.Lang.Object
    {
        public static Uri Parse(string text) => new(text);
        internal static Uri FromPath(string path) => new(new System.Uri(path).AbsoluteUri);
        public string Path => new System.Uri(text).LocalPath;
        public override string ToString() => text;
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public enum BuildVersionCodes { Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports level 34, whereas Android gives the level of the running device.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }
}

namespace Android.Provider
{
    public static class DocumentsContract
    {
        public const string ExtraInitialUri = "android.provider.extra.INITIAL_URI";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace AndroidX.Core.Content
{
    // A permission is denied until the app asks for it; asking grants it.
    public static class PermissionChecker
    {
        public static int CheckSelfPermission(Android.Content.Context context, string permission) =>
            Device.Granted.Contains(permission) ? 0 : -1;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
        /// <summary>
        /// Grants every requested permission at once and shows nothing, whereas Android asks the
        /// user and reports the outcome to the activity's permission result callback.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Device.Granted.UnionWith(permissions);
    }
}

namespace AndroidX.DocumentFile.Provider
{
    // A document on the real file system; after RenameTo it points at the new name, as on a phone.
    public class DocumentFile(string path)
    {
        public static DocumentFile FromSingleUri(Android.Content.Context context, Android.Net.Uri uri) => new(uri.Path);
        public static DocumentFile FromTreeUri(Android.Content.Context context, Android.Net.Uri uri) => new(uri.Path);

        public Android.Net.Uri Uri => Android.Net.Uri.FromPath(path);
        public string Name => Path.GetFileName(path);
        public bool IsDirectory => Directory.Exists(path);
        public long Length() => File.Exists(path) ? new FileInfo(path).Length : 0;
        public long LastModified() => new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds();
        public bool Exists() => File.Exists(path) || IsDirectory;
        /// <summary>
        /// Removes only files and returns true whenever File.Delete doesn't throw, whereas
        /// DocumentFile can delete folders and returns false on failure.
        /// </summary>
        public bool Delete() { File.Delete(path); return true; }

        public bool RenameTo(string name)
        {
            string to = Path.Combine(Path.GetDirectoryName(path), name);
            File.Move(path, to, true);
            path = to;
            return true;
        }

        public DocumentFile FindFile(string name) => new DocumentFile(Path.Combine(path, name)) is var f && f.Exists() ? f : null;
        public DocumentFile[] ListFiles() => Directory.GetFileSystemEntries(path).Order().Select(p => new DocumentFile(p)).ToArray();

        /// <summary>
        /// Ignores mimeType and empties any existing file of that name, whereas an Android document
        /// provider picks a new unique name.
        /// </summary>
        public DocumentFile CreateFile(string mimeType, string name)
        {
            File.Create(Path.Combine(path, name)).Dispose();
            return new(Path.Combine(path, name));
        }

        public DocumentFile CreateDirectory(string name) => new(Directory.CreateDirectory(Path.Combine(path, name)).FullName);
    }
}

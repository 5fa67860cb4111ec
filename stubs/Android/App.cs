// Stand-in for the Android platform: activities, services, dialogs and toasts, on one UI thread.
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label, Icon, Theme;
        public bool MainLauncher;
        public ConfigChanges ConfigurationChanges;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Categories, DataSchemes;
        public string DataMimeType;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        internal readonly HashSet<View> contextMenuViews = new();

        public Intent Intent { get; set; }
        public string Title { get; set; }
        public View Content { get; private set; }
        public List<AlertDialog> Dialogs { get; } = new();
        public Menu ContextMenu { get; set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        [Obsolete]
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layoutResID) => Content = LayoutInflater.From(this).Inflate(layoutResID, null, false);
        public View FindViewById(int id) => Content.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public void RunOnUiThread(Java.Lang.Runnable action) => Device.Post(action.Run);
        public void RunOnUiThread(System.Action action) => Device.Post(action);
        public void RegisterForContextMenu(View view) => contextMenuViews.Add(view);
        public void StartActivityForResult(Intent intent, int requestCode) => Device.Pick = (this, intent, requestCode);
        public void Finish() => Device.Activities.Remove(this);
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnDestroy() { }
    }

    public class AlertDialog : Java.Lang.Object
    {
        private Activity owner;

        public string Title { get; private set; }
        public string Message { get; private set; }
        public View View { get; private set; }
        public List<(string Text, EventHandler<DialogClickEventArgs> Handler, int Which)> Buttons { get; } = new();

        public void Show() => owner.Dialogs.Add(this);
        public void Dismiss() => owner.Dialogs.Remove(this);

        // A button calls its handler, then dismisses the dialog.
        public void Press(string text)
        {
            var button = Buttons.First(b => b.Text.Equals(text, StringComparison.OrdinalIgnoreCase));
            button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
            Dismiss();
        }

        public class Builder(Context context)
        {
            private readonly AlertDialog dialog = new() { owner = (Activity)context };

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetView(View view) { dialog.View = view; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons.Add((text, handler, -1)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons.Add((text, handler, -2)); return this; }
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }

    // The phone's side of the stand-in: the UI thread, the activity stack, bound services, toasts and
    // the document picker, as the launcher drives and reads them.
    public static class Device
    {
        private static BlockingCollection<System.Action> queue;
        private static System.Threading.Thread ui;
        private static int pending, baseline;
        private static readonly Dictionary<IServiceConnection, Service> bound = new();
        internal static int Tasks;
        [ThreadStatic] internal static bool OnTask;
        internal static string DataDir;
        internal static readonly HashSet<string> Granted = new();
        internal static readonly Dictionary<string, SharedPreferences> Prefs = new();

        public static List<Activity> Activities { get; } = new();
        public static List<string> Toasts { get; } = new();
        public static (Activity Activity, Intent Intent, int RequestCode)? Pick { get; internal set; }
        public static bool Ended => Activities.Count == 0;
        // What the screen shows, as the launcher reads it; quiet waits until it stops changing.
        public static Func<string> Screen { get; set; } = () => "";

        // Starts the app afresh: its settings live in the folder ANDROID_DATA_DIR names, or a new one.
        public static void Start(System.Type main, Intent intent)
        {
            baseline = Busy();
            var q = queue = new();
            ui = new System.Threading.Thread(() => { foreach (var a in q.GetConsumingEnumerable()) a(); }) { IsBackground = true };
            ui.Start();
            Activities.Clear();
            Toasts.Clear();
            Pick = null;
            Granted.Clear();
            Prefs.Clear();
            bound.Clear();
            DataDir = Environment.GetEnvironmentVariable("ANDROID_DATA_DIR") ?? Directory.CreateTempSubdirectory().FullName;
            ResourceTable.Load(main.Assembly);
            Application.Context = new Application();
            intent.Component = main;
            StartActivity(intent);
            Quiet();
        }

        public static void Enqueue(System.Action action)
        {
            bool counted = !OnTask;
            if (counted)
                Interlocked.Increment(ref pending);
            queue.Add(() =>
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine(e); }
                finally { if (counted) Interlocked.Decrement(ref pending); }
            });
        }

        public static void Post(System.Action action)
        {
            if (System.Threading.Thread.CurrentThread == ui)
                action();
            else
                Enqueue(action);
        }

        public static T Call<T>(Func<T> f)
        {
            T result = default;
            using var done = new ManualResetEventSlim();
            Enqueue(() => { try { result = f(); } finally { done.Set(); } });
            done.Wait();
            return result;
        }

        // Runs a user's action on the UI thread, then waits until the screen has stopped changing:
        // nothing queued for the UI, no thumbnail or pool work beyond what ran before the app started,
        // and the same screen for a while, unless a task is running: it goes on.
        public static void Do(System.Action action)
        {
            Enqueue(action);
            Quiet();
        }

        public static void Quiet()
        {
            int calm = 0;
            string last = null;
            for (int tries = 0; calm < 6 && tries < 400; tries++)
            {
                System.Threading.Thread.Sleep(25);
                string now = Call(Screen);
                bool still = pending == 0 && Java.Util.Concurrent.Executors.Active == 0 && ThreadPool.PendingWorkItemCount == 0
                    && Busy() <= baseline && (now == last || Tasks > 0);
                last = now;
                calm = still ? calm + 1 : 0;
            }
        }

        private static int Busy()
        {
            ThreadPool.GetAvailableThreads(out int free, out _);
            ThreadPool.GetMaxThreads(out int max, out _);
            return max - free;
        }

        public static void WaitTasks()
        {
            while (Tasks > 0)
                System.Threading.Thread.Sleep(25);
            Quiet();
        }

        internal static void StartActivity(Intent intent) => Enqueue(() =>
        {
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.Title = ResourceTable.Text(intent.Component.GetCustomAttribute<ActivityAttribute>()?.Label ?? "");
            Activities.Add(activity);
            activity.OnCreate(null);
        });

        // The picked paths come back as file URIs (several in ClipData); none cancels.
        public static void Choose(string[] paths)
        {
            var (activity, _, code) = Pick.Value;
            Pick = null;
            var uris = paths?.Select(Net.Uri.FromPath).ToArray();
            activity.OnActivityResult(code, uris == null ? Result.Canceled : Result.Ok,
                uris == null ? null : new Intent { Data = uris[0], ClipData = uris.Length > 1 ? new ClipData(uris) : null });
        }

        internal static bool Bind(Intent intent, IServiceConnection connection)
        {
            Enqueue(() =>
            {
                var service = bound.Values.FirstOrDefault(s => s.GetType() == intent.Component);
                if (service == null)
                {
                    service = (Service)Activator.CreateInstance(intent.Component);
                    service.OnCreate();
                }
                bound[connection] = service;
                IBinder binder = service.OnBind(intent);
                Enqueue(() => connection.OnServiceConnected(new ComponentName(), binder));
            });
            return true;
        }

        internal static void Unbind(IServiceConnection connection) => Post(() =>
        {
            if (bound.Remove(connection, out var service) && !bound.ContainsValue(service))
            {
                service.OnUnbind(null);
                service.OnDestroy();
            }
        });
    }

    // The app's generated Resource ids, their names, and the resource files copied beside the app.
    public static class ResourceTable
    {
        private static readonly Dictionary<int, string> names = new();
        private static readonly Dictionary<string, int> ids = new();
        private static Dictionary<string, string> strings;
        private static string Dir => Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void Load(Assembly app)
        {
            foreach (var kind in app.GetTypes().First(t => t.Name == "Resource").GetNestedTypes())
            {
                foreach (var field in kind.GetFields())
                {
                    names[(int)field.GetValue(null)] = field.Name;
                    ids[kind.Name + "/" + field.Name] = (int)field.GetValue(null);
                }
            }
            strings = XElement.Load(Path.Combine(Dir, "values", "strings.xml")).Elements("string")
                .ToDictionary(e => (string)e.Attribute("name"), e => e.Value.Replace("\\n", "\n").Replace("\\'", "'"));
        }

        public static string Name(int id) => names[id];
        public static int Id(string kind, string name) => ids[kind + "/" + name];
        internal static string String(int id) => strings[names[id]];
        internal static string Text(string s) => s.StartsWith("@string/") ? strings[s.Substring(8)] : s;
        internal static string File(string folder, int id) =>
            Directory.GetFiles(Path.Combine(Dir, folder)).First(f => Path.GetFileNameWithoutExtension(f) == Name(id));
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        private ActionBar actionBar;

        public ActionBar SupportActionBar => actionBar ??= new ActionBar(this);
    }

    public class ActionBar(Android.App.Activity activity)
    {
        public string Title { get => activity.Title; set => activity.Title = value; }
        public void SetLogo(int resId) { }
        public void SetDisplayUseLogoEnabled(bool useLogo) { }
        public void SetDisplayShowHomeEnabled(bool showHome) { }
    }
}

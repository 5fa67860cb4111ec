// Stand-in for the Android platform: views built from the layout XML, menus, widgets and RecyclerView.
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Gone = 8 }

    public enum ShowAsAction { Never = 0 }

    public class View(Context context) : Java.Lang.Object
    {
        public Context Context => context;
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public object Tag { get; set; }
        public ViewGroup Parent { get; internal set; }
        public Animation Animation { get; private set; }

        public event EventHandler Click;
        public event EventHandler LongClick;

        /// <summary>
        /// Both return true even when no handler is attached, whereas Android returns true only
        /// when a listener was called.
        /// </summary>
        public virtual bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return true; }
        public bool PerformLongClick() { LongClick?.Invoke(this, EventArgs.Empty); return true; }
        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        /// <summary>
        /// Only records the animation, whereas Android's view would play it.
        /// </summary>
        public void StartAnimation(Animation animation) => Animation = animation;

        // Builds the menu in the activity that registered this view or a parent of it.
        public bool ShowContextMenu()
        {
            var activity = (Activity)context;
            View v = this;
            while (v != null && !activity.contextMenuViews.Contains(v))
                v = v.Parent;
            if (v == null)
                return false;
            var menu = new Menu();
            activity.OnCreateContextMenu(menu, v, null);
            activity.ContextMenu = menu;
            return true;
        }
    }

    public class ViewGroup(Context context) : View(context)
    {
        public List<View> Children { get; } = new();

        public void AddView(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        public override View FindViewById(int id) => base.FindViewById(id) ?? Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
    }

    public class LayoutInflater(Context context)
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public static LayoutInflater From(Context context) => new(context);

        /// <summary>
        /// Ignores root and attachToRoot and never adds the result to a parent, whereas Android
        /// attaches it to root when attachToRoot is true.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Build(XElement.Load(ResourceTable.File("layout", resource)));

        private View Build(XElement e)
        {
            View v = e.Name.LocalName.Split('.').Last() switch
            {
                "LinearLayout" => new LinearLayout(context),
                "TextView" => new TextView(context),
                "ImageView" => new ImageView(context),
                "ImageButton" => new ImageButton(context),
                "ProgressBar" => new ProgressBar(context),
                "CheckBox" => new CheckBox(context),
                "RecyclerView" => new RecyclerView(context),
                _ => new View(context)
            };
            if ((string)e.Attribute(android + "id") is { } id)
                v.Id = ResourceTable.Id("Id", id.Split('/')[1]);
            if (v is TextView text)
                text.Text = ResourceTable.Text((string)e.Attribute(android + "text") ?? "");
            foreach (XElement child in e.Elements())
                ((ViewGroup)v).AddView(Build(child));
            return v;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        IMenuItem SetIcon(int iconRes);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    public interface IMenu
    {
        void Clear();
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    public interface IContextMenu : IMenu
    {
        IContextMenu SetHeaderTitle(string title);
    }

    public interface IContextMenuContextMenuInfo
    {
    }

    public class Menu : Java.Lang.Object, IContextMenu
    {
        public string HeaderTitle { get; private set; }
        public List<IMenuItem> Items { get; } = new();

        public void Clear() => Items.Clear();

        /// <summary>
        /// groupId and order are ignored, so items stay in the order they were added, whereas
        /// Android sorts them by order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(itemId, title);
            Items.Add(item);
            return item;
        }

        public IContextMenu SetHeaderTitle(string title)
        {
            HeaderTitle = title;
            return this;
        }

        private class MenuItem(int itemId, string title) : IMenuItem
        {
            public int ItemId => itemId;
            public string Title => title;
            public IMenuItem SetIcon(int iconRes) => this;
            public void SetShowAsAction(ShowAsAction actionEnum) { }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class LinearLayout(Context context) : ViewGroup(context)
    {
    }

    public class TextView(Context context) : View(context)
    {
        public string Text { get; set; } = "";
    }

    public class EditText(Context context) : TextView(context)
    {
    }

    public class CheckBox(Context context) : TextView(context)
    {
        public bool Checked { get; set; }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }
    }

    public class ImageView(Context context) : View(context)
    {
        public int ImageResource { get; private set; }
        public Bitmap Bitmap { get; private set; }
        public Color? Tint { get; private set; }

        public void SetImageResource(int resId) { ImageResource = resId; Bitmap = null; }
        public void SetImageBitmap(Bitmap bitmap) { Bitmap = bitmap; ImageResource = 0; }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => Tint = color;
        /// <summary>
        /// Any filter clears the recorded tint instead of being applied.
        /// </summary>
        public void SetColorFilter(ColorFilter filter) => Tint = null;
    }

    public class ImageButton(Context context) : ImageView(context)
    {
    }

    public class ProgressBar(Context context) : View(context)
    {
        public int Progress { get; set; }
    }

    public enum ToastLength { Short, Long }

    public class Toast(string text)
    {
        public static Toast MakeText(Context context, string text, ToastLength duration) => new(text);
        /// <summary>
        /// Records the text for the launcher to print instead of showing it, and the duration is
        /// ignored.
        /// </summary>
        public void Show() { lock (Device.Toasts) Device.Toasts.Add(text); }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    using Android.Views;

    // Creates and binds the rows a phone screen shows: 12 from the first visible position.
    public class RecyclerView(Context context) : ViewGroup(context)
    {
        private Adapter adapter;

        public LayoutManager Layout { get; private set; }
        public int FirstVisible { get; private set; }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter = adapter;
            adapter.view = this;
            Refresh();
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            Layout = layout;
            Refresh();
        }

        public void ScrollToPosition(int position)
        {
            FirstVisible = position;
            Refresh();
        }

        private void Refresh()
        {
            Children.Clear();
            for (int i = FirstVisible; i < Math.Min(FirstVisible + 12, adapter.ItemCount); i++)
            {
                // Always asks for view type 0 and creates a fresh holder for every row on each
                // refresh, whereas Android asks the adapter for each row's type and reuses
                // holders.
                ViewHolder holder = adapter.OnCreateViewHolder(this, 0);
                holder.LayoutPosition = i;
                AddView(holder.ItemView);
                adapter.OnBindViewHolder(holder, i);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView view;

            public abstract int ItemCount { get; }
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public void NotifyDataSetChanged() => view?.Refresh();
        }

        public class ViewHolder(View itemView) : Java.Lang.Object
        {
            public View ItemView => itemView;
            public int LayoutPosition { get; internal set; }
        }

        public class LayoutManager : Java.Lang.Object
        {
        }
    }

    public class GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : RecyclerView.LayoutManager
    {
        public const int Vertical = 1;

        public int SpanCount => spanCount;
    }
}

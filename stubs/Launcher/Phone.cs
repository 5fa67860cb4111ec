// Stand-in for the phone: starts the app's main activity, turns typed commands into taps, menu
// choices and picks, and prints the screen once it has stopped changing.
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Gms.Ads;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Launcher;

public static class Phone
{
    public static void Main(string[] args)
    {
        Start(args.FirstOrDefault());
        Console.WriteLine(Screen());
        string line;
        while (!Device.Ended && (line = Console.ReadLine()) != null && line != "quit")
            Console.WriteLine(Run(line));
    }

    // Starts the activity whose [Activity] has MainLauncher, with a VIEW intent on the file if one is given.
    public static void Start(string file)
    {
        Device.Screen = () => Render() + Device.Toasts.Count;
        Type main = Assembly.Load("ISOCraft.Android").GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        Device.Start(main, file == null ? new Intent(Intent.ActionMain)
            : new Intent(Intent.ActionView) { Data = Android.Net.Uri.Parse(new Uri(Path.GetFullPath(file)).AbsoluteUri) });
    }

    public static string Run(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string command = words[0], arg = words.Length > 1 ? words[1] : "", shown = "";
        if (command == "wait")
            Device.WaitTasks();
        else if (command != "screen")
            Device.Do(() => shown = Act(command, arg));
        return shown + Device.Call(Screen);
    }

    private static string Act(string command, string arg)
    {
        Activity a = Device.Activities.Last();
        RecyclerView list = Find<RecyclerView>(a.Content);
        switch (command)
        {
            case "menu":
                var menu = new Menu();
                a.OnPrepareOptionsMenu(menu);
                if (arg == "")
                    return "menu: " + string.Join(" | ", menu.Items.Select(i => i.Title)) + "\n";
                a.OnOptionsItemSelected(Item(menu, arg));
                break;
            case "tap":
                // A tap goes to the row view's own Click handler, not to a child under the touch
                // point. The position is offset by FirstVisible, so only rows that currently exist
                // can be tapped.
                list.Children[int.Parse(arg) - list.FirstVisible].PerformClick();
                break;
            case "hold":
                list.Children[int.Parse(arg) - list.FirstVisible].PerformLongClick();
                break;
            case "choose":
                Menu context = a.ContextMenu;
                a.ContextMenu = null;
                a.OnContextItemSelected(Item(context, arg));
                break;
            case "click":
                a.FindViewById(ResourceTable.Id("Id", arg)).PerformClick();
                break;
            case "type":
                ((TextView)a.Dialogs.Last().View).Text = arg;
                break;
            case "button":
                a.Dialogs.Last().Press(arg);
                break;
            case "pick":
                Device.Choose(arg == "" ? null : arg.Split(' ').Select(Path.GetFullPath).ToArray());
                break;
            case "scroll":
                list.ScrollToPosition(int.Parse(arg));
                break;
            case "back":
#pragma warning disable CS0612
                a.OnBackPressed();
#pragma warning restore CS0612
                break;
            default:
                return "unknown command: " + command + "\n";
        }
        return "";
    }

    private static IMenuItem Item(Menu menu, string title) => menu.Items.First(i => i.Title.Equals(title, StringComparison.OrdinalIgnoreCase));

    private static T Find<T>(View v) where T : View => v as T ?? (v as ViewGroup)?.Children.Select(Find<T>).FirstOrDefault(c => c != null);

    public static string Screen()
    {
        var screen = new StringBuilder(Render());
        lock (Device.Toasts)
        {
            Device.Toasts.ForEach(t => screen.Append($"toast: {t}\n"));
            Device.Toasts.Clear();
        }
        return screen.ToString();
    }

    private static string Render()
    {
        if (Device.Ended)
            return "(the app has closed)\n";
        Activity a = Device.Activities.Last();
        var screen = new StringBuilder($"== {a.Title}\n");
        Render(a.Content, screen);
        foreach (AlertDialog d in a.Dialogs)
        {
            screen.Append($"dialog: {d.Title}\n");
            if (d.Message != null)
                screen.Append(d.Message.TrimEnd() + "\n");
            if (d.View is TextView field)
                screen.Append($"text field: {field.Text}\n");
            screen.Append("buttons: " + string.Join(" | ", d.Buttons.Select(b => b.Text)) + "\n");
        }
        if (a.ContextMenu is { } menu)
            screen.Append($"context menu: {menu.HeaderTitle}: " + string.Join(" | ", menu.Items.Select(i => i.Title)) + "\n");
        if (Device.Pick is { } pick)
            screen.Append($"picker: {(pick.Intent.Action == Intent.ActionOpenDocumentTree ? "a folder" : pick.Intent.Extras[Intent.ExtraAllowMultiple] is true ? "files" : "a file")}"
                + (pick.Intent.Extras.TryGetValue(Android.Provider.DocumentsContract.ExtraInitialUri, out var from) ? $", from {from}" : "") + "\n");
        return screen.ToString();
    }

    private static void Render(View v, StringBuilder screen)
    {
        if (v.Visibility != ViewStates.Visible)
            return;
        switch (v)
        {
            case RecyclerView list:
                screen.Append($"list, {(list.Layout as GridLayoutManager)?.SpanCount} per line, {list.Children.Count} rows shown\n");
                for (int i = 0; i < list.Children.Count; i++)
                    screen.Append($"  {list.FirstVisible + i}: {Row(list.Children[i])}\n");
                break;
            case ViewGroup group:
                group.Children.ForEach(c => Render(c, screen));
                break;
            case CheckBox box:
                screen.Append($"[{(box.Checked ? "x" : " ")}] {box.Text} ({ResourceTable.Name(box.Id)})\n");
                break;
            case TextView text when text.Text != "":
                screen.Append($"{ResourceTable.Name(text.Id)}: {text.Text}\n");
                break;
            case ProgressBar bar:
                screen.Append($"{ResourceTable.Name(bar.Id)}: {bar.Progress}%\n");
                break;
            case ImageButton button:
                screen.Append($"[{ResourceTable.Name(button.Id)}]\n");
                break;
            case AdView ad:
                screen.Append($"[ad banner placeholder, unit {ad.AdUnitId}]\n");
                break;
        }
    }

    private static string Row(View v) => v switch
    {
        ViewGroup group => string.Join(" ", group.Children.Select(Row).Where(s => s != "")),
        _ when v.Visibility != ViewStates.Visible => "",
        TextView text => text.Text == "" ? "" : $"[{text.Text}]",
        ImageView { Bitmap: { } b } => $"(thumbnail {b.Width}x{b.Height})",
        ImageView image when image.ImageResource != 0 => $"({ResourceTable.Name(image.ImageResource)}{(image.Tint is { } tint ? " " + tint : "")})",
        _ => ""
    };
}

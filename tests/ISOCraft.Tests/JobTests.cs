/*
 * Drives the app end to end through the static Phone: Launch starts it with a data folder, Run
 * feeds one command such as "menu Save image" or "pick path", and the printed screen text is
 * checked. Start, Add and Save chain the common command sequences, so each test begins from the
 * licence screens and a built image. Tests run one at a time because they share the process-wide
 * ANDROID_DATA_DIR variable and the static Phone. Written images are read back with DiscUtils'
 * CDReader.
 */
using DiscUtils.Iso9660;
using Launcher;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ISOCraft.Tests;

// Each job as a user runs it: the launcher's commands on the main activity, behind the licence.
public class JobTests
{
    /// <summary>
    /// xUnit builds a new instance for each Fact, so every test gets its own empty data, source and
    /// output folders.
    /// </summary>
    private readonly string data = Temp(), src = Temp(), outDir = Temp();

    /// <summary>
    /// Source tree used by Add: a.txt and b.doc, 5 bytes each, plus Pics/red.png, a 40x20 PNG.
    /// </summary>
    public JobTests()
    {
        File.WriteAllText(Path.Combine(src, "a.txt"), "alpha");
        File.WriteAllText(Path.Combine(src, "b.doc"), "bravo");
        Directory.CreateDirectory(Path.Combine(src, "Pics"));
        using var bitmap = new SKBitmap(40, 20);
        File.WriteAllBytes(Path.Combine(src, "Pics", "red.png"), bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
    }

    private static string Temp() => Directory.CreateTempSubdirectory().FullName;

    private string Launch(string file = null)
    {
        // Set before each start so a relaunch within one test reads the same stored state, such as
        // accepted licence and settings.
        Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", data);
        Phone.Start(file);
        return Phone.Screen();
    }

    // All that the screen showed, as the launcher prints it.
    private static string Do(params string[] commands) => string.Concat(commands.Select(Phone.Run).ToList());

    private string Start()
    {
        // Licence OK, privacy OK, then help Close: the same first-run order that the first test
        // checks step by step.
        Launch();
        return Do("button OK", "button OK", "button Close");
    }

    /// <summary>
    /// Both files are added before the folder, so the folder-first order seen on screen comes from
    /// sorting, not from the order they were added. Each add ends with "wait" for the import to
    /// finish.
    /// </summary>
    private string Add() => Do("menu Add files", "button Files", $"pick {src}/a.txt {src}/b.doc", "wait",
        "menu Add files", "button Folder", $"pick {src}/Pics", "wait");

    /// <summary>
    /// Used with a name that exists already, this stops at the replace question, since the "button
    /// OK" after the name prompts rather than saves.
    /// </summary>
    private string Save(string name) => Do("menu Save image", $"pick {outDir}", $"type {name}", "button OK", "wait");

    [Fact]
    public void FirstLaunchShowsLicencePrivacyAndHelpOnce()
    {
        // Leaving at the licence must not count as acceptance: the next launch shows the licence
        // again.
        Assert.Contains("dialog: License", Launch());
        Assert.Contains("(the app has closed)", Do("button Exit"));
        Assert.Contains("dialog: License", Launch());
        Assert.Contains("dialog: Privacy policy", Do("button OK"));
        Assert.Contains("buttons: Close", Do("button OK"));
        string main = Do("button Close");
        // A fresh image opens at ROOT:\ with an empty list.
        Assert.Contains("isoVirtualPath: ROOT:\\\nlist, 1 per line, 0 rows shown", main);
        // After acceptance, neither the main screen nor a relaunch shows any dialog.
        Assert.DoesNotContain("dialog:", main + Launch());
    }

    [Fact]
    public void AddsFilesAndAFolderFoldersFirst()
    {
        Start();
        string screen = Add();
        // The folder is row 0 even though it was added last; its row counts its one item.
        Assert.Matches(@"0: \(folder\) \[Pics\] \[1 items\].*\n  1: .*\[a.txt\].*\n  2: .*\[b.doc\]", screen);
        // The size is a.txt and b.doc (5 + 5 = 10 bytes) plus the PNG's length.
        Assert.Contains($"isoSize: {10 + new FileInfo(Path.Combine(src, "Pics", "red.png")).Length} B", screen);
    }

    [Fact]
    public void BrowsesFoldersAndShowsRows()
    {
        Start();
        // A file row shows a colour tag, extension, name, size in bytes and a minute-precision
        // timestamp.
        Assert.Matches(@"\(file #[0-9A-F]{6}\) \[txt\] \[a.txt\] \[5 B\] \[\d{4}-\d\d-\d\d \d\d:\d\d\]", Add());
        // Tapping a folder row opens it instead of showing a context menu.
        string pics = Do("tap 0");
        Assert.Contains("isoVirtualPath: ROOT:\\Pics", pics);
        // With thumbnails on, the 40x20 PNG shows as a 96x48 thumbnail.
        Assert.Contains("(thumbnail 96x48) [red.png]", pics);
        Assert.Contains("[a.txt]", Do("back"));
        // Back at the root asks before closing, rather than closing at once.
        Assert.Contains("Close ISOCraft?", Do("back"));
        Assert.Contains("(the app has closed)", Do("button Close"));
    }

    [Fact]
    public void MakesRenamesAndRemovesEntries()
    {
        Start();
        Add();
        Assert.Contains("text field: New Folder", Do("menu New folder"));
        // Typed name replaces the "New Folder" default; the new empty folder sorts to row 0.
        Assert.Contains("0: (folder) [Empty]", Do("type Empty", "button OK"));
        Assert.Contains("context menu: Empty: Rename | Remove | Extract", Do("hold 0"));
        Assert.Contains("0: (folder) [Blank]", Do("choose Rename", "type Blank", "button OK"));
        Do("hold 0");
        Assert.DoesNotContain("Blank", Do("choose Remove"));
        // Tapping a file row opens its context menu, whereas tapping a folder opens it.
        Assert.Contains("context menu: a.txt", Do("tap 1"));
        Assert.DoesNotContain("a.txt", Do("choose Remove"));
        Assert.Contains("0 rows shown", Do("menu Remove all"));
    }

    [Fact]
    public void SavesAsIsoAsksBeforeReplacingAndReopens()
    {
        Start();
        // An empty image stops the save with a toast before any picker appears.
        Assert.Contains("toast: The image is empty", Do("menu Save image"));
        Add();
        Assert.Contains("picker: a folder", Do("menu Save image"));
        // After the folder is picked, the name field starts blank.
        Assert.Contains("text field: \n", Do($"pick {outDir}"));
        string saved = Do("type backup_of_my_files", "button OK", "wait");
        Assert.Contains("toast: Done", saved);
        Assert.Contains("[a.txt]", saved);
        string iso = Path.Combine(outDir, "backup_of_my_files.iso");
        using (var reader = new CDReader(File.OpenRead(iso), true))
            Assert.Equal(("backup_of_my", true), (reader.VolumeLabel, reader.FileExists(@"Pics\red.png")));

        byte[] before = File.ReadAllBytes(iso);
        Assert.Contains("The file exists. Replace it?", Save("backup_of_my_files.iso"));
        Do("button No");
        // Answering No leaves the existing image byte for byte unchanged.
        Assert.Equal(before, File.ReadAllBytes(iso));
        // Rows are Pics, a.txt, b.doc, so row 2 is b.doc. No name is typed here, yet the only file
        // afterwards is the same image, now without b.doc.
        Do("hold 2", "choose Remove", "menu Save image", $"pick {outDir}", "button OK", "button Yes", "wait");
        Assert.Equal(new[] { "backup_of_my_files.iso" }, Directory.GetFiles(outDir).Select(Path.GetFileName));
        using (var reader = new CDReader(File.OpenRead(iso), true))
            Assert.False(reader.FileExists("b.doc"));

        // Replacing a file of that name keeps the opened image it was saved from.
        string opened = Path.Combine(Temp(), "backup_of_my_files.iso");
        File.Copy(iso, opened);
        Do("menu Open image", $"pick {opened}", "menu Save image", $"pick {outDir}", "button OK", "button Yes", "wait");
        // Saving over the same-named file must not delete the opened copy it reads from.
        Assert.True(File.Exists(opened));
    }

    [Fact]
    public void OpensImagesFromTheMenuAndTheLauncher()
    {
        Start();
        Add();
        Save("disk");
        string iso = Path.Combine(outDir, "disk.iso");
        Assert.Contains("0 rows shown", Do("menu New image"));
        Assert.Contains("picker: a file", Do("menu Open image"));
        // The reopened image lists the folder and both files, so row 2 is a file.
        Assert.Contains("2: (file", Do($"pick {iso}"));
        // Passing a file to Launch opens it as the app starts.
        Assert.Contains("[b.doc]", Launch(iso));
        string wrong = Do("menu Open image", $"pick {src}/a.txt");
        Assert.Contains("toast: The file could not be opened as an ISO image", wrong);
        // After a file that is not an ISO, the list is left empty.
        Assert.Contains("0 rows shown", wrong);
    }

    [Fact]
    public void ExtractsTheImageAndOneEntry()
    {
        Start();
        Add();
        string all = Temp(), one = Temp();
        Assert.Contains("toast: Done", Do("menu Extract image", $"pick {all}", "wait"));
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(all, "a.txt")));
        Assert.Equal(File.ReadAllBytes(Path.Combine(src, "Pics", "red.png")), File.ReadAllBytes(Path.Combine(all, "Pics", "red.png")));
        // Row 0 is Pics; extracting one entry creates it under its own name in the picked folder.
        Do("hold 0", "choose Extract", $"pick {one}", "wait");
        Assert.Equal(new[] { "red.png" }, Directory.GetFiles(Path.Combine(one, "Pics")).Select(Path.GetFileName));
    }

    [Fact]
    public void CancelStopsASaveAndLeavesNoImage()
    {
        // SetLength gives a 1.5 GB file without writing its bytes, so the save runs long enough to
        // be cancelled mid-way.
        using (var big = File.Create(Path.Combine(src, "big.bin")))
            big.SetLength(1_500_000_000);
        Start();
        Do("menu Add files", "button Files", $"pick {src}/big.bin", "wait", "menu Save image", $"pick {outDir}", "type big");
        Assert.Contains("statusText: ", Do("button OK"));
        // Other menu commands are refused while a save runs.
        Assert.Contains("toast: Still working", Do("menu Add files"));
        string cancelled = Do("click cancelButton", "wait");
        Assert.Contains("toast: Cancelling", cancelled);
        Assert.Contains("toast: Cancelled", cancelled);
        // A cancelled save leaves no partial image behind.
        Assert.Empty(Directory.GetFiles(outDir));
    }

    [Fact]
    public void SettingsAreKeptAndApplied()
    {
        Start();
        string settings = Do("menu Settings");
        // Both settings start switched on.
        Assert.Contains("== Settings\n[x] Show thumbnails (showThumbnails)\n[x] Use Joliet names (useJoliet)", settings);
        Do("click showThumbnails", "click useJoliet", "back");
        // The relaunch checks that the switched-off settings were stored.
        Launch();
        Assert.Contains("[ ] Show thumbnails", Do("menu Settings"));
        Do("back");
        Assert.Contains("[a.txt]", Add());
        // With thumbnails off, the PNG in Pics shows as a plain file row.
        Assert.Contains("(file #", Do("tap 0"));
        Do("back");
        // With Joliet off, the saved image shows upper-case names.
        Assert.Contains("[A.TXT]", Save("plain"));
    }

    [Fact]
    public void SwitchesViewRefreshesAndClears()
    {
        Start();
        Add();
        // Switching to grid gives 4 entries per line.
        Assert.Contains("list, 4 per line, 3 rows shown", Do("menu List or grid"));
        Assert.Contains("[a.txt]", Do("menu Refresh"));
        Assert.Contains("0 rows shown", Do("menu New image"));
        Add();
        // Closing the image empties the list just as New image does.
        Assert.Contains("0 rows shown", Do("menu Close image"));
    }

    [Fact]
    public void ShowsTextsFromTheMenuAndExits()
    {
        Start();
        Assert.Contains("You may use ISOCraft", Do("menu License"));
        Assert.Contains("DiscUtils.Iso9660", Do("button OK", "menu Open-source licenses"));
        Assert.Contains("sends none of them anywhere", Do("button Close", "menu Privacy policy"));
        Assert.Contains("Tap a folder to open it", Do("button OK", "menu Help"));
        Do("button Close", "menu Open image");
        // "pick" with no path cancels the picker; no picker stays open and no toast appears.
        string cancelled = Do("pick");
        Assert.DoesNotContain("picker", cancelled);
        Assert.DoesNotContain("toast", cancelled);
        Assert.Contains("(the app has closed)", Do("menu Exit"));
    }
}

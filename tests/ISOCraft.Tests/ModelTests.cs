/*
 * Checks the model classes directly, without the app: ISOCreator imports a local folder into an
 * ISODisk and exports it as an image, ISODisk reopens that image, and ISOExtractor writes entries
 * back to disk. LocalFile adapts plain System.IO paths to IFile so the model can read and write
 * temp folders. Tree flattens a folder into one sorted string, which lets a whole tree and its
 * file contents be compared in a single assertion.
 */
using ISOCraft.Model;
using Xunit;

namespace ISOCraft.Tests;

// The model's own rules, over a plain IFile on the local file system.
public class ModelTests
{
    /// <summary>
    /// Only what the model calls here is backed by real behaviour: RenameTo throws, Delete reports
    /// true without checking, and GetChild returns null for folders.
    /// </summary>
    private class LocalFile(string path) : IFile
    {
        public string Name => System.IO.Path.GetFileName(path);
        public bool IsDirectory => Directory.Exists(path);
        public long Length() => new FileInfo(path).Length;
        public long LastModified() => new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds();
        public bool Exists() => File.Exists(path) || IsDirectory;
        public bool Delete() { File.Delete(path); return true; }
        public bool RenameTo(string name) => throw new NotSupportedException();
        public IFile GetChild(string name) => File.Exists(System.IO.Path.Combine(path, name)) ? new LocalFile(System.IO.Path.Combine(path, name)) : null;
        /// <summary>
        /// Sorted by full path so imports run in a fixed order.
        /// </summary>
        public IFile[] ListFiles() => Directory.GetFileSystemEntries(path).Order().Select(p => (IFile)new LocalFile(p)).ToArray();
        public IFile CreateFile(string name) { File.Create(System.IO.Path.Combine(path, name)).Dispose(); return new LocalFile(System.IO.Path.Combine(path, name)); }
        public IFile CreateDirectory(string name) => new LocalFile(Directory.CreateDirectory(System.IO.Path.Combine(path, name)).FullName);
        public Stream OpenRead() => File.OpenRead(path);
        /// <summary>
        /// File.Create truncates, so writing over an existing file leaves no old tail bytes.
        /// </summary>
        public Stream OpenWrite() => File.Create(path);
    }

    private static string Temp() => Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// Children sorted by name; a folder prints as Name[children], a file as Name=contents, e.g.
    /// "F[E[],g.bin=...]".
    /// </summary>
    private static string Tree(ISOFile dir, Func<ISOFile, string> read) => string.Join(",", dir.Children.OrderBy(c => c.Name)
        .Select(c => c.IsDirectory ? c.Name + "[" + Tree(c, read) + "]" : c.Name + "=" + read(c)));

    private static string Text(ISOFile f)
    {
        using var r = new StreamReader(f.OpenRead());
        return r.ReadToEnd();
    }

    // A source folder: a.txt, readme, F/g.bin and the empty folder F/E.
    private static (ISODisk disk, string src) Staged()
    {
        string src = Temp();
        File.WriteAllText(Path.Combine(src, "a.txt"), "alpha");
        File.WriteAllText(Path.Combine(src, "readme"), "read me");
        Directory.CreateDirectory(Path.Combine(src, "F", "E"));
        File.WriteAllText(Path.Combine(src, "F", "g.bin"), new string('g', 200000));
        var disk = new ISODisk { VolumeLabel = "Test Label" };
        var creator = new ISOCreator(disk);
        creator.Import(new LocalFile(src).ListFiles(), disk.RootDir);
        // Three files (a.txt, readme, g.bin); the folders F and E do not count.
        Assert.Equal(3, creator.FilesImported);
        return (disk, src);
    }

    private static ISOCreator Saver(ISODisk disk, string dir, List<ISOCreator.ISOStatus> statuses)
    {
        var creator = new ISOCreator(disk) { Filename = "out.iso", OutputDir = new LocalFile(dir) };
        // Statuses are collected in order so the full sequence can be compared.
        creator.OnStatusChangeListener += (s, e) => statuses.Add(e);
        return creator;
    }

    [Fact]
    public void ExportedImageReopensWithTheSameTreeAndBytes()
    {
        var (disk, src) = Staged();
        // Added only in memory, this folder checks that an empty folder with no source still gets
        // exported.
        disk.RootDir.Add(new ISOFile(null, "New Folder", true));
        string outDir = Temp();
        var statuses = new List<ISOCreator.ISOStatus>();
        var creator = Saver(disk, outDir, statuses);
        creator.Export();
        // An uninterrupted export reports SAVING and then FINISHED_SAVING, and nothing else.
        Assert.Equal(new[] { ISOCreator.ISOStatus.SAVING, ISOCreator.ISOStatus.FINISHED_SAVING }, statuses);
        Assert.True(creator.IsStopped);
        // Still 3, since the added folder is not a file.
        Assert.Equal(3, creator.FilesExported);

        string expected = "a.txt=alpha,F[E[],g.bin=" + new string('g', 200000) + "],New Folder[],readme=read me";
        Assert.Equal(expected, Tree(disk.RootDir, Text));
        var reopened = ISODisk.Open(creator.androidFile, true);
        Assert.Equal(("out.iso", "Test Label", 3), (reopened.Filename, reopened.VolumeLabel, reopened.TotalFiles));
        Assert.Equal(expected, Tree(reopened.RootDir, Text));
        // 200000 bytes of g.bin, 5 of "alpha" and 7 of "read me" give the total.
        Assert.Equal(200000 + 5 + 7, reopened.GetISOTotalSize());
        reopened.Close();

        var plain = ISODisk.Open(creator.androidFile, false);
        // Opened with false, names come back upper case with the space as an underscore, e.g. "New
        // Folder" becomes NEW_FOLDER.
        Assert.Equal("A.TXT,F[E[],G.BIN],NEW_FOLDER[],README", Tree(plain.RootDir, f => "").Replace("=", ""));
        plain.Close();
        // A text file is not an image, so opening it throws.
        Assert.ThrowsAny<Exception>(() => ISODisk.Open(new LocalFile(Path.Combine(src, "a.txt")), true));
    }

    [Fact]
    public void ExtractsTheRootIntoTheFolderAndAnEntryUnderItsName()
    {
        var (disk, _) = Staged();
        var extractor = new ISOExtractor(disk);
        var statuses = new List<ISOExtractor.ExtractorStatus>();
        extractor.OnStatusChangeListener += (s, e) => statuses.Add(e);
        int known = -1;
        // Records FilesToExtract at the first progress event, so the total must be counted before
        // any file is written.
        extractor.OnExtractFileProgressChangeListener += (s, e) => known = known < 0 ? extractor.FilesToExtract : known;

        string all = Temp();
        extractor.Extract(new LocalFile(all), disk.RootDir);
        Assert.Equal((3, 3), (known, extractor.FilesExtracted));
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(all, "a.txt")));
        Assert.Equal(200000, new FileInfo(Path.Combine(all, "F", "g.bin")).Length);
        Assert.True(Directory.Exists(Path.Combine(all, "F", "E")));

        string one = Temp();
        // Extracting the folder F puts it under F in the target, not its contents loose.
        extractor.Extract(new LocalFile(one), disk.RootDir.Children.First(c => c.Name == "F"));
        Assert.Equal(new[] { "F" }, Directory.GetFileSystemEntries(one).Select(Path.GetFileName));
        Assert.True(File.Exists(Path.Combine(one, "F", "g.bin")));
        // Each Extract call ends with its own FINISHED_EXTRACTING.
        Assert.Equal(2, statuses.Count(s => s == ISOExtractor.ExtractorStatus.FINISHED_EXTRACTING));
    }

    [Fact]
    public void StoppedTasksEndOnceAndLeaveNoImage()
    {
        var (disk, _) = Staged();
        string outDir = Temp();
        var statuses = new List<ISOCreator.ISOStatus>();
        var creator = Saver(disk, outDir, statuses);
        bool stoppedAtFinish = false;
        // Stop is called as soon as the first file reports progress.
        creator.OnExportFileProgressChangeListener += (s, e) => creator.Stop();
        creator.OnStatusChangeListener += (s, e) => stoppedAtFinish = creator.IsStopped;
        creator.Export();
        // A stopped export still ends with FINISHED_SAVING, reported once.
        Assert.Equal(new[] { ISOCreator.ISOStatus.SAVING, ISOCreator.ISOStatus.FINISHED_SAVING }, statuses);
        Assert.True(stoppedAtFinish);
        Assert.Empty(Directory.GetFiles(outDir));

        var cts = new CancellationTokenSource();
        // The size callback cancels the token, and the walk then throws OperationCanceledException
        // rather than returning a partial size.
        Assert.Throws<OperationCanceledException>(() => disk.GetISOSize(disk.RootDir, cts.Token, size => cts.Cancel()));
    }
}

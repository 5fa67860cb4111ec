using DiscUtils.Iso9660;

namespace ISOCraft.Model;

public class ISOFile
{
    private readonly IFile file;
    private readonly CDReader reader;
    private readonly string isoPath;
    private readonly List<ISOFile> children = new();
    private readonly long created = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public ISOFile(IFile file, string name, bool isDirectory)
    {
        this.file = file;
        Name = name;
        IsDirectory = isDirectory;
    }

    // An entry of an opened image: its data and dates come from the image.
    internal ISOFile(CDReader reader, string isoPath, bool isDirectory)
        : this((IFile)null, isoPath.Substring(isoPath.LastIndexOf('\\') + 1).Split(';')[0].TrimEnd('.'), isDirectory)
    {
        this.reader = reader;
        this.isoPath = isoPath;
    }

    public string Name { get; private set; }
    public bool IsDirectory { get; }
    public ISOFile Parent { get; private set; }
    public string Path => Parent == null ? "" : Parent.Path + "\\" + Name;
    public List<ISOFile> Children => new(children);

    public string GetFormattedName() => Parent == null ? "\\" : Name;

    public long Length() => IsDirectory ? 0 : reader != null ? reader.GetFileLength(isoPath) : file.Length();

    public long LastModified() => reader != null ? new DateTimeOffset(reader.GetLastWriteTimeUtc(isoPath)).ToUnixTimeMilliseconds()
        : file != null ? file.LastModified() : created;

    public Stream OpenRead() => reader != null ? reader.OpenFile(isoPath, FileMode.Open) : file.OpenRead();

    // An entry of the same name is replaced, as an image can't hold two.
    public void Add(ISOFile child)
    {
        children.RemoveAll(c => c.Name == child.Name);
        child.Parent = this;
        children.Add(child);
    }

    public void Delete(ISOFile child) => children.Remove(child);

    public void Rename(string name) => Name = name;

    internal IEnumerable<ISOFile> Files() => IsDirectory ? children.SelectMany(c => c.Files()) : new[] { this };
}

using Android.App;
using AndroidX.DocumentFile.Provider;
using ISOCraft.Model;

namespace ISOCraft.Android.FS;

public class AndroidFile : IFile
{
    public DocumentFile documentFile;

    public AndroidFile(DocumentFile documentFile)
    {
        this.documentFile = documentFile;
    }

    public string Name => documentFile.Name;
    public bool IsDirectory => documentFile.IsDirectory;
    public long Length() => documentFile.Length();
    public long LastModified() => documentFile.LastModified();
    public bool Exists() => documentFile.Exists();
    public bool Delete() => documentFile.Delete();
    public bool RenameTo(string name) => documentFile.RenameTo(name);
    public IFile GetChild(string name) => documentFile.FindFile(name) is { } f ? new AndroidFile(f) : null;
    public IFile[] ListFiles() => documentFile.ListFiles().Select(f => new AndroidFile(f)).ToArray();
    public IFile CreateFile(string name) => new AndroidFile(documentFile.CreateFile("application/octet-stream", name));
    public IFile CreateDirectory(string name) => new AndroidFile(documentFile.CreateDirectory(name));
    public Stream OpenRead() => Application.Context.ContentResolver.OpenInputStream(documentFile.Uri);
    public Stream OpenWrite() => Application.Context.ContentResolver.OpenOutputStream(documentFile.Uri, "wt");
}

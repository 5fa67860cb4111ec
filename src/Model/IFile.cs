namespace ISOCraft.Model;

public interface IFile
{
    string Name { get; }
    bool IsDirectory { get; }
    long Length();
    long LastModified();
    bool Exists();
    bool Delete();
    bool RenameTo(string name);
    IFile GetChild(string name);
    IFile[] ListFiles();
    IFile CreateFile(string name);
    IFile CreateDirectory(string name);
    Stream OpenRead();
    Stream OpenWrite();
}

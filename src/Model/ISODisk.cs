using DiscUtils.Iso9660;

namespace ISOCraft.Model;

public class ISODisk
{
    private Stream stream;

    public ISOFile RootDir { get; private set; } = new ISOFile((IFile)null, "", true);
    public string Filename { get; set; }
    public string VolumeLabel { get; set; }
    public int TotalFiles => RootDir.Files().Count();

    public static ISODisk Open(IFile file, bool useJoliet)
    {
        var stream = file.OpenRead();
        try
        {
            var reader = new CDReader(stream, useJoliet);
            var disk = new ISODisk { stream = stream, Filename = file.Name, VolumeLabel = reader.VolumeLabel };
            Read(reader, "", disk.RootDir);
            return disk;
        }
        catch
        {
            stream.Dispose();
            throw;
        }
    }

    private static void Read(CDReader reader, string path, ISOFile dir)
    {
        foreach (string d in reader.GetDirectories(path))
        {
            var child = new ISOFile(reader, d, true);
            dir.Add(child);
            Read(reader, d, child);
        }
        foreach (string f in reader.GetFiles(path))
        {
            dir.Add(new ISOFile(reader, f, false));
        }
    }

    public void Close()
    {
        stream?.Dispose();
        stream = null;
    }

    public long GetISOSize(ISOFile dir, CancellationToken ct, Action<long> onProgress)
    {
        long size = 0;
        foreach (ISOFile f in dir.Files())
        {
            ct.ThrowIfCancellationRequested();
            size += f.Length();
            onProgress(size);
        }
        return size;
    }

    public long GetISOTotalSize() => GetISOSize(RootDir, CancellationToken.None, _ => { });
}

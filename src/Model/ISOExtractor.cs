namespace ISOCraft.Model;

public class ISOExtractor : ISOTask<ISOExtractor.ExtractorStatus>
{
    public enum ExtractorStatus { EXTRACTING, FINISHED_EXTRACTING }

    public event EventHandler<ISOCreator.EventFileProgressArgs> OnExtractFileProgressChangeListener;
    public int FilesToExtract { get; private set; }
    public int FilesExtracted { get; private set; }

    public ISOExtractor(ISODisk disk)
    {
    }

    // The root's contents go straight into dir; a folder or a file goes in under its own name.
    public void Extract(IFile dir, ISOFile file) => Run(ExtractorStatus.EXTRACTING, ExtractorStatus.FINISHED_EXTRACTING, () =>
    {
        FilesExtracted = 0;
        FilesToExtract = file.Files().Count();
        if (file.Parent == null)
            file.Children.ForEach(c => Write(dir, c));
        else
            Write(dir, file);
    });

    private void Write(IFile dir, ISOFile entry)
    {
        CheckStopped();
        if (entry.IsDirectory)
        {
            IFile folder = dir.GetChild(entry.Name) ?? dir.CreateDirectory(entry.Name);
            entry.Children.ForEach(c => Write(folder, c));
            return;
        }
        IFile target = dir.GetChild(entry.Name) ?? dir.CreateFile(entry.Name);
        using (Stream from = entry.OpenRead())
        using (Stream to = target.OpenWrite())
        {
            Copy(from, to, position => OnExtractFileProgressChangeListener?.Invoke(this,
                new ISOCreator.EventFileProgressArgs(entry, position, entry.Length())));
        }
        FilesExtracted++;
    }

    private void Copy(Stream from, Stream to, Action<long> onProgress)
    {
        var buffer = new byte[81920];
        long position = 0;
        int read;
        while ((read = from.Read(buffer)) > 0)
        {
            CheckStopped();
            to.Write(buffer, 0, read);
            onProgress(position += read);
        }
    }
}

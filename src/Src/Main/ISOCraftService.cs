using Android.App;
using Android.Content;
using Android.OS;
using ISOCraft.Model;

namespace ISOCraft.Android.Src.Main;

// Runs one long task at a time on a background thread, while the activity shows its progress.
[Service]
public class ISOCraftService : Service
{
    private bool running;

    public override IBinder OnBind(Intent intent) => new ISOCraftBinder(this);

    public bool ImportFiles(ISOCreator creator, IFile[] files, ISOFile dir) => Start(() => creator.Import(files, dir));

    public bool ExportImage(ISOCreator creator) => Start(creator.Export);

    public bool ExtractImage(ISOExtractor extractor, IFile dir, ISOFile file) => Start(() => extractor.Extract(dir, file));

    private bool Start(Action task)
    {
        lock (this)
        {
            if (running)
                return false;
            running = true;
        }
        new Java.Lang.Thread(() =>
        {
            try
            {
                task();
            }
            finally
            {
                running = false;
            }
        }).Start();
        return true;
    }

    public class ISOCraftBinder : Binder
    {
        private readonly ISOCraftService service;

        public ISOCraftBinder(ISOCraftService service)
        {
            this.service = service;
        }

        public ISOCraftService GetService() => service;
    }
}

using Android.Graphics;
using Android.Media;
using ISOCraft.Model;

namespace ISOCraft.Android.Image;

public static class Thumbnails
{
    private const int Size = 96;

    public static Bitmap GetImageThumbnail(ISOFile file)
    {
        using Stream stream = file.OpenRead();
        return Scale(BitmapFactory.DecodeStream(stream));
    }

    // The retriever reads from a path, so the entry's data is copied to a temporary file first.
    public static Bitmap GetVideoThumbnail(ISOFile file)
    {
        string path = System.IO.Path.GetTempFileName();
        try
        {
            using (Stream from = file.OpenRead(), to = File.Create(path))
                from.CopyTo(to);
            var retriever = new MediaMetadataRetriever();
            retriever.SetDataSource(path);
            Bitmap frame = retriever.GetFrameAtTime(0);
            retriever.Release();
            return Scale(frame);
        }
        finally
        {
            File.Delete(path);
        }
    }

    private static Bitmap Scale(Bitmap bitmap) => bitmap == null ? null : Bitmap.CreateScaledBitmap(bitmap, Size, Math.Max(1, Size * bitmap.Height / bitmap.Width), true);
}

// Stand-in for the Android platform: bitmaps decoded with SkiaSharp (Skia is Android's own decoder),
// colours, animations and a media retriever that can't decode video here.
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap(SKBitmap bitmap) : Java.Lang.Object
    {
        public int Width => bitmap.Width;
        public int Height => bitmap.Height;
        public int AllocationByteCount => bitmap.ByteCount;

        public static Bitmap CreateScaledBitmap(Bitmap src, int width, int height, bool filter) =>
            new(bitmap: src.Scale(width, height));

        private SKBitmap Scale(int width, int height) => bitmap.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear));
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeStream(Stream stream) => SKBitmap.Decode(stream) is { } b ? new Bitmap(b) : null;
    }

    public readonly record struct Color(uint Argb)
    {
        /// <summary>
        /// Reads only hex and forces full alpha, so "#80FF0000" comes out opaque, whereas Android's
        /// ParseColor keeps the given alpha and also accepts colour names such as "red".
        /// </summary>
        public static Color ParseColor(string s) => new(0xFF000000 | Convert.ToUInt32(s.TrimStart('#'), 16));
        public override string ToString() => "#" + (Argb & 0xFFFFFF).ToString("X6");
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class PorterDuff
    {
        public enum Mode { Multiply }
    }
}

namespace Android.Media
{
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        public void SetDataSource(string path) { }
        public Graphics.Bitmap GetFrameAtTime(long timeUs) => null;
        public void Release() { }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public string Name { get; init; }
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Content.Context context, int id) => new() { Name = App.ResourceTable.Name(id) };
    }
}

namespace Android.Gms.Ads
{
    // Stand-in for the ad service: a banner that shows a placeholder and loads nothing.
    public static class MobileAds
    {
        public static void Initialize(Content.Context context) { }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new();
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new();
        }
    }

    public class AdView(Content.Context context) : Views.View(context)
    {
        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public void LoadAd(AdRequest request) { }
    }
}

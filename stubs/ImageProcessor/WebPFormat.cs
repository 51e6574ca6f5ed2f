// Replacement of the WebP format of ImageProcessor.Plugins.WebP (the plugin is not served): WebP through SkiaSharp.
using ImageProcessor.Imaging.Formats;
using SkiaSharp;

namespace ImageProcessor.Plugins.WebP.Imaging.Formats
{
    public class WebPFormat : IImageFormat
    {
        public SKEncodedImageFormat Encoding => SKEncodedImageFormat.Webp;
    }
}

// Replacement of ImageProcessor's image formats (the library is not served): the encoding a format stands for.
using SkiaSharp;

namespace ImageProcessor.Imaging.Formats
{
    public interface IImageFormat
    {
        /// <summary>
        /// ImageProcessor's own interface has load, save and MIME members; this one only names the
        /// SkiaSharp encoding that callers pass to SkiaSharp.
        /// </summary>
        SKEncodedImageFormat Encoding { get; }
    }
}

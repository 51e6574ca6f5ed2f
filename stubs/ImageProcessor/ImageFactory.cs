// Replacement of ImageProcessor's ImageFactory (the library is not served): loads an image, sets the
// format and quality to save it in, and saves it. SkiaSharp decodes and encodes; EXIF data is not kept.
using System;
using System.IO;
using ImageProcessor.Imaging.Formats;
using SkiaSharp;

namespace ImageProcessor
{
    public class ImageFactory : IDisposable
    {
        private SKBitmap _image;
        private IImageFormat _format;
        private int _quality = 90;

        /// <param name="preserveExifData">only false can be kept: SkiaSharp's decoding drops EXIF data.</param>
        public ImageFactory(bool preserveExifData = false)
        {
        }

        public ImageFactory Load(Stream stream)
        {
            _image?.Dispose();
            _image = SKBitmap.Decode(stream) ?? throw new ArgumentException("The stream holds no image that can be decoded.", nameof(stream));
            return this;
        }

        public ImageFactory Format(IImageFormat format)
        {
            _format = format;
            return this;
        }

        public ImageFactory Quality(int percentage)
        {
            _quality = percentage;
            return this;
        }

        public ImageFactory Save(Stream stream)
        {
            using var data = _image.Encode(_format.Encoding, _quality);
            data.SaveTo(stream);
            return this;
        }

        public void Dispose() => _image?.Dispose();
    }
}

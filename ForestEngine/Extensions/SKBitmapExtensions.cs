/*
 * Turns a SkiaSharp bitmap into a frozen WPF BitmapImage by encoding it as JPEG at quality 80.
 */
using System.IO;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace ForestEngine.Extensions;

public static class SKBitmapExtensions
{
    public static BitmapImage ToBitmapImage(this SKBitmap bitmap)
    {
        using var imageData = bitmap.Encode(SKEncodedImageFormat.Jpeg, 80);
        using Stream stream = imageData.AsStream();
        var image = new BitmapImage();
        image.BeginInit();
        image.StreamSource = stream;
        // OnLoad reads the whole stream during EndInit, so the image keeps no hold on the stream
        // disposed on return.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        image.Freeze();
        return image;
    }
}

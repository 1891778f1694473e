// Stand-in for OpenNETCF.Drawing.Imaging (OpenNETCF's wrapper of the Compact Framework's COM
// imaging API), handing on to System.Drawing: an image is a Bitmap read whole from the file, a
// thumbnail is a scaled copy, and ImageUtils gives the Bitmap back. Only what frmMain.Media.cs
// (UpdateImageUI) calls. Errors throw, as the caller catches them.
using System;
using System.Drawing;
using System.IO;

namespace OpenNETCF.Drawing.Imaging
{
    public enum InterpolationHint
    {
        InterpolationHintDefault
    }

    public struct ImageInfo
    {
        public uint Width;
        public uint Height;
    }

    public interface IImage
    {
        void GetImageInfo(out ImageInfo info);
        void GetThumbnail(uint thumbWidth, uint thumbHeight, out IImage thumbImage);
    }

    public interface IBitmapImage
    {
    }

    public interface ImagingFactory
    {
        void CreateImageFromFile(string filename, out IImage image);
        void CreateBitmapFromImage(IImage image, uint width, uint height, System.Drawing.Imaging.PixelFormat pixelFormat, InterpolationHint hints, out IBitmapImage bitmap);
    }

    public class ImagingFactoryClass : ImagingFactory
    {
        public void CreateImageFromFile(string filename, out IImage image)
        {
            // Read through a FileStream so that device paths map as every other file does; the
            // copy lets the file close at once.
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (Image read = Image.FromStream(stream))
                {
                    image = new BitmapImage(new Bitmap(read));
                }
            }
        }

        public void CreateBitmapFromImage(IImage image, uint width, uint height, System.Drawing.Imaging.PixelFormat pixelFormat, InterpolationHint hints, out IBitmapImage bitmap)
        {
            Bitmap result = new Bitmap((int)width, (int)height, pixelFormat);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(((BitmapImage)image).bitmap, 0, 0, (int)width, (int)height);
            }
            bitmap = new BitmapImage(result);
        }
    }

    public static class ImageUtils
    {
        public static Bitmap IBitmapImageToBitmap(IBitmapImage bitmap)
        {
            return ((BitmapImage)bitmap).bitmap;
        }
    }

    /// <summary>
    /// Both kinds of image of this stand-in: a Bitmap in memory.
    /// </summary>
    internal class BitmapImage : IImage, IBitmapImage
    {
        internal Bitmap bitmap;

        internal BitmapImage(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public void GetImageInfo(out ImageInfo info)
        {
            info = new ImageInfo();
            info.Width = (uint)this.bitmap.Width;
            info.Height = (uint)this.bitmap.Height;
        }

        public void GetThumbnail(uint thumbWidth, uint thumbHeight, out IImage thumbImage)
        {
            thumbImage = new BitmapImage(new Bitmap(this.bitmap, (int)thumbWidth, (int)thumbHeight));
        }
    }
}

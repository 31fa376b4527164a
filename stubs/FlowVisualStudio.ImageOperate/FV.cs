// Replacement for the host's image library: image operations in plain C# on System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace FlowVisualStudio.ImageOperate
{
    /// <summary>
    /// 图像算子
    /// </summary>
    public static partial class FV
    {
        /// <summary>
        /// 灰度图：亮度 0.299R + 0.587G + 0.114B，8位灰度（Format8bppIndexed，灰度调色板）
        /// </summary>
        public static Bitmap RgbToGray(Bitmap bitmap)
        {
            byte[] gray = ToGray(bitmap);
            int width = bitmap.Width, height = bitmap.Height;
            var result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = result.Palette;
            for (int i = 0; i < 256; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            result.Palette = palette;
            BitmapData data = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(gray, y * width, data.Scan0 + y * data.Stride, width);
            }
            result.UnlockBits(data);
            return result;
        }

        /// <summary>
        /// 裁剪：矩形内的像素，大小为矩形的大小，像素格式不变；矩形在图像外的部分为0
        /// </summary>
        public static void CropImage(Bitmap bitmap, System.Windows.Rect cropArea, out ImageBytes imageBytes)
        {
            int left = (int)Math.Round(cropArea.X), top = (int)Math.Round(cropArea.Y);
            int width = (int)Math.Round(cropArea.Width), height = (int)Math.Round(cropArea.Height);
            Bitmap source = Image.GetPixelFormatSize(bitmap.PixelFormat) % 8 == 0 ? bitmap : To32bpp(bitmap);
            int pixelBytes = Image.GetPixelFormatSize(source.PixelFormat) / 8;
            byte[] pixels = ReadPixels(source, out int stride);

            using (var result = new Bitmap(width, height, source.PixelFormat))
            {
                if ((source.PixelFormat & PixelFormat.Indexed) != 0)
                {
                    result.Palette = source.Palette;
                }
                BitmapData data = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, source.PixelFormat);
                byte[] row = new byte[data.Stride];
                int x0 = Math.Max(left, 0), x1 = Math.Min(left + width, source.Width);
                for (int y = 0; y < height; y++)
                {
                    Array.Clear(row, 0, row.Length);
                    int sourceY = top + y;
                    if (sourceY >= 0 && sourceY < source.Height && x1 > x0)
                    {
                        Array.Copy(pixels, sourceY * stride + x0 * pixelBytes, row, (x0 - left) * pixelBytes, (x1 - x0) * pixelBytes);
                    }
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
                }
                result.UnlockBits(data);
                imageBytes = ImageBytes.FromBitmap(result);
            }
        }

        /// <summary>
        /// The image's luminance, one byte a pixel, row by row.
        /// </summary>
        internal static byte[] ToGray(Bitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            var gray = new byte[width * height];
            if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                Color[] entries = bitmap.Palette.Entries;
                byte[] indexed = ReadPixels(bitmap, out int stride);
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        Color color = entries[indexed[y * stride + x]];
                        gray[y * width + x] = Luminance(color.R, color.G, color.B);
                    }
                return gray;
            }
            using (Bitmap argb = To32bpp(bitmap))
            {
                byte[] pixels = ReadPixels(argb, out int stride);
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        int i = y * stride + x * 4;
                        gray[y * width + x] = Luminance(pixels[i + 2], pixels[i + 1], pixels[i]);
                    }
            }
            return gray;
        }

        private static byte Luminance(byte red, byte green, byte blue)
        {
            return (byte)Math.Round(0.299 * red + 0.587 * green + 0.114 * blue);
        }

        private static Bitmap To32bpp(Bitmap bitmap)
        {
            var argb = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(argb))
            {
                graphics.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            }
            return argb;
        }

        private static byte[] ReadPixels(Bitmap bitmap, out int stride)
        {
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            stride = data.Stride;
            var pixels = new byte[stride * bitmap.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            bitmap.UnlockBits(data);
            return pixels;
        }
    }
}

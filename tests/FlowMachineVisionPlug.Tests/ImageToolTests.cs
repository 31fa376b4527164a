/*
 * Tests the vision tools alone and chained, feeding each tool's output image into the next tool's
 * input through SetDesiredValue. Test images are PNG files in temporary folders, filled with one
 * colour except a red pixel at (1, 2), so that colour and position can be checked after each step.
 * WritePng and NewDirectory are shared with the image-folder tests. Other tests cover the ROI
 * defaults and its failure without an input image, row-stride widening in CropImage, and sub-pixel
 * edge contours on a drawn square and on a blank image.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using FlowVisualStudio.FlowFunction.Core;
using FlowVisualStudio.FlowMachineVisionPlug;
using FlowVisualStudio.ImageOperate;
using Xunit;

namespace FlowMachineVisionPlug.Tests
{
    /// <summary>
    /// Read image, grayscale and ROI, joined as the host joins them.
    /// </summary>
    public class ImageToolTests
    {
        /// <summary>
        /// Creates the folder first, because NewDirectory only builds a path, then writes a PNG of
        /// the given size filled with color except for a red pixel at (1, 2).
        /// </summary>
        internal static string WritePng(string directory, string name, int width, int height, Color color)
        {
            Directory.CreateDirectory(directory);
            string path = Path.Combine(directory, name);
            using (var bitmap = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(color);
                bitmap.SetPixel(1, 2, Color.Red);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        internal static string NewDirectory()
        {
            // Builds a unique path under the temp folder but creates nothing on disk.
            return Path.Combine(Path.GetTempPath(), "FlowMachineVisionPlugTests", Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void ReadGrayAndCropRunAsAFlow()
        {
            string path = WritePng(NewDirectory(), "a.png", 500, 490, Color.FromArgb(10, 200, 30));
            var read = new FlowItemToolReadImage();
            read.ImagePath.SetDesiredValue(path);
            Assert.Equal(RunResult.Success, read.Run(new RunFunctionState()));
            ImageBytes image = read.OutBitmap.GetValue();
            // Reading keeps the size and the exact colours, including the red marker.
            Assert.Equal(new[] { 500, 490 }, new[] { image.Width, image.Height });
            using (Bitmap bitmap = image.ToBitmap())
            {
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(1, 2).ToArgb());
                Assert.Equal(Color.FromArgb(10, 200, 30).ToArgb(), bitmap.GetPixel(3, 3).ToArgb());
            }

            var gray = new FlowItemToolRgbToGray();
            gray.InBitmap.SetDesiredValue(read.OutBitmap.GetValue());
            gray.Run(new RunFunctionState());
            using (Bitmap bitmap = gray.OutBitmap.GetValue().ToBitmap())
            {
                // 0.299 * 10 + 0.587 * 200 + 0.114 * 30 = 123.8; red gives 76.2
                Assert.Equal(Color.FromArgb(124, 124, 124).ToArgb(), bitmap.GetPixel(3, 3).ToArgb());
                Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), bitmap.GetPixel(1, 2).ToArgb());
            }

            var roi = new FlowItemToolROI();
            roi.InBitmap.SetDesiredValue(gray.OutBitmap.GetValue());
            // Only X and Y are set, so Width and Height keep their defaults of 380; starting the
            // crop at (0, 1) moves the red marker from (1, 2) to (1, 1).
            roi.X.SetDesiredValue(0);
            roi.Y.SetDesiredValue(1);
            // The ROI tool reports RunResult.OK, while the read tool reports Success.
            Assert.Equal(RunResult.OK, roi.Run(new RunFunctionState()));
            ImageBytes cropped = roi.OutBitmap.GetValue();
            Assert.Equal(new[] { 380, 380 }, new[] { cropped.Width, cropped.Height });
            using (Bitmap bitmap = cropped.ToBitmap())
            {
                Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
                // The crop's last pixel comes from source pixel (379, 380), which still has the
                // fill colour.
                Assert.Equal(Color.FromArgb(124, 124, 124).ToArgb(), bitmap.GetPixel(379, 379).ToArgb());
            }
        }

        [Fact]
        public void RoiWithoutInputImageThrows()
        {
            var roi = new FlowItemToolROI();
            // The defaults are 100, 100, 380, 380; running without an input image throws exactly
            // Exception, because Assert.Throws does not accept subclasses.
            Assert.Equal(new[] { 100.0, 100, 380, 380 }, new[] { roi.X.GetValue(), roi.Y.GetValue(), roi.Width.GetValue(), roi.Height.GetValue() });
            Assert.Throws<Exception>(() => roi.Run(new RunFunctionState()));
        }

        [Fact]
        public void CropImageWidensToTheRowStrideOnlyWhenAligning()
        {
            using (var source = new Bitmap(40, 30, PixelFormat.Format8bppIndexed))
            {
                var roi = new FlowItemToolROI();
                // Alignment is on by default, so a 21-pixel-wide crop of an 8-bit image widens to
                // 24, the next multiple of 4, which matches the 4-byte row stride of GDI+ bitmaps;
                // the height stays 10.
                using (Bitmap aligned = roi.CropImage(source, new Rectangle(2, 3, 21, 10)))
                    Assert.Equal(new[] { 24, 10 }, new[] { aligned.Width, aligned.Height });
                // With alignment off the requested width of 21 is kept.
                roi.IsPixAlign = false;
                using (Bitmap kept = roi.CropImage(source, new Rectangle(2, 3, 21, 10)))
                    Assert.Equal(new[] { 21, 10 }, new[] { kept.Width, kept.Height });
            }
        }

        [Fact]
        public void EdgesOfAFilledSquareCloseAlongItsBorder()
        {
            using (var bitmap = new Bitmap(200, 150))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Black);
                    // The white square covers pixels 40 to 99 by 30 to 89, so its centre is (69.5,
                    // 59.5) and its border lies 30 pixels from that centre.
                    graphics.FillRectangle(Brushes.White, 40, 30, 60, 60);
                }
                foreach (string filter in new[] { "canny", "sobel" })
                {
                    var edges = new FlowItemEdgesSubPix { Filter = filter };
                    edges.InBitmap.SetDesiredValue(ImageBytes.FromBitmap(bitmap));
                    Assert.Equal(RunResult.Success, edges.Run(new RunFunctionState()));
                    // The input image passes through to the output as the same object.
                    Assert.Same(edges.InBitmap.GetValue(), edges.OutBitmap.GetValue());
                    // Each filter must give exactly one contour, and it must be closed: its first
                    // point equals its last.
                    PathPoint contour = Assert.Single(edges.OutPathes.GetValue().Items);
                    Assert.Equal(contour.Points.First(), contour.Points.Last());
                    // A square with 60-pixel sides has a perimeter of 240, and every point must
                    // lie 29 to 31 from the centre by the larger of its x and y distances, which
                    // means on the square's border.
                    Assert.InRange(contour.Length, 230, 245);
                    Assert.All(contour.Points, p => Assert.InRange(Math.Max(Math.Abs(p.X - 69.5), Math.Abs(p.Y - 59.5)), 29, 31));
                }
            }
            // A blank image with the tool's default Filter gives no contours.
            var blank = new FlowItemEdgesSubPix();
            blank.InBitmap.SetDesiredValue(ImageBytes.FromBitmap(new Bitmap(50, 40)));
            blank.Run(new RunFunctionState());
            Assert.Empty(blank.OutPathes.GetValue().Items);
        }
    }
}

// Replacement for the host's image library: an image kept as its encoded (PNG) bytes.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;

namespace FlowVisualStudio.ImageOperate
{
    /// <summary>
    /// 图像数据：PNG编码的字节、尺寸和来源文件
    /// </summary>
    [DataContract]
    public class ImageBytes
    {
        [DataMember]
        public byte[] Bytes { get; set; }

        [DataMember]
        public int Width { get; set; }

        [DataMember]
        public int Height { get; set; }

        [DataMember]
        public string FilePath { get; set; }

        public bool IsNull => Bytes == null || Bytes.Length == 0;

        public static ImageBytes FromBitmap(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return new ImageBytes { Bytes = stream.ToArray(), Width = bitmap.Width, Height = bitmap.Height };
            }
        }

        /// <summary>
        /// Decodes the bytes; the stream stays open for the bitmap's lifetime, as GDI+ needs, and the
        /// pixel format (an 8-bit gray image stays 8-bit) is kept.
        /// </summary>
        public Bitmap ToBitmap()
        {
            return new Bitmap(new MemoryStream(Bytes));
        }
    }
}

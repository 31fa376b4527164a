// Replacement for the host's image library: an image file and its loaded bytes.
// Its namespace is the one that both tools using it import.
using System;
using System.Drawing;
using System.IO;
using FlowVisualStudio.ImageOperate;

namespace FlowVisualStudio.BaseModel.Core
{
    /// <summary>
    /// 图像文件：ImageBytes为文件的图像，文件不存在或不是图像时为null
    /// </summary>
    public class BitmapPath
    {
        public BitmapPath(string path)
        {
            Path = path;
            if (!File.Exists(path))
                return;
            try
            {
                using (var bitmap = new Bitmap(path))
                {
                    ImageBytes = ImageBytes.FromBitmap(bitmap);
                    ImageBytes.FilePath = path;
                }
            }
            catch (ArgumentException)
            {
                // Not an image file.
            }
        }

        public string Path { get; }

        public ImageBytes ImageBytes { get; }
    }
}

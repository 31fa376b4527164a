/*
 * Crops an input image to a rectangle given by four numeric inputs and publishes the crop as the
 * output image of a flow tool. DoFunction reads X, Y, Width and Height, hands the input converted
 * to a System.Drawing bitmap to FV.CropImage, and writes the returned image to OutBitmap; a null
 * input image throws. CropImage is a separate helper. While IsPixAlign is true, it first replaces
 * the requested width with the number of whole pixels that fit in the padded row stride of a
 * bitmap of that size and format, then copies the region.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FlowVisualStudio.BaseModel.Core;
using System.Runtime.Serialization;
using FlowVisualStudio.BaseModel.Controls;
using System.Windows.Media;
using System.Drawing;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Timers;
using System.Windows.Threading;
using FlowVisualStudio.FlowFunction.Core;
using FlowVisualStudio.FlowFunction.Model;
using System.Drawing.Imaging;
using FlowVisualStudio.ImageOperate;
using Unity;
using Newtonsoft.Json;


namespace FlowVisualStudio.FlowMachineVisionPlug
{
    [DataContract]
    [FlowItemToolInfo(ToolFunctionName = "ROI", Resource = "/ROI/ItemToolResource.xaml")]
    public class FlowItemToolROI : FlowItemTool
    {
        public FlowItemToolROI() : this(null) { }
        /// <summary>
        /// Backs IsPixAlign and defaults to true, so CropImage aligns widths unless the setting is
        /// turned off.
        /// </summary>
        private bool isPixAlign = true;

        /// <summary>
        /// Unity uses this constructor for injection; the parameterless constructor forwards a null
        /// parent.
        /// </summary>
        [InjectionConstructor]
        public FlowItemToolROI(IParamParent parent) : base(parent)
        {
        }
        [DataMember]
        [InputParamGroup("常用输入", ParamName = "输入图像")]
        public F_ImageBytes InBitmap { get; set; }
        /// <summary>
        /// Top-left corner of the crop, with Width and Height as its size; the defaults give a 380
        /// by 380 region starting at (100, 100).
        /// </summary>
        [DataMember]
        [InputParamGroup("常用输入", ParamName = "起始X", DefaultValue = 100)]
        public F_Double X { get; set; }
        [DataMember]
        [InputParamGroup("常用输入", ParamName = "起始Y", DefaultValue = 100)]
        public F_Double Y { get; set; }
        [DataMember]
        [InputParamGroup("常用输入", ParamName = "宽度", DefaultValue = 380)]
        public F_Double Width { get; set; }
        [DataMember]
        [InputParamGroup("常用输入", ParamName = "高度", DefaultValue = 380)]
        public F_Double Height { get; set; }
        [DataMember]
        [OutputParamGroup("输出", ParamName = "输出图像")]
        public F_ImageBytes OutBitmap { get; set; }

        [DataMember]
        public bool IsPixAlign
        {
            get { return isPixAlign; }
            set { SetProperty(ref isPixAlign, value); }
        }

        public override Type ReturnType { get => null; set { } }
        public override Delegate DelegateFunction { get => null; }

        /// <summary>
        /// Accepts every parameter change by returning true.
        /// </summary>
        public override bool OnParamSettingChanged(object sender, ParamChangedEventArgs e)
        {
            return true;
        }
        protected override RunResult DoFunction(RunFunctionState runFunctionState)
        {
            // Values go into the rectangle as entered, with no clamping to the image bounds here.
            Rect rectSearchArea = new Rect(X.GetValue(), Y.GetValue(), Width.GetValue(), Height.GetValue());
            ImageBytes bitmap = InBitmap.GetValue();
            if (bitmap != null)
            {
                ImageBytes resultBmp;
                FV.CropImage(bitmap.ToBitmap(), rectSearchArea, out resultBmp);
                OutBitmap.SetDesiredValue(resultBmp);
                return RunResult.OK;
            }
            else
                throw new Exception("输入参数为空");
        }

        /// <summary>
        /// 对图像进行裁剪
        /// </summary>
        /// <param name="bitmap">待裁剪的原始图像</param>
        /// <param name="cropArea">裁剪的区域</param>
        /// <returns>裁剪后的图像</returns>
        public System.Drawing.Bitmap CropImage(System.Drawing.Bitmap bitmap, System.Drawing.Rectangle cropArea)
        {
            if (isPixAlign)
            {
                // Probes the stride GDI+ gives a bitmap of the crop size and source pixel format;
                // the probe bitmap is locked only to read Stride, then unlocked and disposed.
                int stride = cropArea.Width;
                var probeBitmap = new System.Drawing.Bitmap(cropArea.Width, cropArea.Height, bitmap.PixelFormat);
                System.Drawing.Imaging.BitmapData probeData = probeBitmap.LockBits(new System.Drawing.Rectangle(0, 0, probeBitmap.Width, probeBitmap.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, probeBitmap.PixelFormat);
                stride = probeData.Stride;
                probeBitmap.UnlockBits(probeData);
                probeBitmap.Dispose();
                // Bytes per pixel for the formats handled here; any other source format throws
                // NotSupportedException before anything is copied.
                int bytesPerPixel = 1;
                if (bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                {
                    bytesPerPixel = 1;
                }
                else if (bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb || bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                {
                    bytesPerPixel = 4;
                }
                else if (bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                {
                    bytesPerPixel = 3;
                }
                else
                {
                    throw new NotSupportedException();
                }
                // Stride is padded to a multiple of four bytes, so the width can grow. With 8bpp
                // and width 10 the stride is 12 and the width becomes 12; with 24bpp and width 10
                // the stride is 32 and 32 / 3 gives 10.
                cropArea.Width = stride / bytesPerPixel;
            }
            // The new bitmap takes the default Bitmap pixel format, 32bpp ARGB, not the format of
            // the source.
            var newBitmap = new System.Drawing.Bitmap(cropArea.Width, cropArea.Height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newBitmap))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                // The destination size equals the crop size, so source pixels map one to one, and
                // nearest-neighbour interpolation keeps their values unblended.
                g.DrawImage(bitmap, new System.Drawing.Rectangle(0, 0, newBitmap.Width, newBitmap.Height),
                    cropArea, System.Drawing.GraphicsUnit.Pixel);
            }
            return newBitmap;
        }

        /// <summary>
        /// OK and Cancel of the tool dialog do nothing for this tool.
        /// </summary>
        protected override void OnCancelClick()
        {
        }

        protected override void OnEnsureClick()
        {
        }
    }
}

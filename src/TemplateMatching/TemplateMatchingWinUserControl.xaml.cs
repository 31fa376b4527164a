/*
 * Drives the template-matching settings dialog. The user loads an image, either from the owning
 * tool's input or from a file, extracts edges inside an ROI, filters them by length or uses
 * self-drawn contours, and builds a scaled shape model from the chosen contours. Control runs from
 * OnGenerateEdgeClick through the EdgesModelPathPointCollection setter and FilterWork into
 * PathPointCollectionFilterData. OnGenerateModelClickAsync then crops the image and both contour
 * sets to the ROI and publishes the result as ModelBytes. Settings, ROI and results are
 * DataMembers serialised to JSON for project files and cloning, and setters skip their side
 * effects while Helper.IsJsonDeserializing is set.
 */
using FlowVisualStudio.BaseModel;
using FlowVisualStudio.BaseModel.Controls;
using FlowVisualStudio.BaseModel.Controls.DialogWindow;
using FlowVisualStudio.BaseModel.Core;
using FlowVisualStudio.ImageOperate;
using FlowVisualStudio.FlowFunction.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using Prism.Mvvm;
using System.Threading.Tasks;
using System.Threading;
using Thread = System.Threading.Thread;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;

namespace FlowVisualStudio.FlowMachineVisionPlug.TemplateMatching
{
    /// <summary>
    /// TemplateMatchingWinUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateMatchingWinUserControl : UserControl
    {
        public TemplateMatchingWinUserControl()
        {
            InitializeComponent();
        }


    }
    /// <summary>
    /// 模板匹配设置的数据上下文
    /// </summary>
    [DataContract]
    public class TemplateMatchingWinUserControlViewModel : BindableBase
    {


        /// <summary>
        /// Edge filter names offered to the user; the chosen one is kept in Filter (default
        /// "canny") and passed unchanged to FV.EdgesSub.
        /// </summary>
        public string[] Filters { get; set; } = new string[] { "canny", "sobel" };
        private FlowItemToolTemplateMatching templateMatching;

        /// <summary>
        /// Default template name, run through LanguageConvertor; it also becomes the suggested file
        /// name when the template project is saved.
        /// </summary>
        private string templateName = LanguageConvertor.Convert("新建模板");

        private string filter = "canny";

        /// <summary>
        /// Edge-extraction parameters handed to FV.EdgesSub together with the filter name: alpha is
        /// the Gaussian blur sigma, and the two thresholds are the Canny low and high limits.
        /// </summary>
        private double alpha = 1;
        private int thresholdLow = 20;
        private int thresholdHigh = 40;
        private bool isSaveOriginImage = true;

        /// <summary>
        /// Keeps the owning tool so its input image can be read later, and wires the dialog's
        /// button commands to their handlers.
        /// </summary>
        public TemplateMatchingWinUserControlViewModel(FlowItemToolTemplateMatching flowItemToolTemplateMatching)
        {
            templateMatching = flowItemToolTemplateMatching;

            SelectCurrentImageCommand = new DelegateCommand(OnSelectCurrentImageClick);
            SelectOtherImageCommand = new DelegateCommand(OnSelectOtherImageClick);
            SaveTemplateProjectCommand = new DelegateCommand(OnSaveTemplateProjectClick);
            GenerateEdgeCommand = new DelegateCommand(OnGenerateEdgeClick);
            GenerateModelCommand = new DelegateCommand(OnGenerateModelClickAsync);
            // EnsureCommand takes the clicked Button as its parameter so OnEnsureCommandClick can
            // find and close the hosting window.
            EnsureCommand = new DelegateCommand<Button>(OnEnsureCommandClick);
            CloseButtonClickCommand = new DelegateCommand(OnCloseButtonClick);
        }

        /// <summary>
        /// 所属算子
        /// </summary>
        [DataMember]
        public FlowItemToolTemplateMatching FlowItemToolTemplateMatching
        {
            get => templateMatching;
            set => SetProperty(ref templateMatching, value);
        }
        /// <summary>
        /// Replaces the owner without raising PropertyChanged; Deserialize uses it so a clone
        /// points at this instance's owner instead of the one rebuilt from JSON.
        /// </summary>
        public void SetOwner(FlowItemToolTemplateMatching flowItemToolTemplateMatching)
        {
            templateMatching = flowItemToolTemplateMatching;
        }
        /// <summary>
        /// 确认按钮命令
        /// </summary>
        public DelegateCommand<Button> EnsureCommand { get; set; }

        /// <summary>
        /// 选择当前图像
        /// </summary>
        public DelegateCommand SelectCurrentImageCommand { get; set; }

        /// <summary>
        /// 选择其他图像
        /// </summary>
        public DelegateCommand SelectOtherImageCommand { get; set; }

        /// <summary>
        /// 保存模板工程
        /// </summary>
        public DelegateCommand SaveTemplateProjectCommand { get; set; }

        /// <summary>
        /// 生成边缘命令
        /// </summary>
        public DelegateCommand GenerateEdgeCommand { get; set; }
        /// <summary>
        /// 生成模板命令
        /// </summary>
        public DelegateCommand GenerateModelCommand { get; set; }
        /// <summary>
        /// Memory按钮命令
        /// </summary>
        public DelegateCommand<Button> MemoryButtonClickCommand { get; private set; }

        /// <summary>
        /// 最小化按钮命令
        /// </summary>
        public DelegateCommand MinimizeButtonClickCommand { get; private set; }

        /// <summary>
        /// 最大化按钮命令
        /// </summary>
        public DelegateCommand MaximizeButtonClickCommand { get; private set; }

        /// <summary>
        /// 恢复按钮命令
        /// </summary>
        public DelegateCommand RestoreDownButtonClickCommand { get; private set; }

        /// <summary>
        /// 关闭按钮命令
        /// </summary>
        public DelegateCommand CloseButtonClickCommand { get; private set; }

        /// <summary>
        /// Set to true by the confirm command just before the window closes, so code that opened
        /// the dialog can read it afterwards to tell a confirm apart from any other close.
        /// </summary>
        public bool IsButtonOK { get; set; }

        /// <summary>
        /// 选择当前图像命令
        /// </summary>
        private void OnSelectCurrentImageClick()
        {
            // Takes the image currently on the owning tool's InBitmap input; when that input holds
            // none, the previously loaded OriginBitmap is kept.
            ImageBytes image = templateMatching.InBitmap.GetValue();
            if (image != null)
            {
                OriginBitmap = image;
            }
        }
        /// <summary>
        /// 关闭按钮命令
        /// </summary>
        private void OnCloseButtonClick()
        {
        }
        /// <summary>
        /// 选择其他图像命令
        /// </summary>
        private void OnSelectOtherImageClick()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "请选择图片文件";            
            // Several files may be picked, but only the first entry in FileNames is loaded.
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = "Image File(*.jpg;*.png;*.jpeg;*.bmp;*.tif;*.tiff)|*.jpg;*.png;*.jpeg;*.bmp;*.tif;*.tiff";
            if (openFileDialog.ShowDialog() == true)
            {
                var files = openFileDialog.FileNames;
                if (files.Length>0)
                {
                    string filePath = files[0];
                    // The Bitmap is disposed as soon as it has been converted to ImageBytes, which
                    // releases the lock GDI+ keeps on the file; the source path is stored on the
                    // ImageBytes afterwards.
                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(filePath);
                    ImageBytes imageBytes = ImageBytes.FromBitmap(bitmap);
                    bitmap.Dispose();
                    imageBytes.FilePath = filePath;
                    OriginBitmap = imageBytes;
                }
            }

        }
        /// <summary>
        /// 保存模板工程命令
        /// </summary>
        private void OnSaveTemplateProjectClick()
        {
            // Offers a .contoursprj file on the desktop named after TemplateName; cancelling the
            // dialog leaves fileName null, and nothing is written.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Filter = "Solution File (*.contoursprj)|*.contoursprj",
                FileName = templateName,
            };
            saveFileDialog.Title = LanguageConvertor.Convert("保存模板工程");
            string fileName = saveFileDialog.ShowDialog() == true ? saveFileDialog.FileName : null;
            if (fileName != null)
            {
                try
                {
                    // Writes the DataMember-marked state of this view model as JSON. Any
                    // serialisation or I/O error is shown in an error dialog with the exception
                    // message instead of propagating.
                    string content = Serialize();
                    File.WriteAllText(fileName, content);
                    ShowDieAway.Show(LanguageConvertor.Convert("保存模板工程成功"));
                }
                catch (Exception ex)
                {
                    CommonMessage message = new CommonMessage(MessageType.Error,
                     this, "202612141000001", "保存模板工程失败：{0}", new object[] { ex.Message });
                    CustomDialogWindow.ShowDialog(message, DialogType.Ok);
                }

            }
        }

        /// <summary>
        /// 确认按钮命令
        /// </summary>
        /// <param name="button"></param>
        private void OnEnsureCommandClick(Button button)
        {
            // IsButtonOK is set before the close so it already reads true when whatever waits on
            // the window resumes; the window is looked up from the button passed as the command
            // parameter.
            IsButtonOK = true;
            Window window = Helper.GetWindowFromControl(button);
            window.Close();
        }
        /// <summary>
        /// 生成边缘命令
        /// </summary>
        private void OnGenerateEdgeClick()
        {

            // Edge extraction needs a loaded image; without one, an error dialog is shown and the
            // current edges stay as they are.
            if (OriginBitmap == null || OriginBitmap.IsNull)
            {
                CommonMessage commonMessage = new CommonMessage(MessageType.Error,
                  this, "202412131632001", "请先加载图像", new object[] { });
                CustomDialogWindow.ShowDialog(commonMessage, DialogType.Ok);
                return;
            }
            // Edges are taken inside the ROI built from the backing fields, so the values last set
            // through RoiX, RoiY, RoiWidth and RoiHeight apply. Assigning the result runs
            // FilterWork through the property setter, which refreshes
            // PathPointCollectionFilterData at once.
            EdgesModelPathPointCollection = FV.EdgesSub(OriginBitmap.ToBitmap(), new System.Windows.Rect(roiX, roiY, roiWidth, roiHeight), filter, alpha, thresholdLow, thresholdHigh);
        }
        /// <summary>
        /// 生成模板命令
        /// </summary>
        private async void OnGenerateModelClickAsync()
        {
            // The loading indicator stays up for the whole background run and is stopped before
            // any result dialog appears.
            LoadingCircle.Show(LanguageConvertor.Convert("模板创建中"));
            // Model building runs on a worker thread. Every exception inside it, including one
            // from a missing OriginBitmap, becomes false and is reported by the error dialog below
            // rather than thrown.
            bool ret = await Task.Run(() =>
            {
                Thread.Sleep(500);
                try
                {
                    //1.裁剪区域
                    System.Windows.Rect cropArea = new System.Windows.Rect(roiX, roiY, roiWidth, roiHeight);

                    // The ROI is cut from the original image into imageBytesCropped, the field
                    // behind InBitmap, so the cropped template image replaces the previous one.
                    FV.CropImage(OriginBitmap.ToBitmap(), cropArea, out imageBytesCropped);
                    //1.1裁剪轮廓
                    FV.CropContourXld(pathPointCollectionFilterData, cropArea, out PathPointCollection pathPointCollectionFilterDataCropped);
                    FV.CropContourXld(pathPointCollectionSelfDrawData, cropArea, out PathPointCollection pathPointCollectionSelfDrawDataCropped);
                    // The cropped copies take over the visibility, colour and thickness of the
                    // live contour sets.
                    pathPointCollectionFilterDataCropped.IsHide = pathPointCollectionFilterData.IsHide;
                    pathPointCollectionFilterDataCropped.StrokeColor = pathPointCollectionFilterData.StrokeColor;
                    pathPointCollectionFilterDataCropped.BrushThickness = pathPointCollectionFilterData.BrushThickness;
                    
                    pathPointCollectionSelfDrawDataCropped.IsHide = pathPointCollectionSelfDrawData.IsHide;
                    pathPointCollectionSelfDrawDataCropped.StrokeColor = pathPointCollectionSelfDrawData.StrokeColor;
                    pathPointCollectionSelfDrawDataCropped.BrushThickness = pathPointCollectionSelfDrawData.BrushThickness;
                    // The loops below read the cropped copies; the live contours stay whole, so a
                    // later generation crops them afresh.

                    //2.生成模板
                    PathPointCollection pathPointCollection = new PathPointCollection();
                    //根据过滤的边界线创建模板  
                    if (isUseFilter)
                    {
                        
                        // Contours are added according to the flags: filtered edges when
                        // IsUseFilter is set and self-drawn contours when IsUseUserDraw is set,
                        // with the filtered ones first. With both flags set the two sets are
                        // merged; with neither, the collection stays empty.
                        for (int i = 0; i < pathPointCollectionFilterDataCropped.Items.Count; i++)
                        {
                            pathPointCollection.Add(pathPointCollectionFilterDataCropped.Items[i]);
                        }
                    }
                    //根据预览面板界面的边界线创建模板
                    if (isUseUserDraw)
                    {
                        for (int i = 0; i < pathPointCollectionSelfDrawDataCropped.Items.Count; i++)
                        {
                            pathPointCollection.Add(pathPointCollectionSelfDrawDataCropped.Items[i]);
                        }
                    }

                    // The angle range, scale range, steps, pyramid levels and minimum contrast
                    // come straight from the bound properties, and the nullable steps and levels
                    // are passed as they are. The model comes back as bytes plus the origin row
                    // and column.
                    FV.CreateScaledShapeModelXld(pathPointCollection, numLevels, angleStart, angleEnd, angleStep, scaleMin, scaleMax, scaleStep, minContrast, out byte[] xldData, out double originRow, out double originCol);
                    //3赋值
                    ModelBytes modelBytes = new ModelBytes(xldData, imageBytesCropped, OriginBitmap)
                    {
                        OriginRow = originRow,
                        OriginCol = originCol,
                        ModelRectInOrigin = new System.Windows.Rect(roiX, roiY, roiWidth, roiHeight)
                    };
                    // Contours are regenerated from the model bytes and attached to the new
                    // ModelBytes before it is published, so anything bound to ModelBytes sees a
                    // complete object when PropertyChanged fires.
                    FV.TransformModelFromModelBytes(xldData, out object _, out PathPointCollection pathPointCollectionByte);
                    modelBytes.PathPointCollection = pathPointCollectionByte;
                    ModelBytes = modelBytes;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }

            });
            // This runs after the await, back on the context that started the command, so the
            // dialogs below are raised from that thread.
            LoadingCircle.Stop();
            if (!ret)
            {
                CommonMessage message = new CommonMessage(MessageType.Error,
                 this, "202412062102001", "创建模板失败，请检查参数！", new object[] { });
                CustomDialogWindow.ShowDialog(message, DialogType.Ok);
                return;
            }
            else
            {
                ShowDieAway.Show("模板创建成功！");
            }

        }
        /// <summary>
        /// When true, CropImage widens the crop so that one row of pixels fills the padded stride
        /// exactly; it defaults to on and is saved with the project.
        /// </summary>
        private bool isPixAlign = true;
        /// <summary>
        /// 是否像素对齐，即4的倍数
        /// </summary>
        [DataMember]
        public bool IsPixAlign
        {
            get => isPixAlign;
            set => SetProperty(ref isPixAlign, value);
        }
        /// <summary>
        /// Copies cropArea out of bitmap into a new bitmap at 1:1 scale, drawn with
        /// nearest-neighbour sampling so that pixels are copied without blending. The caller owns
        /// the returned bitmap and must dispose it; the source bitmap is left untouched.
        /// </summary>
        public System.Drawing.Bitmap CropImage(System.Drawing.Bitmap bitmap, System.Drawing.Rectangle cropArea)
        {
            if (isPixAlign)
            {
                //宽度进位为4的倍数
                int stride = cropArea.Width;
                // A throwaway bitmap with the crop size and the source pixel format is locked only
                // to read the stride GDI+ uses for it, which is the row length rounded up to a
                // multiple of 4 bytes.
                System.Drawing.Bitmap probeBitmap = new System.Drawing.Bitmap(cropArea.Width, cropArea.Height, bitmap.PixelFormat);
                var probeData = probeBitmap.LockBits(new System.Drawing.Rectangle(0, 0, probeBitmap.Width, probeBitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, probeBitmap.PixelFormat);
                stride = probeData.Stride;
                probeBitmap.UnlockBits(probeData);
                probeBitmap.Dispose();
                // Only 8-bit indexed, 24-bit RGB and 32-bit RGB or ARGB sources are accepted; any
                // other format throws NotSupportedException, after the probe bitmap has already
                // been created and disposed.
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
                // The width becomes the stride divided by the bytes per pixel. For example, an
                // 8-bit crop 201 wide has stride 204, so its width grows to 204. A 24-bit crop 201
                // wide has stride 604, and 604 / 3 gives 201 again by integer division; 32-bit
                // widths never change.
                cropArea.Width = stride / bytesPerPixel;
            }
            // The target uses the Bitmap constructor's default 32-bit ARGB format rather than the
            // source format, and is sized to the crop after any widening.
            System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap(cropArea.Width, cropArea.Height);

            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(newBitmap))
            {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                graphics.DrawImage(bitmap, new System.Drawing.Rectangle(0, 0, newBitmap.Width, newBitmap.Height),
                    cropArea, System.Drawing.GraphicsUnit.Pixel);
            }
            return newBitmap;
        }
        #region 模板生成参数

        /// <summary>
        /// 模板名称
        /// </summary>
        [DataMember]
        public string TemplateName
        {
            get => templateName;
            set { SetProperty(ref templateName, value); }
        }

        /// <summary>
        /// 过滤器
        /// </summary>
        [DataMember]
        public string Filter
        {
            get => filter;
            set { SetProperty(ref filter, value); }
        }

        /// <summary>
        /// 高斯模糊σ
        /// </summary>
        [DataMember]
        public double Alpha
        {
            get => alpha;
            set { SetProperty(ref alpha, value); }
        }

        /// <summary>
        /// Canny最低阈值
        /// </summary>
        [DataMember]
        public int ThresholdLow
        {
            get => thresholdLow;
            set { SetProperty(ref thresholdLow, value); }
        }

        /// <summary>
        /// Canny最高阈值
        /// </summary>
        [DataMember]
        public int ThresholdHigh
        {
            get => thresholdHigh;
            set { SetProperty(ref thresholdHigh, value); }
        }

        /// <summary>
        /// 保存原始图像
        /// </summary>
        [DataMember]
        public bool IsSaveOriginImage
        {
            get => isSaveOriginImage;
            set { SetProperty(ref isSaveOriginImage, value); }
        }

        /// <summary>
        /// 原始图像
        /// </summary>
        [DataMember]
        public ImageBytes OriginBitmap { get => originBitmap; set => SetProperty(ref originBitmap, value); }
		#region 内部变量
		/// <summary>
		/// 原始图像
		/// </summary>
		ImageBytes originBitmap;
		/// <summary>
		/// 裁剪图像
		/// </summary>
		ImageBytes imageBytesCropped;
		/// <summary>
		/// 创建的模板
		/// </summary>
		ModelBytes modelBytes;
		/// <summary>
		/// 边缘的路径集合
		/// </summary>
		PathPointCollection edgesModelPathPointCollection;

		/// <summary>
		/// Pyramid levels and the angle and scale steps start out null and are handed to
		/// FV.CreateScaledShapeModelXld unchanged while the user leaves them unset.
		/// </summary>
		int? numLevels;
		double? angleStep;
		double? scaleStep;
		#endregion
		/// <summary>
		/// 裁剪图像
		/// </summary>
		[DataMember]
        public ImageBytes InBitmap { get => imageBytesCropped; set => SetProperty(ref imageBytesCropped, value); }

        /// <summary>
        /// 创建的模板
        /// </summary>
        [DataMember]
        public ModelBytes ModelBytes { get => modelBytes; set => SetProperty(ref modelBytes, value); }

        /// <summary>
        /// 边缘的路径集合
        /// </summary>
        public PathPointCollection EdgesModelPathPointCollection
        {
            get => edgesModelPathPointCollection;
            set
            {
                // Every new edge set reruns FilterWork, which rebuilds
                // PathPointCollectionFilterData from it. This property is not a DataMember, so the
                // raw edges are not saved with the project; only the filtered result is.
                SetProperty(ref edgesModelPathPointCollection, value, () =>
                {
                    FilterWork();
                });
            }
        }
        /// <summary>
        /// 边缘的路径集合过滤后的数据
        /// </summary>
        [DataMember]
        public PathPointCollection PathPointCollectionFilterData
        {
            get => pathPointCollectionFilterData;
            set
            {
                SetProperty(ref pathPointCollectionFilterData, value);
                
            }
        }
        /// <summary>
        /// Starts visible to match isUseFilter being true; FilterWork replaces this instance but
        /// carries its visibility, colour and thickness over to the new one.
        /// </summary>
        private PathPointCollection pathPointCollectionFilterData = new PathPointCollection() { IsHide = false, StrokeColor = Colors.Lime, BrushThickness = 2 };
        /// <summary>
        /// 自定义绘制的数据
        /// </summary>
        [DataMember]
        public PathPointCollection PathPointCollectionSelfDrawData
        {
            get => pathPointCollectionSelfDrawData; set
            {
                SetProperty(ref pathPointCollectionSelfDrawData, value);
            }
        }
        /// <summary>
        /// Starts hidden to match isUseUserDraw being false; IsUserDrawDoWork toggles IsHide on
        /// this same instance rather than replacing it.
        /// </summary>
        private PathPointCollection pathPointCollectionSelfDrawData = new PathPointCollection() { IsHide = true, StrokeColor = Colors.Lime, BrushThickness = 2 };
        #endregion

        #region 金字塔层数/角度/缩放参数
        /// <summary>
        /// 金字塔层数
        /// </summary>
        [DataMember]
        public int? Numlevels { get => numLevels; set => SetProperty(ref numLevels, value); }
        /// <summary>
        /// 开始角°
        /// </summary>
        [DataMember]
        public double AngleStart {
            get => angleStart; set => SetProperty(ref angleStart, value); }

        /// <summary>
        /// Together with angleEnd, this gives a default rotation search range of -15° to +15°.
        /// </summary>
        double angleStart = -15;
        /// <summary>
        /// 结束角°
        /// </summary>
        [DataMember]
        public double AngleEnd {
            get => angleEnd; set => SetProperty(ref angleEnd, value); }
        double angleEnd = 15;
        /// <summary>
        /// 步进角°
        /// </summary>
        [DataMember]
        public double? AngleStep { get => angleStep; set => SetProperty(ref angleStep, value); }
        /// <summary>
        /// 最小缩放比
        /// </summary>
        [DataMember]
        public double ScaleMin { get => scaleMin; set => SetProperty(ref scaleMin, value); }

        /// <summary>
        /// Together with scaleMax, this gives a default scale range of 0.9 to 1.1, that is ±10%
        /// around the template size.
        /// </summary>
        double scaleMin = 0.9;
        /// <summary>
        /// 最大缩放比
        /// </summary>
        [DataMember]
        public double ScaleMax { get => scaleMax; set => SetProperty(ref scaleMax, value); }

        double scaleMax = 1.1;
        /// <summary>
        /// 步进缩放比
        /// </summary>
        [DataMember]
        public double? ScaleStep { get => scaleStep; set => SetProperty(ref scaleStep, value); }

        /// <summary>
        /// 最小对比度
        /// </summary>
        [DataMember]
        public int MinContrast { get => minContrast; set => SetProperty(ref minContrast, value); }
        #region 内部变量
        int minContrast = 5;
        #endregion
        #endregion

        #region ROI区域设置
        /// <summary>
        /// ROI区域设置 X坐标
        /// </summary>
        [DataMember]
        public double RoiX { get => roiX; set => SetProperty(ref roiX, value, UpdateRoiRect); }
        /// <summary>
        /// Each ROI setter rebuilds RoiRect through UpdateRoiRect, so RoiRect follows every edit of
        /// X, Y, width or height; the default region is 200 × 200 at (10, 10).
        /// </summary>
        double roiX = 10;
        /// <summary>
        /// ROI区域设置 Y坐标
        /// </summary>
        [DataMember]
        public double RoiY { get => roiY; set => SetProperty(ref roiY, value, UpdateRoiRect); }
        double roiY = 10;
        /// <summary>
        /// ROI区域设置 宽度
        /// </summary>
        [DataMember]
        public double RoiWidth { get => roiWidth; set => SetProperty(ref roiWidth, value, UpdateRoiRect); }
        double roiWidth = 200;
        /// <summary>
        /// ROI区域设置 高度
        /// </summary>
        [DataMember]
        public double RoiHeight { get => roiHeight; set => SetProperty(ref roiHeight, value, UpdateRoiRect); }
        double roiHeight = 200;
        /// <summary>
        /// ROI矩形
        /// </summary>
        [DataMember]
        public System.Windows.Rect RoiRect
        {
            get => roiRect; set => SetProperty(ref roiRect, value);
        }
        System.Windows.Rect roiRect;
        //更新ROI矩形参数
        private void UpdateRoiRect()
        {
            // Built from the backing fields, which SetProperty has already updated by the time its
            // callback runs.
            RoiRect = new System.Windows.Rect(roiX, roiY, roiWidth, roiHeight);
        }
        #endregion
        /// <summary>
        /// 是否过滤
        /// </summary>
        [DataMember]
        public bool IsUseFilter
        {
            get => isUseFilter;
            set
            {
                // The visibility toggle is skipped during JSON deserialisation, so loading a
                // project leaves the restored contour sets alone; at model time the flag still
                // decides whether filtered edges are used.
                SetProperty(ref isUseFilter, value, ()=> {
                    if (!Helper.IsJsonDeserializing)
                    {
                        IsFilterWork();
                        
                    }
                });
                
            }
        }
        /// <summary>
        /// 是否使用自己绘制
        /// </summary>
        [DataMember]
        public bool IsUseUserDraw
        {
            get => isUseUserDraw; set
            {
                // Outside deserialisation, this flag shows or hides the self-drawn contours
                // through IsUserDrawDoWork, following the same pattern as IsUseFilter.
                SetProperty(ref isUseUserDraw, value, () =>
                {
                    if (!Helper.IsJsonDeserializing)
                    {
                        IsUserDrawDoWork();

                    }
                });

            }
        }
        /// <summary>
        /// 过滤器选项 满足选择过滤
        /// </summary>
        public ObservableCollection<string> FilterCondition { get;set; } = new ObservableCollection<string>(new List<string>() { "大于", "小于" });
        /// <summary>
        /// 选中的过滤器
        /// </summary>
        [DataMember]
        public string SelectedFilterCondition
        {
            get => selectedFilterCondition;
            set
            {
                // Changing the comparison or the threshold refilters the current edges at once,
                // except during JSON deserialisation, when the restored
                // PathPointCollectionFilterData is kept.
                SetProperty(ref selectedFilterCondition, value, () =>
               {
                   if (!Helper.IsJsonDeserializing)
                   {
                       FilterWork();
                   }
               });

            }
        }
        /// <summary>
        /// 过滤器的值
        /// </summary>
        [DataMember]
        public double FilterNumValue
        {
            get => filterNumValue;
            set
            {
                SetProperty(ref filterNumValue, value, () =>
                {
                    if (!Helper.IsJsonDeserializing)
                    {
                        FilterWork();
                    }
                });

            }
        }
        #region 内部变量
        private bool isUseFilter = true;
        private bool isUseUserDraw = false;
        private string selectedFilterCondition = "大于";
        private double filterNumValue = 50;
        /// <summary>
        /// 过滤线条
        /// </summary>
        private void FilterWork()
        {
            // With no edges extracted yet there is nothing to filter, and the existing filtered
            // set is kept.
            if (EdgesModelPathPointCollection == null)
            {
                return;
            }
            PathPointCollection pathPointCollection = new PathPointCollection();
            // Keeps edges whose Length is strictly above or strictly below FilterNumValue. For
            // example, with 50 and lengths 30, 50 and 80, "大于" keeps only 80 and "小于" keeps only
            // 30. Any other condition string leaves the new set empty.
            if (selectedFilterCondition== "大于")
            {
                PathPoint[] result = EdgesModelPathPointCollection.Items.Where(t => t.Length > filterNumValue).ToArray();
                pathPointCollection = new PathPointCollection(result);
            }
            else if (selectedFilterCondition == "小于")
            {
                PathPoint[] result = EdgesModelPathPointCollection.Items.Where(t => t.Length < filterNumValue).ToArray();
                pathPointCollection = new PathPointCollection(result);
            }
            // The fresh collection inherits the old one's display settings, so a hidden filtered
            // set stays hidden after refiltering; assigning it through the property notifies
            // bindings.
            pathPointCollection.IsHide = pathPointCollectionFilterData.IsHide;
            pathPointCollection.StrokeColor = pathPointCollectionFilterData.StrokeColor;
            pathPointCollection.BrushThickness = pathPointCollectionFilterData.BrushThickness;
            PathPointCollectionFilterData = pathPointCollection;
        }
        private void IsFilterWork()
        {
            // Mutates IsHide on the existing collection and calls Update on it instead of
            // assigning a new instance, so PathPointCollectionFilterData itself raises no property
            // change.
            if (isUseFilter)
            {
                pathPointCollectionFilterData.IsHide = false;
                pathPointCollectionFilterData.Update();
            }
            else
            {
                pathPointCollectionFilterData.IsHide = true;
                pathPointCollectionFilterData.Update();
            }
        }
        private void IsUserDrawDoWork()
        {
            if (isUseUserDraw)
            {
                pathPointCollectionSelfDrawData.IsHide = false;
                pathPointCollectionSelfDrawData.Update();
            }
            else
            {
                pathPointCollectionSelfDrawData.IsHide = true;
                pathPointCollectionSelfDrawData.Update();
            }
        }
        #endregion
        /// <summary>
        /// json序列化
        /// </summary>
        private string Serialize()
        {
            return Helper.SerializeObject(this, new Type[] { typeof(FlowItemToolTemplateMatching) }, null);
        }
        /// <summary>
        /// json反序列化
        /// </summary>
        private TemplateMatchingWinUserControlViewModel Deserialize(string str)
        {
            
            // Any text that does not deserialise to this view model yields null.
            object obj = Helper.DeserializeObject(str, null);
            if (obj is TemplateMatchingWinUserControlViewModel ret)
            {
                // The result is attached to this instance's owner, replacing whatever owner the
                // JSON produced.
                ret.SetOwner(templateMatching);
                return ret;
            }
            return null;
        }
        /// <summary>
        /// 克隆
        /// </summary>
        public TemplateMatchingWinUserControlViewModel Clone()
        {
            // Copies this instance by serialising it and deserialising the text, and the copy
            // keeps the same owner through Deserialize; the result is null if the text does not
            // come back as this type.
            return Deserialize(Serialize());
        }
    }
}

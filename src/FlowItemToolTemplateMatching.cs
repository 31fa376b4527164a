/*
 * Locates contour templates in an input image and publishes the pose of the match found. Templates
 * live in an observable list of XldModel items, each holding a view model with model bytes. Every
 * change to that list re-indexes the items and merges their bytes with FV.CombineModels into
 * modelObj. DoFunction resets the outputs and passes the image, modelObj and the search settings
 * to FV.FindScaledShapeModelXld; on success it writes the rounded position, angle, scale and score
 * plus a ShapeTransformData. Templates enter the list from a create dialog, a loaded .contoursprj
 * file or an edit dialog working on a clone, and each XldModel carries delete and move commands
 * that act on the shared list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using FlowVisualStudio.BaseModel;
using FlowVisualStudio.BaseModel.Controls.DialogWindow;
using FlowVisualStudio.BaseModel.Core;
using FlowVisualStudio.FlowFunction.Core;
using FlowVisualStudio.FlowFunction.Model;
using FlowVisualStudio.FlowMachineVisionPlug.TemplateMatching;
using FlowVisualStudio.ImageOperate;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using Unity;



namespace FlowVisualStudio.FlowMachineVisionPlug
{
    [DataContract]
    [FlowItemToolInfo(ToolFunctionName = "轮廓匹配", Resource = "/TemplateMatching/ItemToolResource.xaml")]
    public class FlowItemToolTemplateMatching : FlowItemTool
    {
        #region 成员变量
        /// <summary>
        /// Template selected in the list; the edit command works on it and returns at once while it
        /// is null.
        /// </summary>
        private XldModel currentXldModel;
        /// <summary>
        /// The same collection instance is handed to each XldModel as its owner, so the per-item
        /// delete and move commands change this list directly.
        /// </summary>
        private ObservableCollection<XldModel> xldModels = new ObservableCollection<XldModel>();
        /// <summary>
        /// Combined model built from all templates in list order; the collection handler rebuilds
        /// it and DoFunction reads it.
        /// </summary>
        private object modelObj;
        /// <summary>
        /// Search settings passed unchanged to FV.FindScaledShapeModelXld. The defaults search
        /// angles from -10 to 10 and scales from 0.9 to 1.1, accept scores of 0.5 or more and ask
        /// for one match.
        /// </summary>
        private double angleStart = -10;
        private double angleEnd = 10;
        private double scaleMin = 0.9;
        private double scaleMax = 1.1;
        private double minScore = 0.5;
        private int numMatches = 1;
        private double maxOverLap = 0.5;
        /// <summary>
        /// The default value is one of the SubPixes entries.
        /// </summary>
        private string subPix = "least_squares";
        private int numLevels = 5;
        private double greediness = 0.8;
        /// <summary>
        /// Cleared at the start of each run and set to the search result object only when a match
        /// is found.
        /// </summary>
        private object currentModel;

        private ShapeTransformData shapeTransform;
        #endregion 成员变量

        /// <summary>
        /// Choices offered for SubPix.
        /// </summary>
        public List<string> SubPixes
        {
            get;
            set;
        } = new List<string>()
        {
            "none",
            "interpolation",
            "least_squares",
            "least_squares_high",
            "least_squares_very_high",
            "max_deformation 1",
            "max_deformation 2",
            "max_deformation 3",
            "max_deformation 4",
            "max_deformation 5",
            "max_deformation 6"
        };

        public FlowItemToolTemplateMatching()
            : this(null)
        {

        }

        [InjectionConstructor]
        public FlowItemToolTemplateMatching(IParamParent parent)
            : base(parent)
        {
            CreateModelCommand = new DelegateCommand<UIElement>(OnCreateModelClick);
            LoadModelCommand = new DelegateCommand(OnLoadModelClick);
            DeleteAllTemplateCommand = new DelegateCommand(OnDeleteAllTemplateClick);
            EditTemplateCommand = new DelegateCommand<UIElement>(OnEditTemplateClick);
            // Any add, remove, move or replace in the template list rebuilds the combined model,
            // so modelObj always follows list order.
            xldModels.CollectionChanged += XldModels_CollectionChanged;
        }

        /// <summary>
        /// Runs for every collection event, including the Reset raised by Clear, and rebuilds from
        /// scratch rather than from the event arguments. For example, templates A, B, C with C
        /// moved up become A, C, B, with indices 0, 1, 2 and a combined array in that order. An
        /// empty list passes an empty array.
        /// </summary>
        private void XldModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //更新
            List<ModelBytes> modelList = new List<ModelBytes>();
            for (int i = 0; i < xldModels.Count; i++)
            {
                xldModels[i].Index = i;
                // Each template contributes its view model's ModelBytes. The create path only adds
                // templates whose bytes are non-null, while loaded templates carry whatever bytes
                // the file held.
                modelList.Add(xldModels[i].TemplateMatchingWinUserControlViewModel.ModelBytes);
            }
            // The field is assigned directly, so ModelObj raises no change notification for this
            // rebuild.
            modelObj = FV.CombineModels(modelList.ToArray());
        }
        #region 属性
        public XldModel CurrentXldModel
        {
            get
            {
                return currentXldModel;
            }
            set
            {
                SetProperty(ref currentXldModel, value);
            }
        }

        /// <summary>
        /// Edits a clone of the selected template's view model, so cancelling the dialog leaves the
        /// original untouched.
        /// </summary>
        private void OnEditTemplateClick(UIElement uiElement)
        {
            if (currentXldModel == null)
                return;
            var win = ((FrameworkElement)uiElement).GetWindowFromControl();
            TemplateMatchingSettingWindow settingW = new TemplateMatchingSettingWindow();
            var viewModel = currentXldModel.TemplateMatchingWinUserControlViewModel.Clone();
            settingW.DataContext = viewModel;
            settingW.Title = "编辑模板".Convert();
            TemplateMatchingWinUserControl uc = new TemplateMatchingWinUserControl();
            settingW.Content = uc;
            settingW.Owner = win;
            settingW.ResizeMode = ResizeMode.NoResize;
            settingW.Width = 960;
            settingW.Height = 580;
            settingW.ShowDialog();

            if (viewModel.IsButtonOK)
            {
                // On OK the old item is removed and a new XldModel is inserted at the same
                // position. This raises two collection events, and the combined model is rebuilt
                // after each, ending with the edited template in its former place.
                int index = xldModels.IndexOf(currentXldModel);
                xldModels.RemoveAt(index);
                var xldModel = new XldModel(xldModels);
                xldModel.Name = viewModel.TemplateName;
                xldModel.TemplateMatchingWinUserControlViewModel = viewModel;
                xldModels.Insert(index, xldModel);
                CurrentXldModel = xldModel;
            }
            // Reactivates the owner of the window hosting the control once the dialog closes,
            // whatever its result.
            win.Owner.Activate();
        }

        /// <summary>
        /// Only a Yes result clears the list. Clear raises a Reset event, so the combined model is
        /// rebuilt from an empty array.
        /// </summary>
        private void OnDeleteAllTemplateClick()
        {
            var dialogResult = CustomDialogWindow.ShowDialog(new CommonMessage(MessageType.Warning,this,"202412112255001", "是否确认删除所有模板？"), DialogType.OKCancel);
            if (dialogResult.Result != ButtonResult.Yes)
                return;
            XldModels.Clear();
        }

        /// <summary>
        /// Opens the template dialog with a fresh view model bound to this tool.
        /// </summary>
        private void OnCreateModelClick(UIElement uiElement)
        {
            var win = ((FrameworkElement)uiElement).GetWindowFromControl();
            TemplateMatchingSettingWindow settingW = new TemplateMatchingSettingWindow();
            TemplateMatchingWinUserControlViewModel viewModel = new TemplateMatchingWinUserControlViewModel(this);
            settingW.DataContext = viewModel;
            settingW.Title = "编辑模板".Convert();
            TemplateMatchingWinUserControl uc = new TemplateMatchingWinUserControl();
            settingW.Content = uc;
            settingW.Owner = win;
            settingW.ResizeMode = ResizeMode.NoResize;
            settingW.Width = 960;
            settingW.Height = 580;
            settingW.ShowDialog();
            win.Owner.Activate();
            // A template is added only when the dialog ended with OK and produced model bytes;
            // otherwise nothing changes. Adding it also selects the new template and triggers a
            // rebuild of the combined model.
            if (viewModel.IsButtonOK&&viewModel.ModelBytes!=null)
            {
                var xldModel = new XldModel(xldModels);
                xldModel.Name = viewModel.TemplateName;
                xldModel.TemplateMatchingWinUserControlViewModel = viewModel;
                xldModels.Add(xldModel);
                CurrentXldModel = xldModel;
            }
        }

        private void OnLoadModelClick()
        {
            // Created before the file dialog opens; if the dialog is cancelled, it is simply
            // dropped.
            XldModel xldModel = new XldModel(xldModels);
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "请选择模型文件";
            openFileDialog.Multiselect = false;
            //初始目录（本地）
            openFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            openFileDialog.Filter = "Model File(*.contoursprj;)|*.contoursprj;";
            if (openFileDialog.ShowDialog() == true)
            {
                string fileName = openFileDialog.FileNames[0];
                string name = System.IO.Path.GetFileName(fileName);
                // The name is the file name up to its first dot, so part.v2.contoursprj becomes
                // part.
                name = name.Split('.')[0];
                string content = File.ReadAllText(fileName);
                // The file text is deserialized and cast; content of another type makes the cast
                // throw InvalidCastException.
                TemplateMatchingWinUserControlViewModel viewModel = (TemplateMatchingWinUserControlViewModel)content.DeserializeObject();
                // Binds the loaded view model to this tool, as the create path does through the
                // view model's constructor.
                viewModel.SetOwner(this);
                xldModel.TemplateMatchingWinUserControlViewModel = viewModel;
                xldModel.Name = name;
                xldModels.Add(xldModel);
                CurrentXldModel = xldModel;
            }
        }

        /// <summary>
        /// 模型
        /// </summary>
        /// <remarks>允许多个模板</remarks>
        [DataMember]
        public ObservableCollection<XldModel> XldModels
        {
            get
            {
                return xldModels;
            }
            set
            {
                SetProperty(ref xldModels, value);
            }
        }

        /// <summary>
        /// 输入图像
        /// </summary>
        [DataMember]
        [InputParamGroup("常用输入", ParamName = "输入图像")]
        public F_ImageBytes InBitmap { get; set; }
        /// <summary>
        /// 输出图像
        /// </summary>
        [DataMember]
        [OutputParamGroup("输出", ParamName = "输出图像")]
        public F_ImageBytes OutBitmap { get; set; }

        /// <summary>
        /// X takes the match column and Y the match row from the search; both are 0 after a run
        /// without a match.
        /// </summary>
        [DataMember]
        [OutputParamGroup("输出", ParamName = "中心X")]
        public F_Double X { get; set; }
        [DataMember]
        [OutputParamGroup("输出", ParamName = "中心Y")]
        public F_Double Y { get; set; }
        [DataMember]
        [OutputParamGroup("输出", ParamName = "角度")]
        public F_Double Angle { get; set; }
        [DataMember]
        [OutputParamGroup("输出", ParamName = "得分")]
        public F_Double Score { get; set; }
        [DataMember]
        [OutputParamGroup("输出", ParamName = "缩放比例")]
        public F_Double Scale { get; set; }
        [DataMember]
        [OutputParamGroup("输出", ParamName = "模型")]
        public F_String OutModel { get; set; }

        public object ModelObj
        {
            get
            {
                return modelObj;
            }
            set
            {
                SetProperty(ref modelObj, value);
            }
        }

        public DelegateCommand<UIElement> CreateModelCommand { get; set; }
        public DelegateCommand LoadModelCommand { get; set; }
        public DelegateCommand DeleteAllTemplateCommand { get; set; }
        public DelegateCommand<UIElement> EditTemplateCommand { get; set; }
        public DelegateCommand ModelLeftButtonClick { get; set; }

        /// <summary>
        /// The search settings are DataMember properties, so they are saved with the tool, and each
        /// setter notifies through SetProperty.
        /// </summary>
        [DataMember]
        public double AngleStart
        {
            get { return angleStart; }
            set { SetProperty(ref angleStart, value); }
        }

        [DataMember]
        public double AngleEnd
        {
            get { return angleEnd; }
            set { SetProperty(ref angleEnd, value); }
        }

        [DataMember]
        public double ScaleMin
        {
            get { return scaleMin; }
            set { SetProperty(ref scaleMin, value); }
        }

        [DataMember]
        public double ScaleMax
        {
            get { return scaleMax; }
            set { SetProperty(ref scaleMax, value); }
        }

        [DataMember]
        public double MinScore
        {
            get { return minScore; }
            set { SetProperty(ref minScore, value); }
        }

        [DataMember]
        public int NumMatches
        {
            get { return numMatches; }
            set { SetProperty(ref numMatches, value); }
        }

        [DataMember]
        public double MaxOverLap
        {
            get { return maxOverLap; }
            set { SetProperty(ref maxOverLap, value); }
        }

        [DataMember]
        public string SubPix
        {
            get { return subPix; }
            set { SetProperty(ref subPix, value); }
        }

        [DataMember]
        public int NumLevels
        {
            get { return numLevels; }
            set { SetProperty(ref numLevels, value); }
        }

        [DataMember]
        public double Greediness
        {
            get { return greediness; }
            set { SetProperty(ref greediness, value); }
        }

        public object CurrentModel
        {
            get
            {
                return currentModel;
            }
            set
            {
                SetProperty(ref currentModel, value);
            }
        }
        /// <summary>
        /// Pose of the last match as an offset, an angle and a uniform scale. It is replaced only
        /// on a successful run and keeps its previous value after a failed one.
        /// </summary>
        public ShapeTransformData ShapeTransformData
        {
            get
            {
                return shapeTransform;
            }
            set
            {
                SetProperty(ref shapeTransform, value);
            }
        }
        #endregion  属性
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
            CurrentModel = null;
            X.SetDesiredValue(0);
            Y.SetDesiredValue(0);
            Angle.SetDesiredValue(0);
            Scale.SetDesiredValue(0);
            Score.SetDesiredValue(0);
            // The output image is the input passed straight through, including when no match is
            // found.
            OutBitmap.SetDesiredValue(InBitmap.GetValue());
            // Outputs are reset to zero first so a failed search never leaves values from the
            // previous run. A null input image is an error, as in the ROI tool.
            if (InBitmap.GetValue() == null)
                throw new Exception("输入参数为空");
            // A single pose comes back through the out parameters, and a positive return value is
            // taken as a match.
            int n = FV.FindScaledShapeModelXld(InBitmap.GetValue().ToBitmap(), modelObj, angleStart, angleEnd, scaleMin, scaleMax,
                minScore, numMatches, maxOverLap, subPix, numLevels, greediness, out double row, out double col, out double angle, out double scale, out double score, out object result);
            if (n >0)
            {
                // Position and angle are rounded to three decimals, scale and score to four: a col
                // of 123.45678 gives X 123.457, and a score of 0.876543 gives 0.8765.
                X.SetDesiredValue(Math.Round(col, 3));
                Y.SetDesiredValue(Math.Round(row, 3));
                Angle.SetDesiredValue(Math.Round(angle, 3));
                Scale.SetDesiredValue(Math.Round(scale, 4));
                Score.SetDesiredValue(Math.Round(score, 4));
                CurrentModel = result;
                //偏移量
                ShapeTransformData = new ShapeTransformData()
                {
                    OffsetX = col,
                    OffsetY = row,
                    Angle = angle,
                    ScaleX = scale,
                    ScaleY = scale
                };
                return RunResult.OK;
            }
            // With no match, the outputs stay at zero, CurrentModel stays null and the run reports
            // Abort.
            return RunResult.Abort;
        }

        #region 界面UI交互
        /// <summary>
        /// OK and Cancel of the tool dialog do nothing for this tool.
        /// </summary>
        protected override void OnCancelClick()
        {
        }

        protected override void OnEnsureClick()
        {
        }
        #endregion
    }

    /// <summary>
    /// One template entry in the tool's list: a name, its position, its view model and commands
    /// that delete or move the entry inside the owner list.
    /// </summary>
    [DataContract]
    public class XldModel : BindableBase
    {
        /// <summary>
        /// List this entry belongs to. The delete and move commands need it to be non-null, and the
        /// parameterless constructor leaves it null.
        /// </summary>
        private ObservableCollection<XldModel> owner;
        private int index;
        private string name;
        private TemplateMatchingWinUserControlViewModel templateMatchingWinUserControlViewModel;

        [DataMember]
        public ObservableCollection<XldModel> Owner
        {
            get
            {
                return owner;
            }
            set
            {
                SetProperty(ref owner, value);
            }
        }

        public XldModel(ObservableCollection<XldModel> xldModels)
        {
            owner = xldModels;
            DeleteTemplateCommand = new DelegateCommand<Button>(OnDeleteTemplateClick);
            MoveUpTemplateCommand = new DelegateCommand<Button>(OnMoveUpTemplateClick);
            MoveDownTemplateCommand = new DelegateCommand<Button>(OnMoveDownTemplateClick);
        }

        public XldModel() : this(null)
        {

        }

        public DelegateCommand<Button> DeleteTemplateCommand { get; set; }
        public DelegateCommand<Button> MoveUpTemplateCommand { get; set; }
        public DelegateCommand<Button> MoveDownTemplateCommand { get; set; }

        /// <summary>
        /// Position in the owner list, rewritten by the tool's collection handler after every
        /// change.
        /// </summary>
        [DataMember]
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                SetProperty(ref index, value);
            }
        }



        [DataMember]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // The callback runs only when the name actually changes, and it copies the name to
                // the view model's TemplateName when a view model is attached. The tool sets Name
                // before assigning the view model, so at that point nothing is copied.
                SetProperty(ref name, value, () =>
                {
                    if (templateMatchingWinUserControlViewModel != null)
                    {
                        templateMatchingWinUserControlViewModel.TemplateName = name;
                    }
                });
            }
        }

        [DataMember]
        public TemplateMatchingWinUserControlViewModel TemplateMatchingWinUserControlViewModel
        {
            get
            {
                return templateMatchingWinUserControlViewModel;
            }
            set
            {
                SetProperty(ref templateMatchingWinUserControlViewModel, value);
            }
        }

        /// <summary>
        /// Removes the entry bound to the pressed button, read from its DataContext rather than
        /// this instance; the removal triggers a rebuild of the combined model.
        /// </summary>
        private void OnDeleteTemplateClick(Button button)
        {
            XldModel xldModel = button.DataContext as XldModel;
            if (xldModel != null)
            {
                owner.Remove(xldModel);
            }
        }

        private void OnMoveUpTemplateClick(Button button)
        {
            XldModel xldModel = button.DataContext as XldModel;
            if (xldModel != null)
            {
                // For the top entry, now is 0 and next is -1, so the move is skipped; an entry not
                // in the list gives -1 and -2 and is skipped too.
                int now = owner.IndexOf(xldModel);
                int next = now - 1;
                if (next < 0)
                {
                    return;
                }
                owner.Move(now, next);
            }
        }

        private void OnMoveDownTemplateClick(Button button)
        {
            XldModel xldModel = button.DataContext as XldModel;
            if (xldModel != null)
            {
                // For the last of three entries, now is 2 and next is 3, which exceeds Count - 1 =
                // 2, so nothing moves.
                int now = owner.IndexOf(xldModel);
                int next = now + 1;
                if (next > owner.Count - 1)
                {
                    return;
                }
                owner.Move(now, next);
            }
        }

    }

}

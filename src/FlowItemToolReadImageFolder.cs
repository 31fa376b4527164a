/*
 * Image-source tool node that holds an ordered, serialized list of image file paths and outputs
 * one image at a time. The selected entry drives the output: setting SelectedImagePath rebuilds
 * OutBitmapPath, and setting OutBitmapPath pushes its bytes into OutBitmap. The previous and next
 * commands and DoFunction move the selection by one position, clamped to the list bounds. They
 * rely on each entry's Index matching its position. A CollectionChanged handler keeps the
 * selection, the indexes and the error message in step with list edits; while Helper reports JSON
 * deserialization, it instead checks that each loaded file still exists.
 */
using FlowVisualStudio.BaseModel.Controls;
using FlowVisualStudio.BaseModel.Core;
using FlowVisualStudio.FlowFunction.Core;
using FlowVisualStudio.FlowFunction.Model;
using Prism.Commands;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization;
using Unity;
using System;
using System.Windows;
using FlowVisualStudio.BaseModel;

using Application = System.Windows.Application;


namespace FlowVisualStudio.FlowMachineVisionPlug
{
    /// <summary>
    /// 图像源控件
    /// </summary>
    [DataContract]
    [FlowItemToolInfo(ToolFunctionName = @"图像源", Resource = @"/ReadImageFolder/ItemToolResource.xaml")]
    public class FlowItemToolReadImageFolder : FlowItemTool
    {
        #region 空参构造函数

        /// <summary>
        /// 空参数构造函数
        /// </summary>
        public FlowItemToolReadImageFolder() : this(null)
        {

        }

        #endregion 空参构造函数

        #region message参数

        /// <summary>
        /// Error message owned by this tool. It is switched on when a loaded path's file is
        /// missing, and switched off when the list is cleared or a removal leaves every entry
        /// valid; its Parent is set in the constructor.
        /// </summary>
        public SolutionMessage SolutionMessage1 { get; } = new SolutionMessage
        {
            MessageType = "Error",
            Key = "202411131409001",
        };

        #endregion message参数


        #region 自定义命令

        /// <summary>
        /// 上一张图片委托命令
        /// </summary>
        public DelegateCommand ForeButtonCommand { get; set; }
        /// <summary>
        /// 下一张图片委托命令
        /// </summary>
        public DelegateCommand NextButtonCommand { get; set; }

        /// <summary>
        /// 上一张图片委托命令实现函数
        /// </summary>
        private void OnForeButtonClick()
        {
            // With nothing selected the command does nothing.
            if (SelectedImagePath != null)
            {
                // Uses the entry's stored Index rather than searching the list, so Index must
                // equal the entry's position.
                int index = SelectedImagePath.Index;
                index--;

                //边界处理
                if (index < 0)
                {
                    // At the first image the command stays put: Index 0 gives -1, which is clamped
                    // back to 0.
                    index = 0;
                }

                SelectedImagePath = AllImagePathList[index];
            }
        }
        /// <summary>
        /// 下一张图片委托命令实现函数
        /// </summary>
        private void OnNextButtonClick()
        {
            if (SelectedImagePath != null)
            {
                int index = SelectedImagePath.Index;
                index++;

                //边界处理
                if (index > AllImagePathList.Count - 1)
                {
                    // At the last image the command stays put: with 5 entries, Index 4 gives 5,
                    // which is clamped back to 4.
                    index = AllImagePathList.Count - 1;
                }

                SelectedImagePath = AllImagePathList[index];
            }
        }
        #endregion 自定义命令


        #region 构造函数

        [InjectionConstructor]
        public FlowItemToolReadImageFolder(IParamParent parent):base(parent)
        {
            ForeButtonCommand = new DelegateCommand(OnForeButtonClick);
            NextButtonCommand = new DelegateCommand(OnNextButtonClick);

            this.SolutionMessage1.Parent = this;
            // Hooks list edits so that the selection, the indexes and the error message follow
            // them.
            AllImagePathList.CollectionChanged += AllImagePathList_CollectionChanged;

            //初始化
            Helper.JsonSerializerBeginInvoke(new Action(
          () => {
              // This runs later through Helper.JsonSerializerBeginInvoke and reads the list only
              // when it runs, so entries loaded after construction can be selected;
              // SelectedImagePath itself is not serialized.
              if (this.AllImagePathList.Count > 0)
              {
                  this.SelectedImagePath = this.AllImagePathList[0];
              }
          }
       ));
        }

        #endregion 构造函数


        /// <summary>
        /// ObservableCollection.Add raises one event per item, so both branches examine only
        /// NewItems[0].
        /// </summary>
        private void AllImagePathList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //2.跳过json反序列化过程的代码执行
            if (!Helper.IsJsonDeserializing)
            {
                // Selects the first added entry only when nothing is selected; e.g. adding three
                // files to an empty list selects the first, and the next two Adds leave the
                // selection alone.
                if (e.Action == NotifyCollectionChangedAction.Add && this.selectedImagePath == null
                && e.NewItems?.Count > 0)
                {
                    if (e.NewItems[0] is ImagePath path && this.SelectedImagePath == null)
                    {
                        this.SelectedImagePath = path;
                    }
                }
                // Reset comes from Clear, which removes every entry, so any missing-file message
                // no longer applies.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    this.SolutionMessage1.IsOff();
                }
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    //有一个路径不正确
                    var hasInvalidPath = false;

                    // Renumbers every entry to its new position so the Index-based moves stay
                    // aligned; removing b from [a, b, c] changes c's Index from 2 to 1.
                    for (int i = 0; i < AllImagePathList.Count; i++)
                    {
                        AllImagePathList[i].Index = i;

                        if (!AllImagePathList[i].Validate)
                        {
                            hasInvalidPath = true;
                        }
                    }
                    // The message is cleared only when no remaining entry is marked invalid.
                    if (!hasInvalidPath)
                    {
                        this.SolutionMessage1.IsOff();
                    }
                }
            }
            else
            {
                // While deserializing, each loaded entry is checked on disk and flagged; the
                // selection is left to the deferred action queued in the constructor.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    if (e.NewItems[0] is ImagePath imagePath)
                    {
                        if (File.Exists(imagePath.Path))
                        {
                            imagePath.Validate = true;
                        }
                        else
                        {
                            imagePath.Validate = false;

                            // One missing file is enough to raise the error message.
                            this.SolutionMessage1.IsOn();
                        }
                    }
                }
            }

        }


        #region 输出参数

        /// <summary>
        /// 输出图像
        /// </summary>
        [OutputParamGroup("输出", ParamName = "输出图像")]
        [DataMember]
        public F_ImageBytes OutBitmap { get; set; }

        /// <summary>
        /// Not serialized; it is rebuilt from the selection whenever the selection changes.
        /// </summary>
        BitmapPath outBitmapPath;
        /// <summary>
        /// 输出图像
        /// </summary>
        public BitmapPath OutBitmapPath
        {
            get { return outBitmapPath; }
            set
            {
                // Once the backing field is set, OutBitmap follows: it gets the bitmap's bytes
                // when there is a path, or null when the value is cleared.
                SetProperty(ref outBitmapPath, value);
                if (outBitmapPath != null)
                {
                    OutBitmap.SetDesiredValue(outBitmapPath.ImageBytes);
                }
                else
                {
                    OutBitmap.SetDesiredValue(null);
                }
            }
        }

        #endregion 输出参数

        #region 属性参数
        /// <summary>
        /// 自动增加自动模式
        /// </summary>
        bool autoIncrease = true;
        /// <summary>
        /// 自动增加自动模式
        /// </summary>
        [DataMember]
        public bool AutoIncrease { get => autoIncrease; set => SetProperty(ref autoIncrease, value); }

        /// <summary>
        /// 所有的文件路径
        /// </summary>
        ObservableCollection<ImagePath> allImagePathList = new ObservableCollection<ImagePath>();
        /// <summary>
        /// 所有的文件夹图片
        /// </summary>
        [DataMember]
        public ObservableCollection<ImagePath> AllImagePathList { get => allImagePathList; set => SetProperty(ref allImagePathList, value); }


        /// <summary>
        /// Not a DataMember, so after loading it is restored by the constructor's deferred action
        /// rather than from saved data.
        /// </summary>
        ImagePath selectedImagePath;
        /// <summary>
        /// 选择的文件路径
        /// </summary>
        public ImagePath SelectedImagePath
        {
            get => selectedImagePath; set => SetProperty(
    ref selectedImagePath,
     value, () =>
     {
         if (selectedImagePath != null)
         {
             // Changing the selection at once builds a new BitmapPath, whose setter in turn
             // updates OutBitmap.
             OutBitmapPath = new BitmapPath(selectedImagePath.Path);
         }
         else
         {
             OutBitmapPath = null;
         }
     });
        }

        #endregion 属性参数

        #region 通用代码

        public override Type ReturnType { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public override Delegate DelegateFunction => throw new NotImplementedException();
        public override bool OnParamSettingChanged(object sender, ParamChangedEventArgs e)
        {
            return true;
        }
        #endregion 通用代码

        #region 主要功能函数 

        protected override RunResult DoFunction(RunFunctionState runFunctionState)
        {
            // Starts from the stored Index of the current selection.
            int index = SelectedImagePath.Index;

            if (autoIncrease)
            {

                // With AutoIncrease on, each run moves one entry ahead, so a run made with index 0
                // selected outputs the entry at index 1.
                index++;

            }

            //边界处理
            if (index > AllImagePathList.Count - 1)
            {
                // Clamps at the last entry: with 3 entries and index 2 selected, 3 becomes 2 and
                // the same image is output again.
                index = AllImagePathList.Count - 1;
            }


            //更新选择的图片
            this.SetProperty(ref selectedImagePath, AllImagePathList[index]);


            //更新输出
            if (selectedImagePath != null)
            {
                // The output is rebuilt here because the field was set directly, without the
                // setter's callback; this also reloads the image when clamping left the selection
                // unchanged.
                OutBitmapPath = new BitmapPath(selectedImagePath.Path);
            }
            else
            {
                OutBitmapPath = null;
            }


            //是否是最后一个运行
            if (runFunctionState != null)
            {
                // Marks the run as last once the last entry is reached; with AutoIncrease off and
                // the last entry selected, this is true on every run.
                runFunctionState.IsLastRun = (index == AllImagePathList.Count - 1);
            }


            //算法执行结果
            return RunResult.Success;
        }

        #region 取消和确定按钮的实现函数

        protected override void OnCancelClick()
        {
        }

        protected override void OnEnsureClick()
        {
        }

        #endregion 取消和确定按钮的实现函数

        #endregion 主要功能函数
    }
}

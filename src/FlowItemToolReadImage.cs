/*
 * Image-reading tool node. On each run it takes the path string from the ImagePath input, builds a
 * BitmapPath from it and publishes that object's ImageBytes on OutBitmap. It has no settings, and
 * its cancel and confirm handlers do nothing.
 */
#region using

using System;
using System.Runtime.Serialization;
using FlowVisualStudio.BaseModel.Core;
using FlowVisualStudio.FlowFunction.Core;
using FlowVisualStudio.FlowFunction.Model;
using FlowVisualStudio.ImageOperate;
using Unity;
using System.Windows;

using Application = System.Windows.Application;
using Newtonsoft.Json;

#endregion using

namespace FlowVisualStudio.FlowMachineVisionPlug
{
    /// <summary>
    /// 读取图像控件
    /// </summary>
    [DataContract]
    [FlowItemToolInfo(ToolFunctionName = @"读取图像", Resource = @"/ReadImage/ItemToolResource.xaml")]
    public class FlowItemToolReadImage : FlowItemTool
    {
        #region 构造函数

        /// <summary>
        /// Chains to the Unity injection constructor with a null parent so both creation paths
        /// share the base setup.
        /// </summary>
        public FlowItemToolReadImage():this(null)
        {

        }
        [InjectionConstructor]
        public FlowItemToolReadImage(IParamParent parent) : base(parent)
        {
            
        }

        #endregion 构造函数

        #region 输出参数

        /// <summary>
        /// Although it sits in the output region, this is the tool's only input, marked with
        /// InputParamGroup; its value is read fresh on every run.
        /// </summary>
        [DataMember]
        [InputParamGroup("常用输入", ParamName = "图像文件路径")]
        public F_String ImagePath { get; set; }

        /// <summary>
        /// 输出图像
        /// </summary>
        [OutputParamGroup("输出")]
        [DataMember]
        public F_ImageBytes OutBitmap { get; set; }
        #endregion 输出参数

        #region 通用代码

        public override Type ReturnType { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public override Delegate DelegateFunction => throw new NotImplementedException();
        /// <summary>
        /// Accepts every parameter change by returning true.
        /// </summary>
        public override bool OnParamSettingChanged(object sender, ParamChangedEventArgs e)
        {
            return true;
        }

        #endregion 通用代码



        #region 主要功能函数 


        //主要算法实现函数


        protected override RunResult DoFunction(RunFunctionState runFunctionState)
        {
            // The path is passed to BitmapPath as it is, with no check here; whatever ImageBytes
            // that object yields goes to OutBitmap, and the run reports success.
            OutBitmap.SetDesiredValue(new BitmapPath(ImagePath.GetValue()).ImageBytes);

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

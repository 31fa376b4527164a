/*
 * Edge tool node for the flow editor. On each run it copies the input image unchanged to
 * OutBitmap. It then passes four things to FV.EdgesSub: a bitmap of the input, a rectangle
 * covering the whole image, and the settings Filter, Alpha, ThresholdLow and ThresholdHigh. The
 * returned path collection is published on OutPathes. The settings are serialized data members
 * that raise change notifications through SetProperty.
 */
#region using

using FlowVisualStudio.BaseModel.Core;
using FlowVisualStudio.FlowFunction.Core;
using FlowVisualStudio.FlowFunction.Model;
using Prism.Commands;
using System;
using System.Data;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using Unity;
using FlowVisualStudio.ImageOperate;
using FlowVisualStudio.BaseModel;
using Newtonsoft.Json;
using Application = System.Windows.Application;

#endregion using

namespace FlowVisualStudio.FlowMachineVisionPlug
{
    [DataContract]
    [FlowItemToolInfo(ToolFunctionName = "边沿检测",Resource =@"/EdgesSubPix/ItemToolResource.xaml")]
    public class FlowItemEdgesSubPix : FlowItemTool
    {
        #region 构造函数

        /// <summary>
        /// Chains to the injection constructor with a null parent, so both ways of creating the
        /// tool run the same base setup.
        /// </summary>
        public FlowItemEdgesSubPix():this(null)
        {

        }

        #endregion 构造函数

        #region 输入参数

        [DataMember]
        [InputParamGroup("常用输入",ParamName =@"输入图像")]
        public F_ImageBytes InBitmap { get; set; }

        #endregion 输入参数

        #region 输出参数

        [DataMember]
        [OutputParamGroup("输出", ParamName ="输出图像")]
        public F_ImageBytes OutBitmap { get; set; }

        [DataMember]
        [OutputParamGroup("输出", ParamName = "输出路径")]
        public F_PathPointCollection OutPathes { get; set; }

        #endregion 输出参数

        #region 设置参数

        /// <summary>
        /// Defaults to "canny", the first of the names listed in Filters; the string is passed to
        /// FV.EdgesSub unchanged.
        /// </summary>
        string filter = "canny";
        [DataMember]
        public string Filter { get => filter; set => SetProperty(ref filter, value); }

        double alpha = 1.0;
        [DataMember]
        public double Alpha { get => alpha; set => SetProperty(ref alpha, value); }

        /// <summary>
        /// The defaults give a low and high pair of 20 and 40, passed to FV.EdgesSub in that order
        /// after Alpha.
        /// </summary>
        int thresholdLow = 20;
        [DataMember]
        public int ThresholdLow { get => thresholdLow; set => SetProperty(ref thresholdLow, value); }

        int thresholdHigh = 40;
        [DataMember]
        public int ThresholdHigh { get => thresholdHigh; set => SetProperty(ref thresholdHigh, value); }

        /// <summary>
        /// Choice list of filter names; it has no DataMember attribute, so DataContract
        /// serialization leaves it out of the saved state.
        /// </summary>
        string[] filters = new string[2] { "canny", "sobel" };
        public string[] Filters { get => filters; set => SetProperty(ref filters, value); }

        #endregion 设置参数

        #region 通用代码

        #region 构造函数

        /// <summary>
        /// Unity uses this constructor, marked with InjectionConstructor, when it builds the tool
        /// and supplies the parent.
        /// </summary>
        [InjectionConstructor]
        public FlowItemEdgesSubPix(IParamParent parent) : base(parent)
        {

        }

        #endregion 构造函数

        public override Type ReturnType { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public override Delegate DelegateFunction => throw new NotImplementedException();
        /// <summary>
        /// Accepts every parameter change by returning true without inspecting it.
        /// </summary>
        public override bool OnParamSettingChanged(object sender, ParamChangedEventArgs e)
        {
            return true;
        }

        #endregion 通用代码

        #region 主要功能函数 

        /// <summary>
        /// OutBitmap receives the input value before the null check, so it is updated even when the
        /// run then throws; OutPathes is left untouched in that case.
        /// </summary>
        protected override RunResult DoFunction(RunFunctionState runFunctionState)
        {
            //输入参数的取值
            OutBitmap.SetDesiredValue(InBitmap.GetValue());
            

            //设置参数变量
            ImageBytes inImage = InBitmap.GetValue();
            if (inImage == null)
                throw new Exception("输入参数为空");

            // The rectangle spans the full image, e.g. a 640 by 480 input gives Rect(0,0,640,480);
            // the settings are read from the backing fields, not the properties.
            PathPointCollection pathPointCollection = FV.EdgesSub(inImage.ToBitmap(), new Rect(0,0,inImage.Width,inImage.Height), this.filter, this.alpha, this.thresholdLow, this.thresholdHigh);

            //输出参数的赋值
            OutPathes.SetDesiredValue(pathPointCollection);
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

        #endregion
    }
}

/*
 * Grayscale tool node. Each run turns the input ImageBytes into a bitmap and passes it to
 * FV.RgbToGray. The returned bitmap is wrapped with ImageBytes.FromBitmap and published on
 * OutBitmap. A missing input stops the run with an exception before any output is set. Both
 * intermediate bitmaps are disposed after the result has been converted.
 */
#region using

using FlowVisualStudio.BaseModel.Core;
using FlowVisualStudio.FlowFunction.Core;
using FlowVisualStudio.FlowFunction.Model;
using FlowVisualStudio.ImageOperate;
using System;
using System.Runtime.Serialization;
using Unity;
using System.Windows;
using Application = System.Windows.Application;


#endregion using

namespace FlowVisualStudio.FlowMachineVisionPlug
{
    /// <summary>
    /// 灰度图
    /// </summary>
    [DataContract]
    [FlowItemToolInfo(ToolFunctionName = @"灰度图", Resource = @"/RgbToGray/ItemToolResource.xaml")]
    public class FlowItemToolRgbToGray : FlowItemTool
    {
        #region 空参构造函数

        /// <summary>
        /// 空参数构造函数
        /// </summary>
        public FlowItemToolRgbToGray():this(null)
        {

        }

        #endregion 空参构造函数

        #region 构造函数

        /// <summary>
        /// Unity builds the tool through this constructor; the parameterless one chains here with a
        /// null parent.
        /// </summary>
        [InjectionConstructor]
        public FlowItemToolRgbToGray(IParamParent parent):base(parent)
        {
            

        }

        #endregion 构造函数


        #region 输入参数

        [DataMember]
        [InputParamGroup("常用输入", ParamName = "输入图像")]
        public F_ImageBytes InBitmap { get; set; }

        #endregion 输入参数

        #region 输出参数

        /// <summary>
        /// 输出图像
        /// </summary>
        [OutputParamGroup("输出", ParamName = "输出图像")]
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

        protected override RunResult DoFunction(RunFunctionState runFunctionState)
        {
            //运算
            // A missing input image is an error, as in the ROI tool.
            if (InBitmap.GetValue() == null)
                throw new Exception("输入参数为空");
            // GetValue is called a second time here; the earlier call served only the null check.
            var inputBitmap = InBitmap.GetValue().ToBitmap();
            // The input bitmap is kept in a local so it can be disposed after the output has been
            // set.
            var grayBitmap = FV.RgbToGray(inputBitmap);

            //输出参数的赋值
            OutBitmap.SetDesiredValue(ImageBytes.FromBitmap(grayBitmap));
            // Both bitmaps are disposed only after FromBitmap has been called on the gray one;
            // moving these lines above that call would hand it a disposed bitmap.
            inputBitmap.Dispose();
            grayBitmap.Dispose();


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

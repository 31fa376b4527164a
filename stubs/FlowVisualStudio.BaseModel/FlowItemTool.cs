// Stand-in for the host program's flow core: the tool base class and what its tools declare.
using System;
using System.Reflection;
using System.Runtime.Serialization;
using FlowVisualStudio.FlowFunction.Model;
using Prism.Mvvm;

namespace FlowVisualStudio.FlowFunction.Core
{
    /// <summary>
    /// 流程工具基类：创建标有输入、输出参数组的F_参数（输入取其默认值），Run调用DoFunction
    /// </summary>
    [DataContract]
    public abstract class FlowItemTool : BindableBase
    {
        protected FlowItemTool(IParamParent parent)
        {
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                var input = property.GetCustomAttribute<InputParamGroupAttribute>();
                if ((input == null && property.GetCustomAttribute<OutputParamGroupAttribute>() == null) || !typeof(F_Param).IsAssignableFrom(property.PropertyType))
                    continue;
                var param = (F_Param)Activator.CreateInstance(property.PropertyType);
                if (input?.DefaultValue != null)
                    param.SetDefaultValue(input.DefaultValue);
                property.SetValue(this, param);
            }
        }

        public abstract Type ReturnType { get; set; }

        public abstract Delegate DelegateFunction { get; }

        public abstract bool OnParamSettingChanged(object sender, ParamChangedEventArgs e);

        /// <summary>
        /// 流程运行本工具
        /// </summary>
        public RunResult Run(RunFunctionState state)
        {
            return DoFunction(state);
        }

        protected abstract RunResult DoFunction(RunFunctionState runFunctionState);

        protected abstract void OnCancelClick();

        protected abstract void OnEnsureClick();
    }

    /// <summary>
    /// 工具名称和设置界面的资源字典
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FlowItemToolInfoAttribute : Attribute
    {
        public string ToolFunctionName { get; set; }

        public string Resource { get; set; }
    }

    public enum RunResult
    {
        Success,
        OK,
        Abort,
    }

    /// <summary>
    /// 一次运行的状态；工具置IsLastRun表示这是最后一次
    /// </summary>
    public class RunFunctionState
    {
        public bool IsLastRun { get; set; }
    }

    public class ParamChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// 工具所在的流程
    /// </summary>
    public interface IParamParent
    {
    }
}

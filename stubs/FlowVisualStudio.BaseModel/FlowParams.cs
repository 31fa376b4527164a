// Stand-in for the host program's flow model: a tool's input and output parameters.
using System;
using System.Globalization;
using System.Runtime.Serialization;
using FlowVisualStudio.ImageOperate;
using Prism.Mvvm;

namespace FlowVisualStudio.FlowFunction.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class InputParamGroupAttribute : Attribute
    {
        public InputParamGroupAttribute(string group)
        {
            Group = group;
        }

        public string Group { get; }

        public string ParamName { get; set; }

        public object DefaultValue { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OutputParamGroupAttribute : Attribute
    {
        public OutputParamGroupAttribute(string group)
        {
            Group = group;
        }

        public string Group { get; }

        public string ParamName { get; set; }
    }

    [DataContract]
    public abstract class F_Param : BindableBase
    {
        internal abstract void SetDefaultValue(object value);
    }

    /// <summary>
    /// 参数值；流程把上一工具的输出交给下一工具的输入：next.In.SetDesiredValue(prev.Out.GetValue())
    /// </summary>
    [DataContract]
    public class F_Param<T> : F_Param
    {
        private T value;

        [DataMember]
        public T Value
        {
            get => value;
            set => SetProperty(ref this.value, value);
        }

        public T GetValue()
        {
            return Value;
        }

        public void SetDesiredValue(T value)
        {
            Value = value;
        }

        internal override void SetDefaultValue(object value)
        {
            Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    [DataContract]
    public class F_ImageBytes : F_Param<ImageBytes>
    {
    }

    [DataContract]
    public class F_Double : F_Param<double>
    {
    }

    [DataContract]
    public class F_String : F_Param<string>
    {
    }

    [DataContract]
    public class F_PathPointCollection : F_Param<PathPointCollection>
    {
    }
}

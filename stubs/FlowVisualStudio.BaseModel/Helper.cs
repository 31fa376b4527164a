// Stand-in for the host program's helpers: JSON save and load of flows and templates, and window lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace FlowVisualStudio.BaseModel
{
    public static class Helper
    {
        private static int deserializingDepth;
        private static readonly List<Action> afterDeserializing = new List<Action>();
        private static readonly IContractResolver contractResolver = new ConstructorContractResolver();

        /// <summary>
        /// 正在JSON反序列化
        /// </summary>
        public static bool IsJsonDeserializing => deserializingDepth > 0;

        /// <summary>
        /// 在当前的JSON反序列化完成后执行；没有反序列化时立即执行
        /// </summary>
        public static void JsonSerializerBeginInvoke(Action action)
        {
            if (IsJsonDeserializing)
                afterDeserializing.Add(action);
            else
                action();
        }

        /// <summary>
        /// Type names and references are written for every object, so a load rebuilds the same types and the
        /// same shared objects; a type's data contract says which members are kept.
        /// </summary>
        private static JsonSerializerSettings CreateSettings()
        {
            return new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                PreserveReferencesHandling = PreserveReferencesHandling.All,
                Formatting = Formatting.Indented,
                ContractResolver = contractResolver,
            };
        }

        /// <summary>
        /// A type without a parameterless constructor is created through its one constructor with default
        /// arguments before its members are read, as one with such a constructor is, so that a reference back
        /// to it from inside its own members (a template's view model reached again through its owner tool)
        /// finds it.
        /// </summary>
        private class ConstructorContractResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                ConstructorInfo[] constructors = objectType.GetConstructors();
                if (contract.DefaultCreator == null && constructors.Length == 1)
                {
                    object[] arguments = constructors[0].GetParameters()
                        .Select(t => t.ParameterType.IsValueType ? Activator.CreateInstance(t.ParameterType) : null).ToArray();
                    contract.DefaultCreator = () => constructors[0].Invoke(arguments);
                }
                return contract;
            }
        }

        /// <summary>
        /// 序列化为JSON；knownTypes need not be listed, since every object is written with its type name
        /// </summary>
        public static string SerializeObject(object value, Type[] knownTypes = null, JsonSerializerSettings settings = null)
        {
            return JsonConvert.SerializeObject(value, settings ?? CreateSettings());
        }

        /// <summary>
        /// 从JSON反序列化；期间IsJsonDeserializing为true，完成后执行JsonSerializerBeginInvoke推迟的操作
        /// </summary>
        public static object DeserializeObject(this string json, JsonSerializerSettings settings = null)
        {
            deserializingDepth++;
            try
            {
                return JsonConvert.DeserializeObject(json, settings ?? CreateSettings());
            }
            finally
            {
                deserializingDepth--;
                if (deserializingDepth == 0)
                {
                    Action[] actions = afterDeserializing.ToArray();
                    afterDeserializing.Clear();
                    foreach (Action action in actions)
                        action();
                }
            }
        }

        /// <summary>
        /// 控件所在的窗口
        /// </summary>
        public static Window GetWindowFromControl(this DependencyObject control)
        {
            return Window.GetWindow(control);
        }
    }
}

// Stand-in for the host program's messages and translation.
using Prism.Mvvm;

namespace FlowVisualStudio.BaseModel.Core
{
    public enum MessageType
    {
        Info,
        Warning,
        Error,
    }

    /// <summary>
    /// 方案消息：IsOn/IsOff切换其状态，宿主的消息列表显示打开的消息
    /// </summary>
    public class SolutionMessage : BindableBase
    {
        private bool isOpen;

        public string MessageType { get; set; }

        public string Key { get; set; }

        public object Parent { get; set; }

        public bool IsOpen
        {
            get => isOpen;
            private set => SetProperty(ref isOpen, value);
        }

        public void IsOn()
        {
            IsOpen = true;
        }

        public void IsOff()
        {
            IsOpen = false;
        }
    }

    /// <summary>
    /// 对话框消息
    /// </summary>
    public class CommonMessage
    {
        public CommonMessage(MessageType messageType, object sender, string key, string text, params object[] args)
        {
            MessageType = messageType;
            Sender = sender;
            Key = key;
            Text = string.Format(text.Convert(), args);
        }

        public MessageType MessageType { get; }

        public object Sender { get; }

        public string Key { get; }

        public string Text { get; }
    }

    /// <summary>
    /// 界面文字翻译; the host's translation table is not rebuilt, so the text comes back as it is.
    /// </summary>
    public static class LanguageConvertor
    {
        public static string Convert(this string text)
        {
            return text;
        }
    }
}

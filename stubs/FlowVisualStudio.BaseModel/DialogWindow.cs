// Plain stand-ins for the host program's dialog windows (WPF).
using System.Windows;
using FlowVisualStudio.BaseModel.Core;
using Prism.Dialogs;

namespace FlowVisualStudio.BaseModel.Controls.DialogWindow
{
    public enum DialogType
    {
        Ok,
        OKCancel,
    }

    public class CustomDialogResult
    {
        public ButtonResult Result { get; set; }
    }

    /// <summary>
    /// 消息对话框：用户确认时Result为ButtonResult.Yes
    /// </summary>
    public static class CustomDialogWindow
    {
        public static CustomDialogResult ShowDialog(CommonMessage message, DialogType dialogType)
        {
            MessageBoxResult result = MessageBox.Show(message.Text, message.MessageType.ToString(),
                dialogType == DialogType.OKCancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK,
                message.MessageType == MessageType.Error ? MessageBoxImage.Error : message.MessageType == MessageType.Warning ? MessageBoxImage.Warning : MessageBoxImage.Information);
            return new CustomDialogResult { Result = result == MessageBoxResult.OK ? ButtonResult.Yes : ButtonResult.No };
        }
    }

    /// <summary>
    /// 宿主风格的窗口：关闭前问CanClose，然后OnClosing；关闭后OnClosed
    /// </summary>
    public abstract class DarkThemeStyleWindow : Window
    {
        protected DarkThemeStyleWindow()
        {
            Closing += (sender, e) =>
            {
                if (!CanClose())
                    e.Cancel = true;
                else
                    OnClosing();
            };
            Closed += (sender, e) => OnClosed();
        }

        protected abstract bool CanClose();

        protected abstract void OnClosing();

        protected abstract void OnClosed();
    }
}

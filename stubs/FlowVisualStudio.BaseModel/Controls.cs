// Plain stand-ins for the host program's UI controls (WPF): thumbnail, busy indicator, toast,
// disposal list. They let the plug-in's panels run; the host's look is not rebuilt.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace FlowVisualStudio.BaseModel.Controls
{
    /// <summary>
    /// 缩略图：显示所绑定ImagePath的文件，失败时触发ErrorOccuredEvent
    /// </summary>
    public class ImageLazy : Image
    {
        public event EventHandler ErrorOccuredEvent;

        public ImageLazy()
        {
            DataContextChanged += (sender, e) => Load();
        }

        private void Load()
        {
            Source = null;
            if (!(DataContext is ImagePath imagePath))
                return;
            try
            {
                var source = new BitmapImage();
                source.BeginInit();
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.DecodePixelWidth = 120;
                source.UriSource = new Uri(imagePath.Path);
                source.EndInit();
                Source = source;
            }
            catch (Exception)
            {
                ErrorOccuredEvent?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// 宿主关闭时释放的控件列表
    /// </summary>
    public static class DisposalListener
    {
        private static readonly List<WeakReference> items = new List<WeakReference>();

        public static void AddNew(object item)
        {
            items.Add(new WeakReference(item));
        }
    }

    /// <summary>
    /// 自动消失的提示
    /// </summary>
    public static class ShowDieAway
    {
        public static void Show(string text)
        {
            Window window = MessageWindow(text);
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                window.Close();
            };
            window.Show();
            timer.Start();
        }

        internal static Window MessageWindow(string text)
        {
            return new Window
            {
                Content = new TextBlock { Text = text, Margin = new Thickness(20) },
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true,
                ShowInTaskbar = false,
            };
        }
    }

    /// <summary>
    /// 加载中提示
    /// </summary>
    public static class LoadingCircle
    {
        private static Window window;

        public static void Show(string text)
        {
            Stop();
            window = ShowDieAway.MessageWindow(text);
            window.Show();
        }

        public static void Stop()
        {
            window?.Close();
            window = null;
        }
    }
}

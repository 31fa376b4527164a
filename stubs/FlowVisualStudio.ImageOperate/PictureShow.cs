// Plain stand-in for the host's picture control: shows the bound image and draws the visible bound
// contour sets over it as polylines, in their colour and thickness; no zoom, pan or editing.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace FlowVisualStudio.ImageOperate
{
    /// <summary>
    /// 图像显示控件
    /// </summary>
    public class PictureShow : UserControl
    {
        public static readonly DependencyProperty ImageBytesProperty = DependencyProperty.Register(
            nameof(ImageBytes), typeof(ImageBytes), typeof(PictureShow), new PropertyMetadata(null, OnShownChanged));

        public static readonly DependencyProperty PathPointCollectionProperty = DependencyProperty.Register(
            nameof(PathPointCollection), typeof(PathPointCollection), typeof(PictureShow), new PropertyMetadata(null, OnShownChanged));

        public static readonly DependencyProperty PathPointCollectionCollectionProperty = DependencyProperty.Register(
            nameof(PathPointCollectionCollection), typeof(PathPointCollectionCollection), typeof(PictureShow), new PropertyMetadata(null, OnShownChanged));

        private readonly Image image = new Image { Stretch = Stretch.None };
        private readonly Canvas canvas = new Canvas();
        private readonly List<PathPointCollection> subscribed = new List<PathPointCollection>();

        public PictureShow()
        {
            var grid = new Grid();
            grid.Children.Add(image);
            grid.Children.Add(canvas);
            Content = new Viewbox { Child = grid };
        }

        public ImageBytes ImageBytes
        {
            get => (ImageBytes)GetValue(ImageBytesProperty);
            set => SetValue(ImageBytesProperty, value);
        }

        public PathPointCollection PathPointCollection
        {
            get => (PathPointCollection)GetValue(PathPointCollectionProperty);
            set => SetValue(PathPointCollectionProperty, value);
        }

        public PathPointCollectionCollection PathPointCollectionCollection
        {
            get => (PathPointCollectionCollection)GetValue(PathPointCollectionCollectionProperty);
            set => SetValue(PathPointCollectionCollectionProperty, value);
        }

        private static void OnShownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PictureShow)d).Redraw();
        }

        private void OnContoursUpdated(object sender, System.EventArgs e)
        {
            Dispatcher.Invoke(Redraw);
        }

        private void Redraw()
        {
            image.Source = null;
            if (ImageBytes != null && !ImageBytes.IsNull)
            {
                var source = new BitmapImage();
                source.BeginInit();
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.StreamSource = new MemoryStream(ImageBytes.Bytes);
                source.EndInit();
                image.Source = source;
                image.Width = canvas.Width = source.PixelWidth;
                image.Height = canvas.Height = source.PixelHeight;
            }

            foreach (PathPointCollection collection in subscribed)
                collection.Updated -= OnContoursUpdated;
            subscribed.Clear();
            subscribed.AddRange(new[] { PathPointCollection }.Concat(PathPointCollectionCollection?.Items ?? Enumerable.Empty<PathPointCollection>()).Where(t => t != null));
            canvas.Children.Clear();
            foreach (PathPointCollection collection in subscribed)
            {
                collection.Updated += OnContoursUpdated;
                if (collection.IsHide)
                    continue;
                var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(collection.StrokeColor?.ToString() ?? "Lime"));
                foreach (PathPoint pathPoint in collection.Items)
                {
                    canvas.Children.Add(new Polyline
                    {
                        Points = new PointCollection(pathPoint.Points.Select(p => new Point(p.X + 0.5, p.Y + 0.5))),
                        Stroke = brush,
                        StrokeThickness = collection.BrushThickness,
                    });
                }
            }
        }
    }
}

// Replacement for the host's image library: contours (XLD) as polylines in image coordinates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace FlowVisualStudio.ImageOperate
{
    /// <summary>
    /// 一条轮廓：图像坐标下的点（X为列，Y为行）；闭合轮廓的最后一点与第一点相同
    /// </summary>
    [DataContract]
    public class PathPoint
    {
        public PathPoint()
        {
        }

        public PathPoint(IEnumerable<Point> points)
        {
            Points = points.ToList();
        }

        [DataMember]
        public List<Point> Points { get; set; } = new List<Point>();

        /// <summary>
        /// 折线长度
        /// </summary>
        public double Length
        {
            get
            {
                double length = 0;
                for (int i = 1; i < Points.Count; i++)
                {
                    length += (Points[i] - Points[i - 1]).Length;
                }
                return length;
            }
        }
    }

    /// <summary>
    /// 一组轮廓及其显示方式；Update()通知显示刷新
    /// </summary>
    [DataContract]
    public class PathPointCollection
    {
        public PathPointCollection()
        {
        }

        public PathPointCollection(IEnumerable<PathPoint> items)
        {
            Items.AddRange(items);
        }

        [DataMember]
        public List<PathPoint> Items { get; set; } = new List<PathPoint>();

        [DataMember]
        public bool IsHide { get; set; }

        [DataMember]
        public double BrushThickness { get; set; } = 1;

        /// <summary>
        /// 轮廓颜色：a System.Windows.Media.Color, or its text once loaded. It is kept as an object: a member of a
        /// WPF type would stop this class from loading and saving under Mono, which has no PresentationCore.
        /// </summary>
        [DataMember]
        public object StrokeColor { get; set; }

        /// <summary>
        /// 轮廓或显示方式改变后触发
        /// </summary>
        public event EventHandler Updated;

        public void Add(PathPoint pathPoint)
        {
            Items.Add(pathPoint);
        }

        public void Update()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// 多组轮廓，一起显示
    /// </summary>
    public class PathPointCollectionCollection
    {
        public PathPointCollectionCollection(IEnumerable<PathPointCollection> items)
        {
            Items = items.ToList();
        }

        public List<PathPointCollection> Items { get; }
    }
}

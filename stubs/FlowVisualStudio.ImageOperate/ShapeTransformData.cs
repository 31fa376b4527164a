// Replacement for the host's image library: the pose of a found model.
namespace FlowVisualStudio.ImageOperate
{
    /// <summary>
    /// 匹配结果的偏移、角度和缩放
    /// </summary>
    public class ShapeTransformData
    {
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double Angle { get; set; }
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
    }
}

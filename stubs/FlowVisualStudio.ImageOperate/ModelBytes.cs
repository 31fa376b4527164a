// Replacement for the host's image library: a created shape model with the images it came from.
using System.Runtime.Serialization;
using System.Windows;

namespace FlowVisualStudio.ImageOperate
{
    /// <summary>
    /// 模板数据：序列化的模型、裁剪图像、原始图像和模型轮廓
    /// </summary>
    [DataContract]
    public class ModelBytes
    {
        public ModelBytes()
        {
        }

        public ModelBytes(byte[] xldData, ImageBytes modelImage, ImageBytes originImage)
        {
            XldData = xldData;
            ModelImage = modelImage;
            OriginImage = originImage;
        }

        /// <summary>
        /// 序列化的模型，见FV.CreateScaledShapeModelXld
        /// </summary>
        [DataMember]
        public byte[] XldData { get; set; }

        [DataMember]
        public ImageBytes ModelImage { get; set; }

        [DataMember]
        public ImageBytes OriginImage { get; set; }

        [DataMember]
        public double OriginRow { get; set; }

        [DataMember]
        public double OriginCol { get; set; }

        [DataMember]
        public Rect ModelRectInOrigin { get; set; }

        /// <summary>
        /// 模型轮廓（原始图像坐标）
        /// </summary>
        [DataMember]
        public PathPointCollection PathPointCollection { get; set; }
    }
}

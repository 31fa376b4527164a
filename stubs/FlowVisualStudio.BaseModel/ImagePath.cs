// Stand-in for the host program's controls library: an image file in a list.
using System.Runtime.Serialization;
using Prism.Mvvm;

namespace FlowVisualStudio.BaseModel.Controls
{
    /// <summary>
    /// 图像路径：文件路径、在列表中的序号、文件是否存在
    /// </summary>
    [DataContract]
    public class ImagePath : BindableBase
    {
        private string path;
        private int index;
        private bool validate = true;

        [DataMember]
        public string Path
        {
            get => path;
            set => SetProperty(ref path, value);
        }

        [DataMember]
        public int Index
        {
            get => index;
            set => SetProperty(ref index, value);
        }

        [DataMember]
        public bool Validate
        {
            get => validate;
            set => SetProperty(ref validate, value);
        }
    }
}

/*
 * Code-behind for the grayscale tool's view; it only loads the XAML markup through
 * InitializeComponent and adds no logic.
 */
using FlowVisualStudio.BaseModel;
using System.Windows;
using System.Windows.Controls;

namespace FlowVisualStudio.FlowMachineVisionPlug
{
    /// <summary>
    /// ItemToolRgbToGrayUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ItemToolRgbToGrayUserControl : System.Windows.Controls.UserControl
    {
        public ItemToolRgbToGrayUserControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the image-reading tool's view; it only loads its XAML markup through
 * InitializeComponent, with no logic of its own.
 */
using FlowVisualStudio.BaseModel;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Interop;


namespace FlowVisualStudio.FlowMachineVisionPlug
{
    /// <summary>
    /// ItemToolReadImgeUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ItemToolReadImgeUserControl : System.Windows.Controls.UserControl
    {
        public ItemToolReadImgeUserControl()
        {
            InitializeComponent();
        }
    }
}

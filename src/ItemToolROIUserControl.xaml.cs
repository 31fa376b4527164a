/*
 * Code-behind for the ROI tool's WPF user control; its constructor only loads the layout defined
 * in XAML through InitializeComponent.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace FlowVisualStudio.FlowMachineVisionPlug
{
    /// <summary>
    /// ItemToolROIUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ItemToolROIUserControl : UserControl
    {
        public ItemToolROIUserControl()
        {
            InitializeComponent();
        }
    }
}

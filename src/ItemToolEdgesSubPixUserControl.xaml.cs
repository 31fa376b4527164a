/*
 * Code-behind for a view that only loads its XAML markup through InitializeComponent and holds no
 * logic or state of its own.
 */
using FlowVisualStudio.BaseModel;
using System.Windows;
using System.Windows.Controls;

namespace FlowVisualStudio.FlowMachineVisionPlug
{
    /// <summary>
    /// ItemToolEdgesSubPixUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ItemToolEdgesSubPixUserControl : System.Windows.Controls.UserControl
    {
        public ItemToolEdgesSubPixUserControl()
        {
            InitializeComponent();
        }
    }
}

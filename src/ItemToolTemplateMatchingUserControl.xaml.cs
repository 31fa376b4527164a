/*
 * Code-behind for the template-matching tool's WPF user control: the constructor loads the XAML
 * layout, and a right mouse press on a button builds a context menu.
 */
using FlowVisualStudio.BaseModel.Core;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FlowVisualStudio.FlowMachineVisionPlug
{
    /// <summary>
    /// ItemToolTemplateMatchingUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ItemToolTemplateMatchingUserControl : UserControl
    {
        public ItemToolTemplateMatchingUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a new menu on each press, holding a Delete and an Edit item whose headers are
        /// passed through the Convert extension.
        /// </summary>
        private void Button_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContextMenu contextMenu = new ContextMenu();

            MenuItem deleteMenuItem = new MenuItem();
            deleteMenuItem.Header = "删除".Convert();
            contextMenu.Items.Add(deleteMenuItem);
            MenuItem editMenuItem = new MenuItem();
            editMenuItem.Header = "编辑".Convert();
            contextMenu.Items.Add(editMenuItem);
        }
    }
}

/*
 * Code-behind for the image list view of the image-source tool, whose DataContext is expected to
 * be a FlowItemToolReadImageFolder. Its button handlers edit that tool's AllImagePathList: they
 * add every file of a chosen folder, add chosen image files, clear the list, remove one entry or
 * select the first. The tool's own CollectionChanged handler then keeps the selection and indexes
 * in step. A ListBox selection change scrolls the list to the tool's selected entry.
 */
using FlowVisualStudio.BaseModel;
using FlowVisualStudio.BaseModel.Controls;
using FlowVisualStudio.ImageOperate;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Shapes;
using WinForms = System.Windows.Forms;

namespace FlowVisualStudio.FlowMachineVisionPlug
{
    /// <summary>
    /// ItemToolReadImgeFolderUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ItemToolReadImgeFolderUserControl :  System.Windows.Controls.UserControl
    {

        public ItemToolReadImgeFolderUserControl()
        {
            InitializeComponent();
            listImageBox.SelectionChanged += ListImageBox_SelectionChanged;
            DisposalListener.AddNew(this);
        }

        private void ListImageBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.ListBox listBox)
            {
                if (DataContext is FlowItemToolReadImageFolder flowItemToolReadImageFolder)
                {
                    // Scrolls to the tool's SelectedImagePath, keeping that entry in view after
                    // each selection change.
                    listBox.ScrollIntoView(flowItemToolReadImageFolder.SelectedImagePath);
                }
            }
        }

        private void bt_RemoveFolderClick(object sender, RoutedEventArgs e)
        {
            var flowItemToolReadImageFolder = this.DataContext as FlowItemToolReadImageFolder;

            // Clear raises a Reset change, which the tool answers by switching its error message
            // off.
            flowItemToolReadImageFolder.AllImagePathList.Clear();
        }

        private void bt_AddImageFolderClick(object sender, RoutedEventArgs e)
        {
            string folderPath = null;
            WinForms.FolderBrowserDialog folder = new WinForms.FolderBrowserDialog();
            if (folder.ShowDialog() == WinForms.DialogResult.OK)
            {
                folderPath = folder.SelectedPath;
            }
            // The dialog is disposed as soon as its path has been read; a cancelled dialog leaves
            // folderPath null, so nothing is added.
            folder.Dispose();

            var flowItemToolReadImageFolder = this.DataContext as FlowItemToolReadImageFolder;
            if (folderPath != null)
            {
                // Takes every file directly inside the folder, with no extension filter and no
                // subfolders.
                var filenames = System.IO.Directory.GetFiles(folderPath);
                for (int i = 0; i < filenames.Length; i++)
                {
                    // Index is the count before the Add, which equals the position the entry
                    // takes; e.g. adding to a list of 4 gives Index 4.
                    flowItemToolReadImageFolder.AllImagePathList.Add(new ImagePath() { Path = filenames[i], Index = flowItemToolReadImageFolder.AllImagePathList.Count });
                }
            }
        }

        private void bt_AddImageClick(object sender, RoutedEventArgs e)
        {
            var flowItemToolReadImageFolder = this.DataContext as FlowItemToolReadImageFolder;

            // Several files may be picked at once, limited by the filter to common image
            // extensions.
            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Title = "请选择图片文件",
                Multiselect = true,
                Filter = "Image File(*.jpg;*.png;*.jpeg;*.bmp;*.tif;*.tiff)|*.jpg;*.png;*.jpeg;*.bmp;*.tif;*.tiff"
            };

            if (dialog.ShowDialog() == true)
            {
                var filenames = dialog.FileNames;
                for (int i = 0; i < filenames.Length; i++)
                {
                    flowItemToolReadImageFolder.AllImagePathList.Add(new ImagePath() { Path = filenames[i], Index = flowItemToolReadImageFolder.AllImagePathList.Count });
                }
            }
        }

        private void bt_FirstOneClick(object sender, RoutedEventArgs e)
        {
            var flowItemToolReadImageFolder = this.DataContext as FlowItemToolReadImageFolder;
            if (flowItemToolReadImageFolder != null)
            {
                // Does nothing on an empty list.
                if (flowItemToolReadImageFolder.AllImagePathList.Count > 0)
                {
                    flowItemToolReadImageFolder.SelectedImagePath = flowItemToolReadImageFolder.AllImagePathList[0];
                }
            }
        }


        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the list entry it belongs to; removing that
            // entry makes the tool renumber the remaining ones.
            if (((System.Windows.Controls.Button)sender).DataContext is ImagePath imagePath)
            {
                var flowItemToolReadImageFolder = this.DataContext as FlowItemToolReadImageFolder;
                flowItemToolReadImageFolder.AllImagePathList.Remove(imagePath);
            }
        }

        private void imageLazy_ErrorOccuredEvent(object sender, System.EventArgs e)
        {
        }
    }
}

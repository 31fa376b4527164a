using System;
using System.IO;
using System.Reflection;
using FlowVisualStudio.BaseModel.Controls;
using FlowVisualStudio.FlowFunction.Core;
using FlowVisualStudio.FlowMachineVisionPlug;
using FlowVisualStudio.ImageOperate;

namespace FlowRunner
{
    /// <summary>
    /// Does the host's part: reads an image file, or a folder's files through 图像源, and runs each image through
    /// 灰度图, ROI and 边沿检测, each input linked to the previous tool's output. The template-matching tool needs WPF.
    /// </summary>
    internal static class Program
    {
        private static bool anyFailed;

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: mono FlowRunner.exe <image file or folder>");
                return 1;
            }
            var gray = new FlowItemToolRgbToGray();
            var roi = new FlowItemToolROI();
            var edges = new FlowItemEdgesSubPix();
            if (Directory.Exists(args[0]))
            {
                var folder = new FlowItemToolReadImageFolder();
                // As the 添加文件夹 button adds them.
                foreach (string path in Directory.GetFiles(args[0]))
                    folder.AllImagePathList.Add(new ImagePath() { Path = path, Index = folder.AllImagePathList.Count });
                var state = new RunFunctionState();
                while (!state.IsLastRun)
                {
                    // 图像源's next run would start from the same state and fail again.
                    if (!Run(folder, state, () => $"{Describe(folder.OutBitmap.GetValue())} from {folder.SelectedImagePath.Path}"))
                        break;
                    RunImage(folder.OutBitmap.GetValue(), gray, roi, edges);
                }
            }
            else
            {
                var read = new FlowItemToolReadImage();
                read.ImagePath.SetDesiredValue(args[0]);
                if (Run(read, new RunFunctionState(), () => Describe(read.OutBitmap.GetValue())))
                    RunImage(read.OutBitmap.GetValue(), gray, roi, edges);
            }
            return anyFailed ? 1 : 0;
        }

        private static void RunImage(ImageBytes image, FlowItemToolRgbToGray gray, FlowItemToolROI roi, FlowItemEdgesSubPix edges)
        {
            gray.InBitmap.SetDesiredValue(image);
            if (!Run(gray, new RunFunctionState(), () => Describe(gray.OutBitmap.GetValue())))
                return;
            roi.InBitmap.SetDesiredValue(gray.OutBitmap.GetValue());
            if (!Run(roi, new RunFunctionState(), () => Describe(roi.OutBitmap.GetValue())))
                return;
            edges.InBitmap.SetDesiredValue(roi.OutBitmap.GetValue());
            Run(edges, new RunFunctionState(), () => $"{edges.OutPathes.GetValue().Items.Count} edge contours");
        }

        /// <summary>
        /// Runs a tool and prints its name and what came out, or, as the host does when a tool throws, the error's message.
        /// </summary>
        private static bool Run(FlowItemTool tool, RunFunctionState state, Func<string> output)
        {
            string name = tool.GetType().GetCustomAttribute<FlowItemToolInfoAttribute>().ToolFunctionName;
            try
            {
                RunResult result = tool.Run(state);
                Console.WriteLine($"{name}: {result}, {output()}");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{name}: {ex.Message}");
                anyFailed = true;
                return false;
            }
        }

        private static string Describe(ImageBytes image)
        {
            return image == null ? "no image" : $"image {image.Width}x{image.Height}";
        }
    }
}

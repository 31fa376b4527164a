/*
 * Tests the image-folder source tool on real PNG files of different widths, so the width of the
 * output image shows which list entry is selected. Each test drives the tool only from outside:
 * Run with fresh RunFunctionState objects, the previous and next commands, edits to
 * AllImagePathList, and a save and reload through Helper's JSON calls. xUnit makes a new class
 * instance for each test, so each test writes its files into its own temporary folder.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using FlowVisualStudio.BaseModel;
using FlowVisualStudio.BaseModel.Controls;
using FlowVisualStudio.FlowFunction.Core;
using FlowVisualStudio.FlowMachineVisionPlug;
using Xunit;

namespace FlowMachineVisionPlug.Tests
{
    /// <summary>
    /// 图像源: the list as its panel's buttons change it, the run's stepping, and a saved flow loaded again.
    /// </summary>
    public class ImageFolderTests
    {
        /// <summary>
        /// A GUID-named path per instance, so tests do not share image files.
        /// </summary>
        private readonly string directory = ImageToolTests.NewDirectory();

        /// <summary>
        /// Images 10, 11, 12 … pixels wide, added as the 添加图像 button adds them.
        /// </summary>
        private FlowItemToolReadImageFolder ToolWithImages(int count)
        {
            var tool = new FlowItemToolReadImageFolder();
            for (int i = 0; i < count; i++)
            {
                string path = ImageToolTests.WritePng(directory, i + ".png", 10 + i, 8, Color.White);
                // Index is read from the list count before Add, so entries are numbered 0, 1, 2 in
                // order; image i is 10 + i pixels wide and 8 high.
                tool.AllImagePathList.Add(new ImagePath() { Path = path, Index = tool.AllImagePathList.Count });
            }
            return tool;
        }

        /// <summary>
        /// The output width identifies the selected file: width 10 is index 0, width 12 is index 2.
        /// </summary>
        private static int OutWidth(FlowItemToolReadImageFolder tool) => tool.OutBitmap.GetValue().Width;

        [Fact]
        public void EachRunStepsOnAndFlagsTheLastImage()
        {
            FlowItemToolReadImageFolder tool = ToolWithImages(3);
            // Before any run the output already holds the first image.
            Assert.Equal(10, OutWidth(tool));
            var states = Enumerable.Range(0, 3).Select(i => new RunFunctionState()).ToArray();
            foreach (RunFunctionState state in states)
                Assert.Equal(RunResult.Success, tool.Run(state));
            // Over three runs the selection ends on index 2 and stays there; IsLastRun is false on
            // the first run and true on the two after it.
            Assert.Equal(new[] { false, true, true }, states.Select(t => t.IsLastRun));
            Assert.Equal(2, tool.SelectedImagePath.Index);
            Assert.Equal(12, OutWidth(tool));

            tool.SelectedImagePath = tool.AllImagePathList[0];
            // With the selection back on index 0 and AutoIncrease off, a run keeps the first image
            // and does not flag the last run.
            tool.AutoIncrease = false;
            var state0 = new RunFunctionState();
            tool.Run(state0);
            Assert.False(state0.IsLastRun);
            Assert.Equal(10, OutWidth(tool));
        }

        [Fact]
        public void PreviousAndNextStopAtTheEnds()
        {
            FlowItemToolReadImageFolder tool = ToolWithImages(2);
            // Previous at index 0 leaves the selection at 0, and two Next presses on two images
            // stop at index 1.
            tool.ForeButtonCommand.Execute();
            Assert.Equal(0, tool.SelectedImagePath.Index);
            tool.NextButtonCommand.Execute();
            tool.NextButtonCommand.Execute();
            Assert.Equal(1, tool.SelectedImagePath.Index);
            Assert.Equal(11, OutWidth(tool));
            // Previous from index 1 loads image 0 again, width 10.
            tool.ForeButtonCommand.Execute();
            Assert.Equal(10, OutWidth(tool));
        }

        [Fact]
        public void RemovingRenumbersAndClearingSwitchesTheMessageOff()
        {
            FlowItemToolReadImageFolder tool = ToolWithImages(3);
            tool.AllImagePathList.RemoveAt(0);
            // Removing the first entry renumbers the rest from 0 and keeps their files in order.
            Assert.Equal(new[] { 0, 1 }, tool.AllImagePathList.Select(t => t.Index));
            Assert.Equal(new[] { "1.png", "2.png" }, tool.AllImagePathList.Select(t => Path.GetFileName(t.Path)));

            // The message is switched on first, so the assert shows that Clear turns it off.
            tool.SolutionMessage1.IsOn();
            tool.AllImagePathList.Clear();
            Assert.False(tool.SolutionMessage1.IsOpen);
        }

        [Fact]
        public void LoadingASavedFlowFlagsMissingFilesAndSelectsTheFirst()
        {
            FlowItemToolReadImageFolder tool = ToolWithImages(3);
            // Index 1 is selected before saving, yet after loading the first entry is selected.
            tool.NextButtonCommand.Execute();
            string json = Helper.SerializeObject(tool);
            // The file is deleted after serializing, so the saved JSON still lists it.
            File.Delete(tool.AllImagePathList[1].Path);

            var loaded = (FlowItemToolReadImageFolder)json.DeserializeObject();

            // Only the entry whose file is gone fails Validate.
            Assert.Equal(new[] { true, false, true }, loaded.AllImagePathList.Select(t => t.Validate));
            Assert.True(loaded.SolutionMessage1.IsOpen);
            Assert.Same(loaded.AllImagePathList[0], loaded.SelectedImagePath);
            Assert.Equal(10, OutWidth(loaded));
            // The flag is back to false once DeserializeObject has returned.
            Assert.False(Helper.IsJsonDeserializing);
        }
    }
}

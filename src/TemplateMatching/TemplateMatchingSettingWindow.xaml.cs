/*
 * A dark-themed dialog window whose close check always returns true and whose closing and closed
 * hooks do nothing, so it closes without any prompt.
 */
using FlowVisualStudio.BaseModel.Controls.DialogWindow;
using FlowVisualStudio.BaseModel.Core;
using System.Windows;
namespace FlowVisualStudio.FlowMachineVisionPlug.TemplateMatching
{
    public class TemplateMatchingSettingWindow : DarkThemeStyleWindow
    {
        protected override bool CanClose()
        {
            return true;
        }

        protected override void OnClosed()
        {
        }

        protected override void OnClosing()
        {

        }
    }

}

/*
 * Converts an ImagePath to a 1-based number for display by adding one to its Index, so index 0
 * shows as 1; any other value shows 0. Converting back is not supported.
 */
using FlowVisualStudio.BaseModel.Controls;
using System;
using System.Globalization;
using System.Windows.Data;

namespace FlowVisualStudio.FlowMachineVisionPlug.Convertor
{
    public class ImagePathIndexConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ImagePath imagePath)
            {
                return imagePath.Index + 1;
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

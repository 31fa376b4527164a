/*
 * Turns a ModelBytes value into drawable contours for a binding. Its XldData goes through
 * FV.TransformModelFromModelBytes, the returned PathPointCollection becomes the result and the
 * handle out-parameter is discarded. A null input or any other type yields null, and ConvertBack
 * throws NotSupportedException, so bindings must be one-way.
 */
using FlowVisualStudio.BaseModel.Core;
using FlowVisualStudio.ImageOperate;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FlowVisualStudio.FlowMachineVisionPlug.Convertor
{
    public class ModelBytesToPointsCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value is ModelBytes modelBytes)
                {
                    FV.TransformModelFromModelBytes(modelBytes.XldData, out object handle, out PathPointCollection pathPointCollection);
                    
                    return pathPointCollection;
                }
                return null;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

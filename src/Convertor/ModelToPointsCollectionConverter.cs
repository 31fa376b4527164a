/*
 * Turns a model object into a displayable contour set for a binding. Any non-null value is passed
 * to FV.GetShapeModelContours, the contours are styled lime with thickness 2, and that single
 * collection is wrapped in a PathPointCollectionCollection. Null yields null, and ConvertBack
 * throws NotSupportedException, so bindings must be one-way.
 */
using FlowVisualStudio.BaseModel.Core;
using FlowVisualStudio.ImageOperate;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace FlowVisualStudio.FlowMachineVisionPlug.Convertor
{
    public class ModelToPointsCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                PathPointCollection pathPointCollection = FV.GetShapeModelContours(value);
                pathPointCollection.BrushThickness = 2;
                pathPointCollection.StrokeColor = Colors.Lime;
                return new PathPointCollectionCollection(new PathPointCollection[] { pathPointCollection });
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}

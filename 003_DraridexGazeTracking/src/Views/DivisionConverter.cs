using System;
using System.Globalization;
using System.Windows.Data;

namespace Draridex.GazeTracking.Views
{
    /// <summary>
    /// Divides a number by the number given as the parameter. The calibration page maps the
    /// DisplayIntensityLevel (0 to 255) to the opacity of its dark overlay with 255, and the marker
    /// size to the offset that centres the marker on its position with -2.
    /// </summary>
    public class DivisionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) / System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

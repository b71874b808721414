/*
 * Translates marker size mode enum values into localized display strings from the resource file,
 * and translates those strings back, for use in WPF bindings. Convert picks the resource string
 * for the enum value, and ConvertBack matches the incoming object against the same two resource
 * strings, so the round trip only holds while those strings differ.
 */
using Draridex.GazeTracking.DataModels;
using Draridex.GazeTracking.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Draridex.GazeTracking.Views
{
    public class GazePositionMarkerSizeModeToStringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Enum values other than Dynamic or Fixed match no case and come out as this empty
            // string.
            string result = "";
            // The unboxing cast throws if value is null or not this enum type.
            switch ((Draridex.GazeTracking.DataModels.GazePositionMarkerSizeMode)value)
            {
                case Draridex.GazeTracking.DataModels.GazePositionMarkerSizeMode.Dynamic:
                    result = Draridex.GazeTracking.Properties.Resources.GazePositionMarkerSizeMode_Dynamic;
                    break;
                case Draridex.GazeTracking.DataModels.GazePositionMarkerSizeMode.Fixed:
                    result = Draridex.GazeTracking.Properties.Resources.GazePositionMarkerSizeMode_Fixed;
                    break;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any input matching neither resource string, null included, maps back to Dynamic.
            Draridex.GazeTracking.DataModels.GazePositionMarkerSizeMode result = GazePositionMarkerSizeMode.Dynamic;
            if (object.Equals(value, Draridex.GazeTracking.Properties.Resources.GazePositionMarkerSizeMode_Dynamic))
            {
                result = Draridex.GazeTracking.DataModels.GazePositionMarkerSizeMode.Dynamic;
            }
            else if (object.Equals(value, Draridex.GazeTracking.Properties.Resources.GazePositionMarkerSizeMode_Fixed))
            {
                result = Draridex.GazeTracking.DataModels.GazePositionMarkerSizeMode.Fixed;
            }
            return result;
        }
    }
}

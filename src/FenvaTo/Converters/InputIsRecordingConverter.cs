/*
 * Returns true only when the first bound value is the same JoystickBinding instance as the second,
 * and the third value, a recording state, equals the number given as the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using FenvaTo.Models;

namespace FenvaTo.Converters
{
    public class InputIsRecordingConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string parameterText = parameter as string;
            // A missing or unparsable parameter leaves 0, so parameter "2" matches only a state
            // whose value is 2.
            int expectedState = 0;
            if (!string.IsNullOrEmpty(parameterText))
            {
                int.TryParse(parameterText, out expectedState);
            }

            if (values != null && values.Length == 3 &&
                values[2] is MainWindow.RecordingState recordingState &&
                (int)recordingState == expectedState &&
                values[0] is JoystickBinding binding &&
                values[1] is JoystickBinding recordingBinding)
            {
                // This is an identity check, so two bindings with equal contents are still told
                // apart.
                return ReferenceEquals(binding, recordingBinding);
            }
            else
            {
                return false;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The conversion is one-way only.
            throw new NotImplementedException();
        }
    }
}

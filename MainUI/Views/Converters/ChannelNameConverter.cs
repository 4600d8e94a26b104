/*
 * Turns a PlotTypes value into the channel label shown in the UI, with one numbering scheme for
 * the plotter and another for other views.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MainUI.Models.Utils;

namespace MainUI.Views.Converters
{
    public class ChannelNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = null;

            if (value is PlotTypes plotTypeValue)
            {
                // The "plotter" parameter numbers the first sixteen values from one: for example,
                // an underlying value of 2 gives "Channel 3".
                if (parameter is string paramString && paramString.Equals("plotter") && (int)plotTypeValue < 16)
                {
                    result = $"Channel {(int)plotTypeValue + 1}";
                }
                else
                {
                    // Values 16 and above with "plotter", or any value without it, reach this
                    // switch; only the four named channels get A1/A2/B1/B2 labels.
                    switch (plotTypeValue)
                    {

                        case PlotTypes.Channel1:
                            result = "Channel A1";
                            break;

                        case PlotTypes.Channel2:
                            result = "Channel A2";
                            break;

                        case PlotTypes.Channel3:
                            result = "Channel B1";
                            break;

                        case PlotTypes.Channel4:
                            result = "Channel B2";
                            break;
                    }
                }
            }

            // Null for a non-PlotTypes input or for a value that matched no case.
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

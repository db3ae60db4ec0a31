/*
 * Maps table-summary values to images, brushes or text for data binding, choosing the mapping by
 * the string ConverterParameter. "speed", "anonymous" and "stripdealer" expect a bool and pick a
 * DrawingImage from the application resources. "limit" and "limitstr" expect a LimitType and
 * return a brush or a display label. Conversion runs one way only.
 */
using PokerGameServer;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


namespace PokerGame.Converters
{
    public class TableSummaryStatusToTagConverter : System.Windows.Data.IValueConverter
    {
        public Object Convert(Object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value, or a parameter that is not a string, skips every branch and ends at
            // the empty DrawingImage below.
            if (value != null && parameter is string)
            {
                
                // The value is cast without a type check, so "speed", "anonymous" and
                // "stripdealer" need a bool value or the cast throws.
                if (parameter.Equals("speed"))
                {
                    if ((bool)value)
                        return (DrawingImage)Application.Current.Resources["imgSpeedFast"];
                    else
                        return (DrawingImage)Application.Current.Resources["imgSpeedNormal"];
                }
                                      
                else if (parameter.Equals("limit"))
                {
                    // A LimitType outside the four listed cases leaves the switch without
                    // returning and falls through to the empty DrawingImage.
                    switch ((LimitType)value)
                    {
                        case LimitType.Undefined:
                            return System.Windows.Media.Brushes.Transparent;
                        case LimitType.NoLimit:
                            return System.Windows.Media.Brushes.SteelBlue;
                        case LimitType.FixedLimit:
                            return System.Windows.Media.Brushes.Red;
                        case LimitType.PotLimit:
                            return System.Windows.Media.Brushes.Coral;
                    }
                }
                
                else if (parameter.Equals("limitstr"))
                {
                    switch ((LimitType)value)
                    {
                        case LimitType.Undefined:
                            return "Undefined";
                        case LimitType.NoLimit:
                            return "No Limit";
                        case LimitType.FixedLimit:
                            return "Fixed Limit";
                        case LimitType.PotLimit:
                            return "Pot Limit";
                    }
                }
                else if (parameter.Equals("anonymous"))
                {
                    // When the flag is false, "anonymous" and "stripdealer" return null, not an
                    // empty image as the fallback does.
                    if ((bool)value)
                        return (DrawingImage)Application.Current.Resources["imgAnonymous"];
                    else
                        return null;
                }
                else if (parameter.Equals("stripdealer"))
                {
                    if ((bool)value)
                        return (DrawingImage)Application.Current.Resources["imgStripDealer"];
                    else
                        return null;
                }
            }


            // Shared fallback for unknown parameters, null values and unmatched limit types; for
            // example, parameter "color" yields an empty DrawingImage.
            return new DrawingImage();
        }
        public Object ConvertBack(Object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings that use this converter must be one-way, since converting back always
            // throws.
            throw new NotImplementedException();

        }

    }
}

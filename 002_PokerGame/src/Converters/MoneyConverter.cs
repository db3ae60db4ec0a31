using PokerGameServer;
using System;
using System.Windows.Data;

namespace PokerGame.Converters
{
    /// <summary>
    /// Shows an amount (long, in the currency's raw units) with its currency unit.
    /// </summary>
    public class MoneyConverter : IValueConverter
    {
        public Currency Currency { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Formatting.FormatNumberWithUnit(System.Convert.ToInt64(value), Currency);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter.
            return null;
        }
    }
}

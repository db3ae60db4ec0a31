/*
 * Formats a payout amount in the converter's Currency and marks it as a token when it equals
 * TokenValue. Both properties are assigned from outside before the rows bind, as
 * ucTournamentPrizeDisplay does.
 */
using PokerGameServer;
using System;
using System.Windows;
using System.Windows.Data;

namespace PokerGame.Converters
{
    public class PrizeConverter : IMultiValueConverter
    {
        public Currency Currency { private get; set; }
        public long TokenValue { private get; set; }
        public object Convert(object[] value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {        
            long amount = (long)value[0];
            string strAmount = Formatting.FormatNumberWithUnit(amount, Currency);
            int prize = (int)value[1];

            // Only an exact match counts: an amount equal to TokenValue renders as "Token
            // (formatted amount)".
            if (amount == TokenValue)
                strAmount = string.Format("Token ({0})", strAmount);

            return strAmount;
        }

        public object[] ConvertBack(object value, System.Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

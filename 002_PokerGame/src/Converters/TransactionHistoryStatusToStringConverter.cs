/*
 * Localizes a transaction-history status only when it matches the converter parameter. Each XAML
 * usage can therefore show text for one specific status and an empty string for the rest.
 */
using PokerGameServer.Models;
using System;
using System.Windows;
using System.Windows.Data;

namespace PokerGame.Converters
{
    [ValueConversion(typeof(TransactionsHistoryStatus), typeof(string))]
    public class TransactionHistoryStatusToStringConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must equal the status name. Value Pending with parameter "Pending"
            // yields the pending text, while value Pending with parameter "Confirmed" yields
            // empty. NotDefined maps to the rejected text.
            if (value != null && parameter != null && value is TransactionsHistoryStatus)
            {
                if ((TransactionsHistoryStatus)value == TransactionsHistoryStatus.Canceled && parameter.Equals("Canceled")) return Dic.Get("TransactionCanceled");
                else if ((TransactionsHistoryStatus)value == TransactionsHistoryStatus.Confirmed && parameter.Equals("Confirmed")) return Dic.Get("TransactionProcessed");
                else if ((TransactionsHistoryStatus)value == TransactionsHistoryStatus.NotDefined && parameter.Equals("NotDefined")) return Dic.Get("TransactionRejected");
                else if ((TransactionsHistoryStatus)value == TransactionsHistoryStatus.Pending && parameter.Equals("Pending")) return Dic.Get("TransactionPending");
            }
            // Null inputs, a value of another type and any status/parameter mismatch all end here.
            return string.Empty;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

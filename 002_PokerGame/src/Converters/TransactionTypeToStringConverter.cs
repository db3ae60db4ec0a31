/*
 * Builds a transaction description from a line type and a second bound value, joined by a space.
 * Deposit, withdrawal and both transfer directions use localized texts. The bonus,
 * cancelled-withdrawal and payout types use fixed English text, and any other type uses its enum
 * name.
 */
using System;
using System.Windows.Data;
using PokerGameServer;

namespace PokerGame.Converters
{
    public class TransactionTypeToStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string strType = string.Empty;
            // Fewer than two values, or a null type, return an empty string before the cast below
            // is reached.
            if (values.Length < 2 || values[0] == null)
                return strType;

            // A non-null first value must unbox to TransactionLineType, or the cast throws.
            TransactionLineType type = (TransactionLineType)values[0];
            switch (type)
            {
                case TransactionLineType.Deposit:
                    strType = Dic.Get("TransactionDeposit");
                    break;
                case TransactionLineType.Withdraw:
                    strType = Dic.Get("TransactionWithdrawal");
                    break;
                case TransactionLineType.Transfer:
                    strType = Dic.Get("TransactionSentMoney");
                    break;
                case TransactionLineType.TransferFrom:
                    strType = Dic.Get("TransactionReceivedMoney");
                    break;
                case TransactionLineType.GiftDepositBonus:
                    strType = "Gift deposit bonus";
                    break;
                case TransactionLineType.GiftRakeBackBonus:
                    strType = "Rakeback reward";
                    break;
                case TransactionLineType.WithdrawCanceled:
                    strType = "Cancelled of a withdrawal";
                    break;
                case TransactionLineType.IncomePayout:
                    strType = "Income release";
                    break;
                default:
                    strType = type.ToString();
                    break;
            }
            // The second value is formatted by its own ToString. A Deposit with second value 42
            // gives the deposit text, a space, then 42.
            return string.Format("{0} {1}",strType , values[1]);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}

/*
 * Turns a tournament player's status, chips in play and prize into one display string for a
 * multi-binding. Unset bindings count as zero. A zero status shows the localized active label.
 * Otherwise it shows the formatted chip count or, when there are no chips, the finished label. Any
 * nonzero prize is appended in parentheses.
 */
using PokerGameServer;
using System;
using System.Windows;
using System.Windows.Data;

namespace PokerGame.Converters
{
    public class MttStatusConverter : IMultiValueConverter
    {
        public Currency Currency { private get; set; }

        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each slot falls back to 0 until its binding produces a value. A set value must unbox
            // exactly as int, long and long, or the cast throws.
            int status = values[0] == DependencyProperty.UnsetValue ? 0 : (int)values[0];
            long chipsInPlay = values[1] == DependencyProperty.UnsetValue ? 0 : (long)values[1];
            long prizeInPlay = values[2] == DependencyProperty.UnsetValue ? 0 : (long)values[2];


            string playerMoney = Formatting.FormatNumberWithUnit(chipsInPlay, Currency);
            string prize = Formatting.FormatNumberWithUnit(prizeInPlay, Currency);

            if (status == 0)
            {
                if (prizeInPlay != 0)
                    return string.Format("{0} ({1})", Dic.Get("TournamentPlayerActive"), prize);
                else
                    return string.Format("{0}", Dic.Get("TournamentPlayerActive"));
            }
            else
            {
                // Example: status 1, chips 0 and prize 500 give the finished label followed by the
                // formatted 500 in parentheses.
                if (chipsInPlay != 0)
                {
                    if (prizeInPlay != 0)
                        return string.Format("{0} ({1})", playerMoney, prize);
                    else
                        return string.Format("{0}", playerMoney);
                }
                else
                {
                    if (prizeInPlay != 0)
                        return string.Format("{0} ({1})", Dic.Get("TournamentPlayerFinished"), prize);
                    else
                        return string.Format("{0}", Dic.Get("TournamentPlayerFinished"));
                }
            }
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

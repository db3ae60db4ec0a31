/*
 * Maps a tournament's status, bound together with a date, to a short lobby label. Only open
 * registration uses the date, which Util turns into remaining-time text. Every other listed status
 * gets a fixed English label, and unlisted values fall back to the enum name.
 */
using System;
using System.Windows;
using System.Windows.Data;
using PokerGameServer;

namespace PokerGame.Converters
{
    public class TimeRemainingExConverter2 : IMultiValueConverter
    {
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the date slot is checked for UnsetValue; an unset date yields null instead of
            // text.
            if (values[0] == DependencyProperty.UnsetValue)
                return null;

            DateTime date = (DateTime)values[0];
            TournamentStatus2 status = (TournamentStatus2)values[1];
            switch (status)
            {
                case TournamentStatus2.Announced:
                    return "Announced";
                case TournamentStatus2.RegistrationOpen:
                    return Util.TimeRemainingSinceDate(date);
                case TournamentStatus2.RunningWithLateRegistration:
                    return "Late reg.";
                case TournamentStatus2.RunningRegistrationClosed:
                    return "Running";
                case TournamentStatus2.Completed:
                    return "Completed";
                case TournamentStatus2.Canceled:
                    return "Canceled";
                // A TournamentStatus2 value with no case here is shown by its enum name.
                default:
                    return status.ToString();
            }
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

    }
}

using System;
using System.Globalization;
using System.Linq;

namespace PokerGameServer
{
    /// <summary>
    /// Amounts travel as raw numbers: a currency's Multiplier raw units make one unit of it, e.g.
    /// 10000 raw USD is $1.00. NbDecimalVisible says how many decimals are shown.
    /// </summary>
    public static class Formatting
    {
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Hides the currency symbols, for skins that show a single currency.
        /// </summary>
        public static bool NoCurrencySymbol { get; set; }

        /// <summary>
        /// Where the chip exchange rates and the display currency come from (SettingsLocal).
        /// </summary>
        public static IChipCurrencyConversion ChipCurrencyConversionSetting { get; set; }

        public static decimal RawNumberToDecimalForCurrency(this long amount, Currency currency)
        {
            return (decimal)amount / CurrencyInfo.GetCurrencyInfo(currency).Multiplier;
        }

        /// <summary>
        /// Units of the currency back to its raw number, rounded to the nearest raw unit.
        /// </summary>
        public static long DoubleToNumber(this decimal value, Currency currency)
        {
            return (long)Math.Round(value * CurrencyInfo.GetCurrencyInfo(currency).Multiplier, MidpointRounding.AwayFromZero);
        }

        public static string FormatNumber(long amount, Currency currency, bool noFraction)
        {
            return FormatNumber(amount, currency, noFraction ? FormatingMode.DoNotDisplayFraction : FormatingMode.None);
        }

        /// <summary>
        /// The amount in units of the currency, without symbol. Zero gives an empty string unless
        /// DisplayZero is set.
        /// </summary>
        public static string FormatNumber(long amount, Currency currency, FormatingMode mode = FormatingMode.None)
        {
            return FormatDecimal(amount.RawNumberToDecimalForCurrency(currency), CurrencyInfo.GetCurrencyInfo(currency), mode);
        }

        public static string FormatNumberWithUnit(this long amount, Currency currency, FormatingMode mode = FormatingMode.None)
        {
            return FormatNumberWithUnit(amount.RawNumberToDecimalForCurrency(currency), currency, mode);
        }

        /// <summary>
        /// A value already in units of the currency (e.g. a fiat conversion), with its symbol.
        /// </summary>
        public static string FormatNumberWithUnit(this decimal value, Currency currency, FormatingMode mode = FormatingMode.None)
        {
            var info = CurrencyInfo.GetCurrencyInfo(currency);
            var text = FormatDecimal(value, info, mode);
            if (text.Length == 0 || NoCurrencySymbol || string.IsNullOrEmpty(info.Symbol))
                return text;
            return info.SymbolAfter ? text + " " + info.Symbol : info.Symbol + text;
        }

        private static string FormatDecimal(decimal value, CurrencyInfo info, FormatingMode mode)
        {
            if (value == 0 && !mode.HasFlag(FormatingMode.DisplayZero))
                return "";
            int decimals = info.NbDecimalVisible;
            if (mode.HasFlag(FormatingMode.DoNotDisplayFraction)
                || (mode.HasFlag(FormatingMode.SkipDecimalIfZero) && value == decimal.Truncate(value)))
                decimals = 0;
            return Math.Round(value, decimals, MidpointRounding.ToZero).ToString("N" + decimals, Culture);
        }

        /// <summary>
        /// Reads an amount typed or shown in units of the currency (symbols and group separators
        /// allowed) and gives its raw number; text that holds no number gives 0.
        /// </summary>
        public static long ParseNumber(string text, Currency currency)
        {
            var digits = new string((text ?? "").Where(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            return decimal.TryParse(digits, NumberStyles.Number, Culture, out var value) ? value.DoubleToNumber(currency) : 0;
        }

        /// <summary>
        /// 1 gives "1st", 2 "2nd", 11 "11th", 23 "23rd".
        /// </summary>
        public static string Order(int position)
        {
            string suffix = "th";
            if (position % 100 < 11 || position % 100 > 13)
            {
                switch (position % 10)
                {
                    case 1: suffix = "st"; break;
                    case 2: suffix = "nd"; break;
                    case 3: suffix = "rd"; break;
                }
            }
            return position + suffix;
        }

        /// <summary>
        /// Chips are shown in the display currency of ChipCurrencyConversionSetting when it has a
        /// rate for it (rate = units of that currency per chip unit); toChips converts back. Any
        /// other amount keeps its currency.
        /// </summary>
        public static void CurrencyConversion(Currency currency, decimal amount, out Currency converted, out decimal convertedAmount, bool toChips)
        {
            converted = currency;
            convertedAmount = amount;
            var setting = ChipCurrencyConversionSetting;
            if (setting?.ChipCurrencyDisplayAs == null || (currency != Currency.Chip && currency != Currency.ChipNoDecimal))
                return;
            decimal rate = setting.ChipCurrencyDisplayAs == Currency.USD ? setting.ChipExchangeRateUsd
                : setting.ChipCurrencyDisplayAs == Currency.Euro ? setting.ChipExchangeRateEur : 0;
            if (rate <= 0)
                return;
            converted = setting.ChipCurrencyDisplayAs.Value;
            convertedAmount = toChips ? amount / rate : amount * rate;
        }
    }
}

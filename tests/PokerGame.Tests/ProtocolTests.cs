/*
 * Checks Formatting's amount conversions: how FormatNumberWithUnit shows raw amounts for each
 * currency and mode, and that ParseNumber reads that text back.
 */
using PokerGameServer;
using Xunit;

namespace PokerGame.Tests
{
    public class ProtocolTests
    {
        #region Amounts

        /// <summary>
        /// Raw USD amounts hold four decimals shown as two: 12345678 becomes $1,234.56, so the last
        /// two digits are cut, not rounded; zero is empty unless DisplayZero is given.
        /// </summary>
        [Theory]
        [InlineData(12345678L, Currency.USD, FormatingMode.None, "$1,234.56")]
        [InlineData(12340000L, Currency.USD, FormatingMode.SkipDecimalIfZero, "$1,234")]
        [InlineData(2500L, Currency.Tournament, FormatingMode.None, "2,500")]
        [InlineData(0L, Currency.USD, FormatingMode.None, "")]
        [InlineData(0L, Currency.USD, FormatingMode.DisplayZero, "$0.00")]
        public void FormatNumberWithUnitUsesTheCurrencysDecimalsAndSymbol(long raw, Currency currency,
            FormatingMode mode, string expected)
        {
            Assert.Equal(expected, Formatting.FormatNumberWithUnit(raw, currency, mode));
        }

        [Fact]
        public void ParseNumberReadsWhatFormatNumberWithUnitShows()
        {
            string shown = Formatting.FormatNumberWithUnit(987654321L, Currency.USD);

            // Only two decimals survive the text, so 987654321 comes back as 987654300; text that
            // isn't a number gives 0.
            Assert.Equal(987654321L / 100 * 100, Formatting.ParseNumber(shown, Currency.USD));
            Assert.Equal(0L, Formatting.ParseNumber("abc", Currency.USD));
        }

        #endregion
    }
}

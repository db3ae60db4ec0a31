using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PokerGameServer;
using Xunit;

namespace PokerGame.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Reads a frame the way WebsocketConnection and CPGE do: the payload sits under the
        /// property that Response names.
        /// </summary>
        private static List<ServerMsg> ReadServerMsgs(string frame)
        {
            JToken raw = JObject.Parse(frame);
            var cmd = raw["Response"].ToString();
            Assert.Equal(CustomMessageType.ServerMsg, (CustomMessageType)Enum.Parse(typeof(CustomMessageType), cmd));
            return raw[cmd].ToObject<List<ServerMsg>>();
        }

        [Fact]
        public void ServerMsgListFrameGivesTableInfoPlayersAndCards()
        {
            var msgs = ReadServerMsgs(@"{""Response"":""ServerMsg"",""ServerMsg"":[
                {""Type"":0,""IdTable"":5,""Info"":{""Id"":5,""HandNumber"":12,""Status"":2,""CurrentPlayerTurn"":7,
                  ""Players"":[null,{""Id"":7,""Name"":""bob"",""Rank"":1,""Money"":1000,""Status"":1,
                    ""Cards"":[{""Number"":14,""Suit"":3},{""Number"":13,""Suit"":0}]}]}},
                {""Type"":21,""IdTable"":5,""IdPlayer"":7,""Value"":20,""Value2"":40,""Value3"":1000,""Values"":[0,0,0,30,20]}]}");

            Assert.Equal(2, msgs.Count);
            var info = msgs[0].Info;
            Assert.Equal(ServerMsgType.Info, msgs[0].Type);
            Assert.Equal(12, info.HandNumber);
            Assert.Equal(GameStatus.PreFlop, info.Status);
            Assert.Null(info.Players[0]);
            var bob = info.Players[1];
            Assert.Equal("bob", bob.Name);
            Assert.Equal(1, bob.Rank);
            Assert.Equal(PlayerStatus.Ready, bob.Status);
            Assert.Equal(new[] { new Card(Card.Ace, CardSuit.Spade), new Card(13, CardSuit.Heart) }, bob.Cards, new Card());
            Assert.True(bob.IsPlaying);

            info.FixMe();
            Assert.Equal(TableInfo.MaxSeats, info.Players.Count);
            Assert.Same(bob, info.Players[1]);
            Assert.Empty(info.PublicCards);

            Assert.Equal(ServerMsgType.PlayerTurnChange, msgs[1].Type);
            Assert.Equal(new List<long> { 0, 0, 0, 30, 20 }, msgs[1].Values);
        }

        [Theory]
        [InlineData(12345678L, Currency.USD, FormatingMode.None, "$1,234.56")]
        [InlineData(12340000L, Currency.USD, FormatingMode.SkipDecimalIfZero, "$1,234")]
        [InlineData(12345678L, Currency.USD, FormatingMode.DoNotDisplayFraction, "$1,234")]
        [InlineData(150000L, Currency.IndianRupee, FormatingMode.None, "₹1,500")]
        [InlineData(2500L, Currency.Tournament, FormatingMode.None, "2,500")]
        [InlineData(0L, Currency.USD, FormatingMode.None, "")]
        [InlineData(0L, Currency.USD, FormatingMode.DisplayZero, "$0.00")]
        public void FormatNumberWithUnitUsesTheCurrencysDecimalsAndSymbol(long raw, Currency currency, FormatingMode mode, string expected)
        {
            Assert.Equal(expected, Formatting.FormatNumberWithUnit(raw, currency, mode));
        }

        [Theory]
        [InlineData("$1,234.56", Currency.USD, 12345600L)]
        [InlineData("1500", Currency.IndianRupee, 150000L)]
        [InlineData("2,500", Currency.PlayMoney, 25000000L)]
        [InlineData("abc", Currency.USD, 0L)]
        public void ParseNumberReadsWhatFormatNumberShows(string text, Currency currency, long raw)
        {
            Assert.Equal(raw, Formatting.ParseNumber(text, currency));
        }

        [Fact]
        public void ParseNumberRoundTripsFormatNumber()
        {
            Assert.Equal(987654321L / 100 * 100, Formatting.ParseNumber(Formatting.FormatNumber(987654321L, Currency.USD), Currency.USD));
        }

        [Fact]
        public void OrderGivesEnglishOrdinals()
        {
            Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th", "12th", "13th", "21st", "102nd" },
                Array.ConvertAll(new[] { 1, 2, 3, 4, 11, 12, 13, 21, 102 }, Formatting.Order));
        }

        [Fact]
        public void UtilityConversionsFallBackOnBadInput()
        {
            Assert.Equal(0, Utility.StrToInt(null));
            Assert.Equal(4, "x4".StrToInt(4));
            Assert.Equal(42, " 42 ".StrToInt());
            Assert.Equal(0L, "9999999999999999999999".StrToInt64());
            Assert.Equal(1.5m, "1.5".StrToDecimal());
            Assert.True("1".StrToBool());
            Assert.True("TRUE".StrToBool());
            Assert.False("nope".StrToBool());
            Assert.Equal(0d, Utility.StrToDouble(""));
        }
    }
}

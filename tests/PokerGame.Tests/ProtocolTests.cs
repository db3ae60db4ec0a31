using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PokerGameServer;
using Xunit;

namespace PokerGame.Tests
{
    public class ProtocolTests
    {
        #region Server frame

        /// <summary>
        /// Reads a frame the way WebsocketConnection and CPGE do: the payload sits under the
        /// property that Response names.
        /// </summary>
        private static List<ServerMsg> ReadServerMsgs(string frame)
        {
            JToken raw = JObject.Parse(frame);
            string cmd = raw["Response"].ToString();
            Assert.Equal(CustomMessageType.ServerMsg,
                (CustomMessageType)Enum.Parse(typeof(CustomMessageType), cmd));
            return raw[cmd].ToObject<List<ServerMsg>>();
        }

        [Fact]
        public void ServerMsgListFrameGivesTableInfoPlayersAndCards()
        {
            List<ServerMsg> msgs = ReadServerMsgs(@"{""Response"":""ServerMsg"",""ServerMsg"":[
                {""Type"":0,""IdTable"":5,""Info"":{""Id"":5,""HandNumber"":12,""Status"":2,
                  ""CurrentPlayerTurn"":7,""Players"":[null,{""Id"":7,""Name"":""bob"",""Rank"":1,
                    ""Money"":1000,""Status"":1,
                    ""Cards"":[{""Number"":14,""Suit"":3},{""Number"":13,""Suit"":0}]}]}},
                {""Type"":21,""IdTable"":5,""IdPlayer"":7,""Value"":20,""Value2"":40,
                  ""Value3"":1000,""Values"":[0,0,0,30,20]}]}");

            Assert.Equal(2, msgs.Count);
            TableInfo info = msgs[0].Info;
            Assert.Equal(ServerMsgType.Info, msgs[0].Type);
            Assert.Equal(12, info.HandNumber);
            Assert.Equal(GameStatus.PreFlop, info.Status);
            Assert.Null(info.Players[0]);
            Player bob = info.Players[1];
            Assert.Equal("bob", bob.Name);
            Assert.Equal(1, bob.Rank);
            Assert.Equal(PlayerStatus.Ready, bob.Status);
            Assert.Equal(new[] { new Card(Card.Ace, CardSuit.Spade), new Card(13, CardSuit.Heart) },
                bob.Cards, new Card());
            Assert.True(bob.IsPlaying);

            info.FixMe();
            Assert.Equal(TableInfo.MaxSeats, info.Players.Count);
            Assert.Same(bob, info.Players[1]);
            Assert.Empty(info.PublicCards);

            Assert.Equal(ServerMsgType.PlayerTurnChange, msgs[1].Type);
            Assert.Equal(new List<long> { 0, 0, 0, 30, 20 }, msgs[1].Values);
        }

        #endregion

        #region Amounts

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

            Assert.Equal(987654321L / 100 * 100, Formatting.ParseNumber(shown, Currency.USD));
            Assert.Equal(0L, Formatting.ParseNumber("abc", Currency.USD));
        }

        #endregion
    }
}

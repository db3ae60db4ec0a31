/*
 * Models a playing card together with the parsing and formatting of its two-character text form,
 * plus a helper that enumerates k-element subsets. Text such as "Ah" becomes a Number (2–14, ace
 * high) and a CardSuit. Bad input does not throw. It yields Number -1 or a suit of -1, which
 * IsValid reports. Equality, hashing and the formatting methods all rely on Number and Suit only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;


namespace PokerGameServer
{
    internal static class Combinator
    {
        /// <summary>
        /// Returns every k-element subset in source order, with no repeats: each element is
        /// followed by the combinations of the elements after it. For {A,B,C} and k = 2 the result
        /// is AB, AC, BC. k = 0 yields a single empty sequence.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Combinations<T>(this IEnumerable<T> elements, int k)
        {
            if (k == 0)
                return new[] { new T[0] };

            return elements.SelectMany(
                (e, i) => elements.Skip(i + 1).Combinations(k - 1).Select(c => new[] { e }.Concat(c)));
        }
    }

    [Serializable, DataContract]
    public class Card : IEqualityComparer<Card>
    {
        /// <summary>
        /// Aces are stored as 14; AceLow is the value NumberLow substitutes so an ace can rank
        /// below a two.
        /// </summary>
        public const int Ace = 14, AceLow = 1;

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public int Number;
        [DataMember(Order = 2)]
        public CardSuit Suit;
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public bool IsHidden;
        [DataMember(Order = 4)]
        public long HandNumber;

        /// <summary>
        /// Maps an ace (14) to 1 and leaves every other number unchanged.
        /// </summary>
        public int NumberLow => Number == Ace ? AceLow : Number;

        /// <summary>
        /// Keep the original input when using ParseCards
        /// </summary>
        public string OriginalInput;

        public Card()
        {
        }

        public Card(int nb, CardSuit suit)
        {
            Number = nb;
            Suit = suit;
        }

        /// <summary>
        /// Null input, or input whose length after trimming is not 2, gives Number -1. Otherwise
        /// the first character is the rank and the second is the suit, so " Kd " becomes King of
        /// diamonds.
        /// </summary>
        public Card(string shortNotation)
        {
            OriginalInput = shortNotation;

            if (shortNotation == null)
            {
                Number = -1;
                return;
            }
            shortNotation = shortNotation.Trim();
            if (shortNotation.Length != 2)
            {
                Number = -1;
                return;
            }
            Number = StringToNumber(shortNotation[0]);
            Suit = StringToSuit(shortNotation[1]);
        }

        /// <summary>
        /// Accepts space-separated tokens ("Ah Kd") or unbroken pairs ("AhKd"). Blank input or an
        /// odd-length string without spaces returns null. Tokens that fail to parse still become
        /// invalid Card objects instead of being dropped.
        /// </summary>
        public static List<Card> ParseCards(string shortNotation)
        {
            if (string.IsNullOrWhiteSpace(shortNotation))
                return null;


            IEnumerable<string> strCards;
            if (shortNotation.Length == 2 || shortNotation.Contains(" "))
                strCards = shortNotation.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            else if (shortNotation.Length % 2 == 0)
            {
                var lst = new List<string>();
                for (int i = 0; i < shortNotation.Length; i += 2)
                    lst.Add(shortNotation.Substring(i, 2));
                strCards = lst;
            }
            else
                return null;

            return strCards.Select(strCard => new Card(strCard)).ToList();
        }
        /// <summary>
        /// Joins cards in rank-then-suit form with single spaces, for example "Ah Kd", which
        /// ParseCards can read back.
        /// </summary>
        public static string ToShortNotations(IEnumerable<Card> cards)
        {
            return string.Join(" ", cards.Select(c => c.ToStringStandard()));
        }

        /// <summary>
        /// A card is valid only if both rank and suit parsed; either marker of -1 makes it invalid.
        /// </summary>
        public bool IsValid => Number != -1 && Suit != (CardSuit)(-1);

        /// <summary>
        /// Ranks cards by number first and breaks ties by suit, spade &gt; heart &gt; diamond &gt;
        /// club. For example, the King of spades is 13*10+4 = 134 and the King of hearts is 133.
        /// </summary>
        public int DealerValue
        {
            get
            {
                int val = Number * 10;

                switch (Suit)
                {
                    case CardSuit.Heart:
                        val += 3;
                        break;
                    case CardSuit.Diamond:
                        val += 2;
                        break;
                    case CardSuit.Club:
                        val += 1;
                        break;
                    case CardSuit.Spade:
                        val += 4;
                        break;
                }


                return val;
            }
        }
        #region IEqualityComparer<Card> Membres

        bool IEqualityComparer<Card>.Equals(Card x, Card y)
        {
            return (x.Suit == y.Suit && x.Number == y.Number);
        }

        /// <summary>
        /// ToString depends only on Number and Suit, so cards the comparer treats as equal get the
        /// same hash.
        /// </summary>
        int IEqualityComparer<Card>.GetHashCode(Card obj)
        {
            return obj.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var card = obj as Card;
            if (card == null)
                return false;
            else
                return (Suit == card.Suit && Number == card.Number);
        }

        /// <summary>
        /// Serves a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            // Suit*100 + Number, so for example Heart and Ace gives (int)Heart*100 + 14; Number
            // stays below 100 for valid cards, so different cards do not collide.
            return (int)Suit * 100 + Number;
        }
        #endregion

        /// <summary>
        /// Rank first, then suit letter, for example "Ah"; this is the order the string constructor
        /// parses.
        /// </summary>
        public string ToStringStandard()
        {
            return $"{NumberToString()}{SuitToText()}";
        }
        /// <summary>
        /// Suit letter first, then rank, for example "hA"; this is the reverse of what the string
        /// constructor expects.
        /// </summary>
        public string ToShortNotation()
        {
            return $"{SuitToText()}{NumberToString()}";
        }


        /// <summary>
        /// Numbers 2–9 print as digits and 10–14 as T, J, Q, K, A; any other value, such as -1,
        /// prints as its plain number.
        /// </summary>
        public string NumberToString()
        {
            string str = Number.ToString();
            switch (Number)
            {
                case 10:
                    str = "T";
                    break;
                case 11:
                    str = "J";
                    break;
                case 12:
                    str = "Q";
                    break;
                case 13:
                    str = "K";
                    break;
                case Ace:
                    str = "A";
                    break;
            }

            return str;
        }
        /// <summary>
        /// Digits 0 and 1 are rejected, and letters are matched case-insensitively. An ace is read
        /// only from 'A', never from '1'.
        /// </summary>
        public static int StringToNumber(char letter)
        {
            if (char.IsDigit(letter))
            {
                var nb = int.Parse(letter.ToString());
                if (nb <= 1 || nb > 9)
                    return -1;
                return nb;
            }

            switch (char.ToUpper(letter))
            {
                case 'T':
                    return 10;
                case 'J':
                    return 11;
                case 'Q':
                    return 12;
                case 'K':
                    return 13;
                case 'A':
                    return Ace;
            }
            return -1;
        }
        public string SuitToText()
        {
            switch (Suit)
            {
                case CardSuit.Heart:
                    return "h";
                case CardSuit.Diamond:
                    return "d";
                case CardSuit.Club:
                    return "c";
                case CardSuit.Spade:
                    return "s";
            }

            return "?";
        }
        /// <summary>
        /// An unknown character gives (CardSuit)(-1), which makes IsValid false.
        /// </summary>
        public static CardSuit StringToSuit(char suit)
        {
            switch (char.ToLowerInvariant(suit))
            {
                case 'h':
                    return CardSuit.Heart;
                case 'd':
                    return CardSuit.Diamond;
                case 'c':
                    return CardSuit.Club;
                case 's':
                    return CardSuit.Spade;
            }

            return (CardSuit)(-1);

        }

        /// <summary>
        /// Returns the Unicode suit symbol used for display, or null for an unknown suit.
        /// </summary>
        public string SuitToString()
        {
            switch (Suit)
            {
                case CardSuit.Heart:
                    return "\u2665";
                case CardSuit.Diamond:
                    return "\u2666";
                case CardSuit.Club:
                    return "\u2663";
                case CardSuit.Spade:
                    return "\u2660";
            }

            return null;
        }

        /// <summary>
        /// Number 0 is shown as hidden, so a default-constructed Card prints as "[Hidden]".
        /// </summary>
        public override string ToString()
        {
            if (Number == 0)
                return "[Hidden]";
            return NumberToString() + SuitToString();
        }
        /// <summary>
        /// Two nulls count as equal; otherwise the test is rank and suit equality through Equals.
        /// </summary>
        public static bool SameValue(Card x, Card y)
        {
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;

            return x.Equals(y);
        }

    }
}

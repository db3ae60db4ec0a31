/*
 * Holds a fixed catalog of currencies, each with display details (symbol and its position, visible
 * decimals), a chip multiplier and an ISO code. All is the source list. GetCurrencyInfo looks
 * entries up through a dictionary built from All on its first call. Deposit and withdrawal limits
 * are serialized fields, but no entry here sets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
namespace PokerGameServer
{
    [DataContract]
    public class CurrencyInfo
    {
        [DataMember(EmitDefaultValue = false)]
        public int Id;
        [DataMember(EmitDefaultValue = false)]
        public string Code;
        [DataMember(EmitDefaultValue = false)]
        public string Name;
        /// <summary>
        /// For exemple $
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Symbol;
        /// <summary>
        /// True when the symbol is written after the amount, as for "mBTC" and "pts" in the list
        /// below.
        /// </summary>
        [DataMember]
        public bool SymbolAfter;
        /// <summary>
        /// When currency is exchange for chips, multiplier is number of chips.
        /// Exemple: 1 USD = 10 000 chips
        /// </summary>
        [DataMember]
        public int Multiplier;
        /// <summary>
        /// Indian rupees should not show decimal
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int NbDecimalVisible;
        /// <summary>
        /// Example: Code: USD, Iso: USD
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Iso;
        [DataMember(EmitDefaultValue = false)]
        public decimal DepositMin;
        [DataMember(EmitDefaultValue = false)]
        public decimal DepositMax;
        [DataMember(EmitDefaultValue = false)]
        public decimal WithdrawMin;
        [DataMember(EmitDefaultValue = false)]
        public decimal WithdrawMax;

        /// <summary>
        /// Derived by casting Id back to the enum, so it always matches the constructor's code
        /// argument.
        /// </summary>
        public Currency Currency
        {
            get
            {
                return (Currency)Id;
            }
        }
        /// <summary>
        /// Id and Code both come from the enum value. When no ISO code is given, Iso falls back to
        /// the enum name: Currency.USD gives "USD", while Currency.Euro passes "EUR" explicitly.
        /// </summary>
        public CurrencyInfo(Currency code, string name, string symbol, bool symbolAfter, int multiplier, int nbDecimal, string isoCode = null)
        {
            Id = (int)code;
            Code = code.ToString();
            this.Name = name;
            this.Symbol = symbol;
            this.SymbolAfter = symbolAfter;
            this.Multiplier = multiplier;
            this.NbDecimalVisible = nbDecimal;
            Iso = isoCode ?? Code;
        }
        /// <summary>
        /// Set to true on some entries in All through object initializers and left false on the
        /// rest; it is not serialized.
        /// </summary>
        public bool Internal;
        /// <summary>
        /// Index by currency
        /// </summary>
        private static Dictionary<Currency, CurrencyInfo> _dic;
        /// <summary>
        /// On the first call the dictionary is built from All, and changes made to All afterwards
        /// are not seen. ToDictionary throws if two entries share an Id, and the indexer throws
        /// KeyNotFoundException for a currency missing from All.
        /// </summary>
        public static CurrencyInfo GetCurrencyInfo(Currency currency)
        {
            if (_dic == null)
                _dic = All.ToDictionary(info => (Currency)info.Id, info => info);

            return _dic[currency];
        }
        /// <summary>
        /// The multiplier and decimal count vary per currency: IndianRupee uses 100 chips per unit
        /// with no visible decimals, and Bitcoin uses 100000 with two.
        /// </summary>
        public static List<CurrencyInfo> All = new List<CurrencyInfo>()

        {
            new CurrencyInfo(Currency.PlayMoney, "Play Money","$", false, 10000, 2) { Internal = true },
            new CurrencyInfo(Currency.USD, "United States Dollars","$", false,10000, 2),
            new CurrencyInfo(Currency.Euro, "Euro","€", false, 10000, 2, "EUR"),
            new CurrencyInfo(Currency.IndianRupee, "Indian Rupees","₹", false, 100, 0, "INR"),
            new CurrencyInfo(Currency.TDS, "Tax deductible at source","", false,100,0) { Internal = true },
            new CurrencyInfo(Currency.ChipNoDecimal, "Chip","", false, 100, 0) { Internal = true },
            new CurrencyInfo(Currency.Chip, "Chip","", false, 10000, 2) { Internal = true },
            new CurrencyInfo(Currency.IRR, "Rial","", false, 100, 0),
            new CurrencyInfo(Currency.AUD,"Australian Dollars","$", false,10000, 2),
            new CurrencyInfo(Currency.MNT,"Tögrög","₮", false,1, 0),
            new CurrencyInfo(Currency.UAH, "Ukrainian hryvnia","₴", false,100, 0),
            new CurrencyInfo(Currency.BRL, "Brazilian real","B$",false,10000, 2),
            new CurrencyInfo(Currency.TRY, "Turkish lira","₺",false,10000, 2),
            new CurrencyInfo(Currency.TND, "Tunisian dinar","DT",false,10000, 2),
            new CurrencyInfo(Currency.Bitcoin, "Bitcoin","mBTC", true,100000, 2, "BTC"),
            new CurrencyInfo(Currency.BitcoinCash, "Bitcoin Cash","mBCH", true,100000, 1, "BCH"),
            new CurrencyInfo(Currency.Ethereum, "Ethereum","mETH", true,100000, 2, "ETH"),
            new CurrencyInfo(Currency.Toman, "Toman","", true,100, 0),
            new CurrencyInfo(Currency.BDT, "Bangladeshi Takas","৳", false,100, 0),
            new CurrencyInfo(Currency.XGCS, "xGalaxy","", false,100, 0) { Internal = true },
            new CurrencyInfo(Currency.Z4L, "Z4L","", false,10000, 2) { Internal = true },
            new CurrencyInfo(Currency.TCJ, "TCJ","", false,100, 0) { Internal = true },
            new CurrencyInfo(Currency.Points, "Points","pts", true,1, 0) { Internal = true },
            new CurrencyInfo(Currency.Tournament, "Tournament","", false,1, 0) { Internal = true },

        };

    }
}

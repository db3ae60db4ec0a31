/*
 * Keeps the client's settings in JSON files written with DataContractJsonSerializer under
 * Util.FolderData: SettingsLocal in settings.txt, loaded once through Current, and SettingsUser in
 * a file named after the member id, read by Load and written by Save. Only members marked
 * DataMember reach disk; the values Hydrate copies from the server's key-value dictionary stay in
 * memory. Secrets pass through Protect and Unprotect in private DataMember properties, so the file
 * holds their protected base 64 form while the public property holds the plain text. Loading
 * SettingsLocal also installs it as Formatting.ChipCurrencyConversionSetting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PokerGameServer;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace PokerGame
{
    [DataContract]
    public class SettingsLocal : IChipCurrencyConversion
    {
        private static SettingsLocal _current;
        /// <summary>
        /// One serializer, built once for the type, is shared by Load and Save.
        /// </summary>
        private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(SettingsLocal));

        /// <summary>
        /// The club fields are public fields without DataMember, so only Hydrate fills them and
        /// Save never writes them.
        /// </summary>
        public string Club;
        public string ClubDescription;
        public string LobbyClubLogo;
        public string TableClubLogo;

        public SettingsLocal()
        {
            // Only instances made here start from SettingsProgram.StartLobbyMaximized; a
            // DataContract serializer builds objects without running the constructor, so a loaded
            // file keeps its stored IsLobbyMaximized.
            IsLobbyMaximized = SettingsProgram.StartLobbyMaximized;
        }

        [DataMember]
        public Currency? ChipCurrencyDisplayAs { get; set; }

        [DataMember]
        public decimal ChipExchangeRateEur { get; set; }

        [DataMember]
        public decimal ChipExchangeRateUsd { get; set; }

        [DataMember]
        public string Username { get; set; }

        /// <summary>
        /// Kept in memory as typed; the file holds it only as PasswordProtected.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Private members marked DataMember are serialized too. Save calls this getter, which
        /// protects the current Password; Load calls the setter, which turns the stored text back
        /// into Password, or into null if Unprotect fails.
        /// </summary>
        [DataMember]
        private string PasswordProtected
        {
            get { return Protect(Password); }
            set { Password = Unprotect(value); }
        }

        /// <summary>
        /// Stored as the negative so that a new instance, or a file without this member, has false
        /// here and RememberMe true.
        /// </summary>
        [DataMember]
        public bool DontRememberMe { get; set; }

        public bool RememberMe
        {
            get
            {
                return !DontRememberMe;
            }
        }

        [DataMember]
        public bool AutoLogin { get; set; }

        [DataMember]
        public bool IsLobbyMaximized { get; set; }

        [DataMember]
        public bool IsMaximized { get; set; }

        [DataMember]
        public bool IsChatVisible { get; set; }

        [DataMember]
        public int TableWidth { get; set; }

        [DataMember]
        public int TableHeight { get; set; }


        /// <summary>
        /// The properties from here to TimeToPlayFast carry no DataMember: they come from Hydrate
        /// and are not written by Save.
        /// </summary>
        public List<Currency> Currencies { get; private set; }

        public Currency RealMoney { get; set; }

        public long PlayMoneyGiven { get; private set; }

        public long SettingPointExchangeRatePoints { get; private set; }
        public long SettingPointExchangeRateValue { get; private set; }

        public string Banner1 { get; private set; }
        public string Banner2 { get; private set; }
        public string AddText { get; private set; }
        public string AddLink { get; private set; }
        public string AddTextTournaments { get; private set; }
        public string Welcome { get; private set; }

        public string UrlResources { get; private set; }

        public string PopupTitle { get; set; }
        public string PopupBannerUrl { get; set; }
        public string PopupDescription { get; set; }
        public int PopupIdTournament { get; set; }
        public DateTime PopupExpiration { get; set; }

        public bool EnableSpectroCoin { get; set; }

        [Obsolete("Use the new generic exchange rate class")]
        public decimal ExchangeRateUSD2TMN { get; set; }

        public int TimeToPlayNormal { get; set; }
        public int TimeToPlayFast { get; set; }

        [DataMember]
        public Version FailedUpdateVersion { get; set; }

        /// <summary>
        /// Seconds.
        /// </summary>
        public int TimeWaitWinnerOfPot { get; set; }

        /// <summary>
        /// Seconds.
        /// </summary>
        public int TimeWaitMoveChipsToPot { get; set; }

        /// <summary>
        /// The first read loads the file and caches the instance; later reads return that same
        /// object, so changes made through it are what Save writes.
        /// </summary>
        public static SettingsLocal Current
        {
            get
            {
                return _current ?? (_current = Load());
            }
        }

        public bool EmailMustBeVerified { get; set; }

        internal void Hydrate(Dictionary<string, string> settings)
        {
            // The value is a comma-separated list of Currency names, e.g. "PlayMoney,X" becomes
            // [PlayMoney, X] and RealMoney X below. Enum.Parse throws on a name that isn't a
            // Currency member, and a missing key yields null, on which Split throws.
            Currencies =
                GetSetting(SettingsTag.Currencies, settings)
                .Split(',')
                .Select(c => (Currency)Enum.Parse(typeof(Currency), c))
                .ToList();

            // Takes the first currency that is not play money. First throws if the list holds
            // only play money.
            RealMoney = Currencies.First(c => c != Currency.PlayMoney);

            // These two rates are also DataMembers, so the server's values replace whatever Load
            // read from the file, and the next Save writes them.
            ChipExchangeRateUsd = GetSetting("ChipExchangeRateUsd", settings, true).StrToDecimal();
            ChipExchangeRateEur = GetSetting("ChipExchangeRateEur", settings, true).StrToDecimal();

            PlayMoneyGiven = GetSetting(SettingsTag.PlayMoneyGiven, settings).StrToInt64();

            SettingPointExchangeRatePoints =
                GetSetting(SettingsTag.PointExchangeRatePoints, settings).StrToInt64();
            SettingPointExchangeRateValue =
                GetSetting(SettingsTag.PointExchangeRateValue, settings).StrToInt64();

            Banner1 = GetSetting(SettingsTag.Banner1, settings);
            Banner2 = GetSetting(SettingsTag.Banner2, settings);

            AddText = GetSetting(SettingsTag.AddText, settings);
            AddLink = GetSetting(SettingsTag.AddLink, settings);
            AddTextTournaments = GetSetting(SettingsTag.AddTextTournaments, settings);
            
            Welcome =
                GetSetting(SettingsTag.Welcome, settings);

            // UrlResources takes the value stored under the EmailTemplates tag.
            UrlResources = GetSetting(SettingsTag.EmailTemplates, settings);

            PopupTitle = GetSetting(SettingsTag.PopupTitle, settings);
            PopupBannerUrl = GetSetting(SettingsTag.PopupBannerUrl, settings);
            PopupDescription = GetSetting(SettingsTag.PopupDescription, settings);

            PopupIdTournament = GetSetting(SettingsTag.PopupIdTournament, settings).StrToInt();

            // The setting is read as a count of ticks and marked as UTC.
            PopupExpiration = new DateTime(GetSetting(SettingsTag.PopupExpiration, settings).StrToInt64(),
                DateTimeKind.Utc);

            TimeToPlayNormal = GetSetting(SettingsTag.TimeToPlayNormal, settings).StrToInt();
            TimeToPlayFast = GetSetting(SettingsTag.TimeToPlayFast, settings).StrToInt();

            EnableSpectroCoin = GetSetting("SpectroCoin", settings, true).StrToBool();

            TimeWaitWinnerOfPot = GetSetting("TimeWaitWinnerOfPot", settings, true).StrToInt(4);
            TimeWaitMoveChipsToPot = GetSetting("TimeWaitMoveChipsToPot", settings, true).StrToInt(1);

            EmailMustBeVerified = GetSetting("EmailMustBeVerified", settings).StrToBool();

            // A missing club key leaves the field null.
            Club = GetSetting("Club", settings, true);
            ClubDescription = GetSetting("ClubDescription", settings, true);
            LobbyClubLogo = GetSetting("LobbyClubLogo", settings, true);
            TableClubLogo = GetSetting("TableClubLogo", settings, true);
        }

        /// <summary>
        /// Returns the stored value, or null when the key is absent because TryGetValue leaves v at
        /// null; callers parse that value, so a missing key reaches the parse helpers as null.
        /// </summary>
        private static string GetSetting(string key, IDictionary<string, string> settings, bool optional = false)
        {
            string v;
            settings.TryGetValue(key, out v);

            return v;
        }

        /// <summary>
        /// Any failure while opening or reading the file, such as malformed JSON, is logged and the
        /// defaults are used instead; a missing file is not logged and also yields a new instance.
        /// Either way the result becomes the formatting's chip-currency source before Current
        /// caches it.
        /// </summary>
        private static SettingsLocal Load()
        {
            SettingsLocal settings = null;

            var filename = GetFilename();

            try
            {
                if (File.Exists(filename))
                {
                    using (var fs = File.OpenRead(filename))
                    {
                        settings = (SettingsLocal)Serializer.ReadObject(fs);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log(string.Format("Cannot find setting file {0}", filename), ex, false);
            }

            if (settings == null)
                settings = new SettingsLocal();

            Formatting.ChipCurrencyConversionSetting = settings;

            return settings;
        }

        /// <summary>
        /// File.Create truncates an existing settings.txt, so the file holds exactly the current
        /// DataMembers, the password in its protected form; exceptions from writing reach the
        /// caller.
        /// </summary>
        public void Save()
        {
            var filename = GetFilename();
            Utility.CreateFolderIfNeeded(filename);

            using (var fs = File.Create(filename))
            {
                Serializer.WriteObject(fs, this);
            }
        }

        private static string GetFilename()
        {
            // Util.FolderData is joined by plain concatenation, so it must end with a path
            // separator for the file to land inside that folder.
            return Util.FolderData + "settings.txt";
        }

        /// <summary>
        /// A secret as the settings files hold it: protected for the current Windows user
        /// (DPAPI), in base 64. Null stays null.
        /// </summary>
        internal static string Protect(string secret)
        {
            if (secret == null)
                return null;

            // The bytes protected are the UTF-8 encoding of the secret, with no additional
            // entropy.
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(secret), null,
                DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// A secret that this user can't read back (a file copied from another account) is
        /// dropped, and the rest of the settings still load.
        /// </summary>
        internal static string Unprotect(string stored)
        {
            // Malformed base 64 throws FormatException before ProtectedData runs; the catch takes
            // that and any unprotect error alike, logs it and returns null.
            if (stored == null)
                return null;

            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null,
                    DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("Cannot read a protected setting", ex, false);
                return null;
            }
        }
    }

    /// <summary>
    /// Per-member preferences and payout details. Order on each DataMember fixes its place in the
    /// JSON output; the numbers have gaps and don't follow source order, e.g. 22 and 24 come after
    /// 75 in the source.
    /// </summary>
    [DataContract]
    public class SettingsUser
    {
        public static int ChipMode = 2;

        public bool AutoBlind = true;

        [DataMember(Order = 7)]
        public string Lang { get; set; }

        /// <summary>
        /// A member absent from the file leaves these nullable choices null rather than false.
        /// </summary>
        [DataMember(Order = 11)]
        public bool? Mute { get; set; }

        [DataMember(Order = 15)]
        public bool? HideFoldedCards { get; set; }

        [DataMember(Order = 16)]
        public CardsTheme? CardsTheme { get; set; }

        [DataMember(Order = 17)]
        public CardBack? CardsBack { get; set; }

        [DataMember(Order = 18)]
        public bool? MuteWinningSound { get; set; }

        [DataMember(Order = 19)]
        public bool MuteYourTurnAlert { get; set; }

        [DataMember(Order = 20)]
        public bool? MuteApplause { get; set; }

        [DataMember(Order = 21)]
        public bool PlayCardsSound { get; set; }

        [DataMember(Order = 30)]
        public bool? MuteBiddingVoice { get; set; }

        [DataMember(Order = 31)]
        public bool? ShowWinningAnimatioin { get; set; }

        [DataMember(Order = 32)]
        public bool? DisableBiddingHotkeys { get; set; }

        [DataMember(Order = 70)]
        public AutoRebuyTrigger? AutoRebuyTriggerChoice { get; set; }

        [DataMember(Order = 71)]
        public AutoRebuyAddChipsTo? AutoRebuyAddChipsToChoice { get; set; }

        [DataMember(Order = 72)]
        public AutoRebuyTrigger? AutoRebuyTriggerChoiceOld { get; set; }

        [DataMember(Order = 73)]
        public bool AutoRebuyTournament { get; set; }

        [DataMember(Order = 74)]
        public bool AutoAddOnTournament { get; set; }

        [DataMember(Order = 75)]
        public bool AutoRebuy2XTournament { get; set; }

        [DataMember(Order = 22)]
        public bool? IsRacetrackTable { get; set; }

        [DataMember(Order = 24)]
        public string TableImage { get; set; }

        [DataMember(Order = 25)]
        public string TableBackground { get; set; }

        [DataMember(Order = 40)]
        public List<string> TransferNames { get; set; }

        [DataMember(Order = 42)]
        public Dictionary<int, int> PreferedSeatPerSeatCount { get; set; }

        [DataMember(Order = 43)]
        public bool? AskConfirmationBeforeAllIn { get; set; }


        [DataMember(Order = 45)]
        public bool? AskConfirmationBeforeTableClosing { get; set; }

        [DataMember(Order = 46)]
        public bool? AskConfirmationBeforeAppClosing { get; set; }

        [DataMember(Order = 51)]
        public string BankAccountHolderNameFirst { get; set; }

        [DataMember(Order = 52)]
        public string BankAccountHolderNameLast { get; set; }

        [DataMember(Order = 53)]
        public string BankAccountHolderFullName { get; set; }

        [DataMember(Order = 54)]
        public string BankName { get; set; }

        /// <summary>
        /// The bank account, card, Sheba and Shetab numbers are kept plain in memory and written
        /// only through the private Protected properties after them, via SettingsLocal.Protect; one
        /// that can't be unprotected loads as null.
        /// </summary>
        public string BankAccountNumber { get; set; }

        [DataMember(Order = 55)]
        private string BankAccountNumberProtected
        {
            get { return SettingsLocal.Protect(BankAccountNumber); }
            set { BankAccountNumber = SettingsLocal.Unprotect(value); }
        }

        public string BankCardNumber { get; set; }

        [DataMember(Order = 56)]
        private string BankCardNumberProtected
        {
            get { return SettingsLocal.Protect(BankCardNumber); }
            set { BankCardNumber = SettingsLocal.Unprotect(value); }
        }

        [DataMember(Order = 57)]
        public string BankAddress { get; set; }

        [DataMember(Order = 58)]
        public string BankAccountType { get; set; }

        [DataMember(Order = 59)]
        public string IFSCCode { get; set; }

        public string ShebaNumber { get; set; }

        [DataMember(Order = 60)]
        private string ShebaNumberProtected
        {
            get { return SettingsLocal.Protect(ShebaNumber); }
            set { ShebaNumber = SettingsLocal.Unprotect(value); }
        }

        [DataMember(Order = 61)]
        public string BitCoinAddress { get; set; }

        [DataMember(Order = 62)]
        public string WMZ { get; set; }

        public string ShetabNumber { get; set; }

        [DataMember(Order = 63)]
        private string ShetabNumberProtected
        {
            get { return SettingsLocal.Protect(ShetabNumber); }
            set { ShetabNumber = SettingsLocal.Unprotect(value); }
        }

        [DataMember(Order = 64)]
        public string CPF { get; set; }


        /// <summary>
        /// Looks up the seat chosen for a table size; e.g. after SetPreferedSeat(6, 2),
        /// GetPreferedSeat(6) is 2 and GetPreferedSeat(9) is null, as it is before any seat is set.
        /// </summary>
        public int? GetPreferedSeat(int nbSeats)
        {
            if (PreferedSeatPerSeatCount == null)
                return null;

            int rank;
            if (PreferedSeatPerSeatCount.TryGetValue(nbSeats, out rank))
                return rank;

            return null;
        }

        public void SetPreferedSeat(int nbSeats, int rank)
        {
            // The dictionary is created only on the first SetPreferedSeat, so until then it is
            // null and is saved as null.
            if (PreferedSeatPerSeatCount == null)
                PreferedSeatPerSeatCount = new Dictionary<int, int>();

            PreferedSeatPerSeatCount[nbSeats] = rank;
        }

        public void ClearPreferedSeat(int nbSeats)
        {
            if (PreferedSeatPerSeatCount == null)
                return;

            // Removing a size that was never set does nothing.
            PreferedSeatPerSeatCount.Remove(nbSeats);
        }

        /// <summary>
        /// Starts as a fresh instance, so Current is never null even before Load.
        /// </summary>
        private static SettingsUser _current = new SettingsUser();

        public static SettingsUser Current
        {
            get
            {
                return _current;
            }
        }

        /// <summary>
        /// Every failure while reading is swallowed, and a missing or unreadable file yields
        /// defaults; either way Current is replaced. Handlers added to SettingsSaving on the
        /// previous instance stay with that instance.
        /// </summary>
        public static SettingsUser Load(int idMember)
        {
            SettingsUser settings = null;

            var filename = GetFilename(idMember);

            try
            {
                if (File.Exists(filename))
                {
                    using (var fs = File.OpenRead(filename))
                    {
                        settings = (SettingsUser)new DataContractJsonSerializer(typeof(SettingsUser)).ReadObject(fs);
                    }
                }
            }
            catch
            {
            }

            if (settings == null)
                settings = new SettingsUser();

            _current = settings;
            return settings;
        }

        public void Save()
        {
            // Without a CPGE.Current there is no member id to name the file, so nothing is written
            // and SettingsSaving is not raised.
            if (CPGE.Current == null)
                return; // not created yet?

            // The file name comes from CPGE.Current.MyId at save time, not from the id that Load
            // used.
            var filename = GetFilename(CPGE.Current.MyId);
            Utility.CreateFolderIfNeeded(filename);

            using (var fs = File.Create(filename))
            {
                new DataContractJsonSerializer(typeof(SettingsUser)).WriteObject(fs, this);
            }

            // Raised only after the write finished without throwing, with null sender and
            // arguments.
            if (SettingsSaving != null)
                SettingsSaving(null, null);
        }

        public event SettingsSavingEventHandler SettingsSaving;

        private static string GetFilename(int idMember)
        {
            // E.g. member 42 gives Util.FolderData + "42.txt".
            return Util.FolderData + idMember + ".txt";
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace PokerGameServer
{
    /// <summary>
    /// Lobby description of a tournament or sit'n'go. The client keeps one object per tournament
    /// and updates it from the live lobby, tournament information and summary updates, so every
    /// settable member raises PropertyChanged when its value changes.
    /// Amounts are in the smallest unit of Currency. The *In members are seconds from the moment
    /// the message was built (0 = nothing scheduled, negative = already past); CalculateTimers
    /// turns them into the Date* members.
    /// </summary>
    [DataContract]
    public class TournamentSummary : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private int _id;
        [DataMember]
        public int Id { get => _id; set => Set(ref _id, value); }

        private string _name;
        [DataMember(EmitDefaultValue = false)]
        public string Name { get => _name; set => Set(ref _name, value); }

        /// <summary>
        /// Optional long description shown under the name; empty when the tournament has none.
        /// </summary>
        private string _descriptionExt;
        [DataMember(EmitDefaultValue = false)]
        public string DescriptionExt { get => _descriptionExt; set => Set(ref _descriptionExt, value); }

        private TableType _type;
        [DataMember]
        public TableType Type { get => _type; set => Set(ref _type, value); }

        private Currency _currency;
        [DataMember]
        public Currency Currency { get => _currency; set => Set(ref _currency, value); }

        private VariantType _variant;
        [DataMember(EmitDefaultValue = false)]
        public VariantType Variant { get => _variant; set => Set(ref _variant, value); }

        private LimitType _limit;
        [DataMember(EmitDefaultValue = false)]
        public LimitType Limit { get => _limit; set => Set(ref _limit, value); }

        private bool _isHiLo;
        [DataMember(EmitDefaultValue = false)]
        public bool IsHiLo { get => _isHiLo; set => Set(ref _isHiLo, value); }

        private bool _isFast;
        [DataMember(EmitDefaultValue = false)]
        public bool IsFast { get => _isFast; set => Set(ref _isFast, value); }

        private bool _isBounty;
        [DataMember(EmitDefaultValue = false)]
        public bool IsBounty { get => _isBounty; set => Set(ref _isBounty, value); }

        private TournamentStatus _status;
        [DataMember(EmitDefaultValue = false)]
        public TournamentStatus Status { get => _status; set => Set(ref _status, value); }

        private TournamentStatus2 _status2;
        [DataMember]
        public TournamentStatus2 Status2 { get => _status2; set => Set(ref _status2, value); }

        private int _minPlayers;
        [DataMember(EmitDefaultValue = false)]
        public int MinPlayers { get => _minPlayers; set => Set(ref _minPlayers, value); }

        private int _maxPlayers;
        [DataMember(EmitDefaultValue = false)]
        public int MaxPlayers { get => _maxPlayers; set => Set(ref _maxPlayers, value); }

        private int _tournamentNbSeatsPerTable;
        [DataMember(EmitDefaultValue = false)]
        public int TournamentNbSeatsPerTable { get => _tournamentNbSeatsPerTable; set => Set(ref _tournamentNbSeatsPerTable, value); }

        private int _nbPlayerRegistered;
        [DataMember(EmitDefaultValue = false)]
        public int NbPlayerRegistered { get => _nbPlayerRegistered; set => Set(ref _nbPlayerRegistered, value); }

        private int _nbPlayersActive;
        [DataMember(EmitDefaultValue = false)]
        public int NbPlayersActive { get => _nbPlayersActive; set => Set(ref _nbPlayersActive, value); }

        private int _nbRebuyUsed;
        [DataMember(EmitDefaultValue = false)]
        public int NbRebuyUsed { get => _nbRebuyUsed; set => Set(ref _nbRebuyUsed, value); }

        private int _nbAddonUsed;
        [DataMember(EmitDefaultValue = false)]
        public int NbAddonUsed { get => _nbAddonUsed; set => Set(ref _nbAddonUsed, value); }

        /// <summary>
        /// Whether the member receiving this summary is registered.
        /// </summary>
        private bool _imRegistered;
        [DataMember(EmitDefaultValue = false)]
        public bool ImRegistered { get => _imRegistered; set => Set(ref _imRegistered, value); }

        // Fees and prizes

        private long _entryFee;
        [DataMember(EmitDefaultValue = false)]
        public long EntryFee { get => _entryFee; set => Set(ref _entryFee, value); }

        private long _houseFee;
        [DataMember(EmitDefaultValue = false)]
        public long HouseFee { get => _houseFee; set => Set(ref _houseFee, value); }

        private bool _freeroll;
        [DataMember(EmitDefaultValue = false)]
        public bool Freeroll { get => _freeroll; set => Set(ref _freeroll, value); }

        /// <summary>
        /// The first entry is free; rebuys cost EntryFee.
        /// </summary>
        private bool _initialBuyFree;
        [DataMember(EmitDefaultValue = false)]
        public bool InitialBuyFree { get => _initialBuyFree; set => Set(ref _initialBuyFree, value); }

        private long _prizeGuaranteed;
        [DataMember(EmitDefaultValue = false)]
        public long PrizeGuaranteed { get => _prizeGuaranteed; set => Set(ref _prizeGuaranteed, value); }

        /// <summary>
        /// Value of a satellite token; a prize of exactly this amount is shown as a token.
        /// </summary>
        private long _satelliteAmount;
        [DataMember(EmitDefaultValue = false)]
        public long SatelliteAmount { get => _satelliteAmount; set => Set(ref _satelliteAmount, value); }

        /// <summary>
        /// Value of a ticket prize; payouts of exactly this amount count as tokens given.
        /// </summary>
        private long _prizeTicketValue;
        [DataMember(EmitDefaultValue = false)]
        public long PrizeTicketValue { get => _prizeTicketValue; set => Set(ref _prizeTicketValue, value); }

        /// <summary>
        /// Payouts joined by "/", filled by the client from the tournament information.
        /// </summary>
        private string _payoutsStr;
        public string PayoutsStr { get => _payoutsStr; set => Set(ref _payoutsStr, value); }

        // Options

        private bool _optionReEntry;
        [DataMember(EmitDefaultValue = false)]
        public bool OptionReEntry { get => _optionReEntry; set => Set(ref _optionReEntry, value); }

        private bool _optionCannotUnregister;
        [DataMember(EmitDefaultValue = false)]
        public bool OptionCannotUnregister { get => _optionCannotUnregister; set => Set(ref _optionCannotUnregister, value); }

        private bool _optionNoFeesOnRebuyAndAddOn;
        [DataMember(EmitDefaultValue = false)]
        public bool OptionNoFeesOnRebuyAndAddOn { get => _optionNoFeesOnRebuyAndAddOn; set => Set(ref _optionNoFeesOnRebuyAndAddOn, value); }

        // Structure

        private long _tournamentStartupChips;
        [DataMember(EmitDefaultValue = false)]
        public long TournamentStartupChips { get => _tournamentStartupChips; set => Set(ref _tournamentStartupChips, value); }

        private long _blindStart;
        [DataMember(EmitDefaultValue = false)]
        public long BlindStart { get => _blindStart; set => Set(ref _blindStart, value); }

        /// <summary>
        /// Current small blind.
        /// </summary>
        private long _blind;
        [DataMember(EmitDefaultValue = false)]
        public long Blind { get => _blind; set => Set(ref _blind, value); }

        private long _ante;
        [DataMember(EmitDefaultValue = false)]
        public long Ante { get => _ante; set => Set(ref _ante, value); }

        private byte _blindLevel;
        [DataMember(EmitDefaultValue = false)]
        public byte BlindLevel { get => _blindLevel; set => Set(ref _blindLevel, value); }

        /// <summary>
        /// Minutes per blind level.
        /// </summary>
        private int _periodDuration;
        [DataMember(EmitDefaultValue = false)]
        public int PeriodDuration { get => _periodDuration; set => Set(ref _periodDuration, value); }

        /// <summary>
        /// Minutes of late registration after the start; 0 means none.
        /// </summary>
        private int _lateRegistrationDuration;
        [DataMember(EmitDefaultValue = false)]
        public int LateRegistrationDuration { get => _lateRegistrationDuration; set => Set(ref _lateRegistrationDuration, value); }

        private int _reBuyNbLimit;
        [DataMember(EmitDefaultValue = false)]
        public int ReBuyNbLimit { get => _reBuyNbLimit; set => Set(ref _reBuyNbLimit, value); }

        /// <summary>
        /// Last blind level at which a rebuy is allowed.
        /// </summary>
        private int _reBuyPeriod;
        [DataMember(EmitDefaultValue = false)]
        public int ReBuyPeriod { get => _reBuyPeriod; set => Set(ref _reBuyPeriod, value); }

        /// <summary>
        /// A rebuy is allowed at or below this many chips.
        /// </summary>
        private long _reBuyThreshold;
        [DataMember(EmitDefaultValue = false)]
        public long ReBuyThreshold { get => _reBuyThreshold; set => Set(ref _reBuyThreshold, value); }

        private bool _doubleRebuy;
        [DataMember(EmitDefaultValue = false)]
        public bool DoubleRebuy { get => _doubleRebuy; set => Set(ref _doubleRebuy, value); }

        private bool _hasAddOn;
        [DataMember(EmitDefaultValue = false)]
        public bool HasAddOn { get => _hasAddOn; set => Set(ref _hasAddOn, value); }

        // Timers

        /// <summary>
        /// Start date in UTC.
        /// </summary>
        private DateTime _dateStarting;
        [DataMember(EmitDefaultValue = false)]
        public DateTime DateStarting { get => _dateStarting; set => Set(ref _dateStarting, value); }

        private bool _isInBreak;
        [DataMember(EmitDefaultValue = false)]
        public bool IsInBreak { get => _isInBreak; set => Set(ref _isInBreak, value); }

        private int _startIn;
        [DataMember(EmitDefaultValue = false)]
        public int StartIn { get => _startIn; set => Set(ref _startIn, value); }

        private int _breakIn;
        [DataMember(EmitDefaultValue = false)]
        public int BreakIn { get => _breakIn; set => Set(ref _breakIn, value); }

        private int _blindIncreaseIn;
        [DataMember(EmitDefaultValue = false)]
        public int BlindIncreaseIn { get => _blindIncreaseIn; set => Set(ref _blindIncreaseIn, value); }

        private int _registrationsStartIn;
        [DataMember(EmitDefaultValue = false)]
        public int RegistrationsStartIn { get => _registrationsStartIn; set => Set(ref _registrationsStartIn, value); }

        private int _registrationEndIn;
        [DataMember(EmitDefaultValue = false)]
        public int RegistrationEndIn { get => _registrationEndIn; set => Set(ref _registrationEndIn, value); }

        private int _reBuyEndIn;
        [DataMember(EmitDefaultValue = false)]
        public int ReBuyEndIn { get => _reBuyEndIn; set => Set(ref _reBuyEndIn, value); }

        /// <summary>
        /// Seconds since the tournament ended.
        /// </summary>
        private int _endedSince;
        [DataMember(EmitDefaultValue = false)]
        public int EndedSince { get => _endedSince; set => Set(ref _endedSince, value); }

        // Dates filled by CalculateTimers. DateRegisterAt is UTC like DateStarting; the others are
        // local time, as their callers compare them with DateTime.Now. MinValue means not scheduled.

        private DateTime _dateRegisterAt;
        public DateTime DateRegisterAt { get => _dateRegisterAt; private set => Set(ref _dateRegisterAt, value); }

        private DateTime _dateRegisterUntil;
        public DateTime DateRegisterUntil { get => _dateRegisterUntil; private set => Set(ref _dateRegisterUntil, value); }

        private DateTime _dateNextBlindChange;
        public DateTime DateNextBlindChange { get => _dateNextBlindChange; private set => Set(ref _dateNextBlindChange, value); }

        private DateTime _dateNextPause;
        public DateTime DateNextPause { get => _dateNextPause; private set => Set(ref _dateNextPause, value); }

        private DateTime _dateRebuyUntil;
        public DateTime DateRebuyUntil { get => _dateRebuyUntil; private set => Set(ref _dateRebuyUntil, value); }

        // Computed

        public long EntryFeeWithHouseFee => EntryFee + HouseFee;

        public long RebuyFeeWithHouseFee => EntryFee + (OptionNoFeesOnRebuyAndAddOn ? 0 : HouseFee);

        /// <summary>
        /// What entering costs, e.g. "10 + 1" (fee + house fee); 0 when the entry is free.
        /// </summary>
        public string EntryFeeStr => Freeroll || InitialBuyFree ? FeeStr(0, 0) : FeeStr(EntryFee, HouseFee);

        public string RebuyFeeStr => FeeStr(EntryFee, OptionNoFeesOnRebuyAndAddOn ? 0 : HouseFee);

        /// <summary>
        /// Players still in once running, registered players before.
        /// </summary>
        public int PlayerCountLobby => IsRunning() ? NbPlayersActive : NbPlayerRegistered;

        private string FeeStr(long fee, long houseFee)
        {
            string str = Formatting.FormatNumberWithUnit(fee, Currency);
            if (houseFee != 0)
                str += " + " + Formatting.FormatNumberWithUnit(houseFee, Currency);
            return str;
        }

        public bool IsRunning()
        {
            return Status2 == TournamentStatus2.RunningWithLateRegistration || Status2 == TournamentStatus2.RunningRegistrationClosed;
        }

        /// <summary>
        /// Not registered, and registration is open, or late registration has not yet reached
        /// DateRegisterUntil (an unknown end date leaves it to Status2). Fullness and re-entry are
        /// checked by the callers.
        /// </summary>
        public bool CanRegister()
        {
            if (ImRegistered)
                return false;
            if (Status2 == TournamentStatus2.RegistrationOpen)
                return true;
            return Status2 == TournamentStatus2.RunningWithLateRegistration
                && (DateRegisterUntil == DateTime.MinValue || DateRegisterUntil > DateTime.Now);
        }

        /// <summary>
        /// Registered, the tournament allows it, and it has not started.
        /// </summary>
        public bool CanUnRegister()
        {
            return ImRegistered && !OptionCannotUnregister && Status2 == TournamentStatus2.RegistrationOpen;
        }

        /// <summary>
        /// Turns the *In seconds into dates on the local clock. A StartIn of 0 keeps DateStarting.
        /// </summary>
        public void CalculateTimers()
        {
            if (StartIn != 0)
                DateStarting = DateTime.UtcNow.AddSeconds(StartIn);
            DateRegisterAt = RegistrationsStartIn != 0 ? DateTime.UtcNow.AddSeconds(RegistrationsStartIn) : DateTime.MinValue;
            DateRegisterUntil = FromNow(RegistrationEndIn);
            DateNextBlindChange = FromNow(BlindIncreaseIn);
            DateNextPause = FromNow(BreakIn);
            DateRebuyUntil = FromNow(ReBuyEndIn);
        }

        private static DateTime FromNow(int seconds)
        {
            return seconds != 0 ? DateTime.Now.AddSeconds(seconds) : DateTime.MinValue;
        }

        /// <summary>
        /// Takes every data member of other (PayoutsStr stays), raising PropertyChanged for the
        /// values that differ, then recalculates the dates.
        /// </summary>
        public void CopyDataFrom(TournamentSummary other)
        {
            if (other == null || ReferenceEquals(other, this))
                return;

            Id = other.Id;
            Name = other.Name;
            DescriptionExt = other.DescriptionExt;
            Type = other.Type;
            Currency = other.Currency;
            Variant = other.Variant;
            Limit = other.Limit;
            IsHiLo = other.IsHiLo;
            IsFast = other.IsFast;
            IsBounty = other.IsBounty;
            Status = other.Status;
            Status2 = other.Status2;
            MinPlayers = other.MinPlayers;
            MaxPlayers = other.MaxPlayers;
            TournamentNbSeatsPerTable = other.TournamentNbSeatsPerTable;
            NbPlayerRegistered = other.NbPlayerRegistered;
            NbPlayersActive = other.NbPlayersActive;
            NbRebuyUsed = other.NbRebuyUsed;
            NbAddonUsed = other.NbAddonUsed;
            ImRegistered = other.ImRegistered;
            EntryFee = other.EntryFee;
            HouseFee = other.HouseFee;
            Freeroll = other.Freeroll;
            InitialBuyFree = other.InitialBuyFree;
            PrizeGuaranteed = other.PrizeGuaranteed;
            SatelliteAmount = other.SatelliteAmount;
            PrizeTicketValue = other.PrizeTicketValue;
            OptionReEntry = other.OptionReEntry;
            OptionCannotUnregister = other.OptionCannotUnregister;
            OptionNoFeesOnRebuyAndAddOn = other.OptionNoFeesOnRebuyAndAddOn;
            TournamentStartupChips = other.TournamentStartupChips;
            BlindStart = other.BlindStart;
            Blind = other.Blind;
            Ante = other.Ante;
            BlindLevel = other.BlindLevel;
            PeriodDuration = other.PeriodDuration;
            LateRegistrationDuration = other.LateRegistrationDuration;
            ReBuyNbLimit = other.ReBuyNbLimit;
            ReBuyPeriod = other.ReBuyPeriod;
            ReBuyThreshold = other.ReBuyThreshold;
            DoubleRebuy = other.DoubleRebuy;
            HasAddOn = other.HasAddOn;
            DateStarting = other.DateStarting;
            IsInBreak = other.IsInBreak;
            StartIn = other.StartIn;
            BreakIn = other.BreakIn;
            BlindIncreaseIn = other.BlindIncreaseIn;
            RegistrationsStartIn = other.RegistrationsStartIn;
            RegistrationEndIn = other.RegistrationEndIn;
            ReBuyEndIn = other.ReBuyEndIn;
            EndedSince = other.EndedSince;

            CalculateTimers();
        }
    }
}

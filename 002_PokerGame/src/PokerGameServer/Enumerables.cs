/*
 * Shared numeric vocabulary: request and reply codes, error codes, table, hand and tournament
 * states, account and transaction kinds, and lobby filter bits. Most members carry explicit
 * numbers, so those members can be reordered freely. Where values are implicit, member order fixes
 * the numbers: PlayerStatus, TournamentStatus2, AutoRebuyTrigger after Off, AutoRebuyAddChipsTo,
 * LimitType.NoLimit and ServerMsgType.MessageInfo. Several enums are bit sets meant to be ORed
 * together, and their *Any members are preset unions. C# accepts duplicate enum values without
 * complaint, so a new member needs a number checked against every existing value, not just its
 * neighbours.
 */
using System;
using PokerGameServer.Annotations;

namespace PokerGameServer
{
    /// <summary>
    /// Real currencies use 0–20 (3 is unassigned) and 40–42. All = -1 and Invalid = -2 sit below
    /// every real currency, and PlayMoney is 0, which makes it default(Currency).
    /// </summary>
    public enum Currency
    {
        Invalid = -2,
        All = -1,
        PlayMoney = 0,
        USD = 1,
        Euro = 2,
        IndianRupee = 4,
        TDS = 5,
        ChipNoDecimal = 6,
        Chip = 7,
        Tournament = 8,
        IRR = 9,
        AUD = 10,
        MNT = 11,
        UAH = 12,
        BRL = 13,
        TRY = 14,
        TND = 15,
        Bitcoin = 16,
        BitcoinCash = 17,
        Ethereum = 18,
        Toman = 19,
        BDT = 20,
        XGCS = 40,
        Z4L = 41,
        TCJ = 42,

        /// <summary>
        /// Points is 256, set well apart from the currency numbers, which all stay below 43.
        /// </summary>
        Points = 256,
    }

    /// <summary>
    /// Codes cluster by area: 1–19 account and login, 20–25 chip buying, 30–33 seats, 59–76 tables,
    /// tournaments and rebuys, 80s transfers, 100s gifts and withdrawals, 200s account data, 300s
    /// deposits and withdrawals, 400s hand lookups, 1000s generic failures. NoError is 0, so
    /// default(Error) is NoError.
    /// </summary>
    public enum Error
    {
        NoError = 0,
        CreateAccountEmailTaken = 1,
        CreateAccountUsernameTaken = 2,
        CreateAccountRecaptchaMissing = 3,
        CreateAccountRecaptchaMismatch = 4,
        CreateAccountReferralRequired = 5,
        CreateAccountReferralInvalid = 6,
        LoginConnectionDetectedInAnotherDevice = 7,
        LoginConnectionFromAnotherDevice = 8,
        LoginBlacklist = 9,
        LoginUserNotFound = 10,
        LoginWrongPassword = 11,
        LoginEmailNotConfirmed = 12,
        LoginAccountLocked = 13,
        LoginRestrictedAccount = 14,
        UpgradeRequired = 15,
        SkinMismatch = 16,
        ChangePasswordWrongOldPassword = 17,        
        BlockedCountry = 18,
        BlockedAccountCreated = 19,

        BuyChipsUnderMinimumBuyIn = 20,
        BuyChipsOverMaximumBuyIn = 21,
        BuyChipsInsuficientFunds = 22,
        BuyChipsTournamentStarted = 23,
        BuyChipsWhilePlaying = 24,
        HitAndRun = 25,
        
        TakeSeatNotAvailable = 30,
        TakeSeatAlreadyTaken = 31,
        TakeSeatInvalidPosition = 32,
        JoinTableRejectedAlreadySit = 33,        
        NotConnected = 40,

        TipRejected = 41,
        
        ChatRejected = 50,

        TableIsStopped = 59,

        TableDoesntExist = 60,

        TournamentDoNotExist = 61,
        TournamentRegistrationClose = 62,
        TournamentRegistrationFull = 63,
        TournamentRegistrationNotEnoughFund = 64,
        /// <summary>
        /// The ticket, rakeback and cannot-unregister tournament errors use 160–162 instead of
        /// extending 61–67, so the tournament group is not one contiguous range.
        /// </summary>
        TournamentRegistrationRequireTicket = 161,
        TournamentRegistrationPrivate = 65,
        TournamentRegistrationRequestDeposit = 66,
        TournamentRegistrationRequireRakeback = 160,
        TournamentRegistrationNotStartedYet = 67,
        TournamentRegistrationCannotUnregister = 162,

        SameComputer = 68,

        CollusionRestriction = 69,

        PasswordMismatch = 70,

        RebuyRejectedTooManyChips = 71,
        RebuyRejectedMaxLimitAllowed = 72,
        RebuyRejectedTimeLimit = 73,
        RebuyRejectedCannotWhilePlaying = 74,
        AddOnRejectedAlreadyTookThisBreak = 75,
        ReEntryRejected = 76,

        TransferP2PDisabled = 80,
        TransferP2PLimitExceeding = 81,

        GiftError = 100,
        TdsWithdrawalRejectedBecauseMoneyInPlay = 110,

        EmailError = 200,
        NotFound = 201,
        UsernameRejected = 202,
        UsernameTooShort = 203,
        UsernameTooLong = 204,
        PasswordTooShort = 205,
        AccountNotVerfied = 206,
        PhoneNumberRequired = 207,
        PhoneNumberAlreadyInUse = 208,

        DepositRequestAmountTooSmall = 300,
        /// <summary>
        /// DepositRequestAmountTooBig is 303 but is declared before 301 and 302; the number, not
        /// the position, identifies each code.
        /// </summary>
        DepositRequestAmountTooBig = 303,
        WithdrawalInProgress = 301,
        DepositRequestRestricted = 302,

        WithdrawRequestAmountTooSmall = 310,
        WithdrawRequestAmountTooBig = 311,

        HandNumberNotDefined = 400,
        HandNumberNotFound = 401,
        HandNumberNotEnded = 402,
        HandNumberAccessDenied = 403,

        /// <summary>
        /// InsuficientFunds (1001) is a separate code from BuyChipsInsuficientFunds (22).
        /// </summary>
        InsuficientFunds =1001,
        InvalidParameters = 1002,

        BitcoinError = 8000,

        Unknown = 9999,
    }

    /// <summary>
    /// Requests are grouped by range: 1–5 session, 10–26 seat and hand actions, 100–127 lobby and
    /// tournament, 200–215 account, 300–399 money, 400–404 hands, 500 logging, 601–605 preferences,
    /// 1000 and up admin. Undefined 0 is the default.
    /// </summary>
    public enum ClientMsgType : int
    {
        Undefined = 0,

        Connect = 1,
        Disconnect = 2,
        Version = 3,
        Ping = 4,
        MemberProfile = 5,

        TakeSeat = 10,
        ChangeStatus = 11,
        BuyChips = 12,
        Bid = 13,
        Muck = 14,
        PayBBOnNextHand = 15,
        SetRunItTwice = 16,

        Chat = 20,

        TableSetWaiting = 21,

        SitoutOnNextBb = 22,

        PlayStatisticsReset = 23,

        TipUpgrade = 24,
        TipChange = 25,

        SetMakeDeal = 26,

        GetTables = 100,
        GetTableSummary = 101,
        GetTournamentSummary = 102,
        GetTableDetail = 103,
        JoinTable = 104,
        LeaveTable = 105,
        PrivateTablePassword = 106,
        JoinPlayNow = 107,
        TrainingGamePlay = 108,

        SetAutoReload = 110,
        SubscribeStatsPlayerOnline = 111,

        MTTView = 120,
        MTTRegister = 121,

        SetMTTAutoRebuy = 123,
        SetMTTAutoAddOn = 124,
        SubscribeLiveLobby = 125,
        SubscribeLiveLobbySelected = 126,

        RequestBlindSchedule = 127,

        /// <summary>
        /// The 200s are not declared in numeric order: 205 follows 201, and 214 and 215 sit among
        /// 207–213.
        /// </summary>
        AccountVerifyUsernameUnique = 200,
        AccountVerifyEmailUnique = 201,
        AccountVerifyPhoneUnique = 205,
        AccountVerifyGovernmentIdUnique = 214,
        AccountRequestSecurityCode = 202,
        AccountChangePassword = 203,
        ImageUpload = 204,
        AvatarUpload = 206,        
        AccountValidateReferralCode = 207,

        CheckPromoCode = 210,

        RequestPhoneCode = 211,
        SubmitPhoneCode = 212,
        AccountRequestEmailVerification = 213,
        AccountSetReferral = 215,

        RequestPlayMoney = 300,
        GiftUnlock = 310,
        DepositNetTeller = 320,
        DepositInitiate = 321,
        WithdrawalRequest = 322,
        WithdrawalCancel = 323,
        TDSTransferPreview = 330,
        TDSTransfer = 331,
        RequestTransactionHistory = 332,
        /// <summary>
        /// TransferMoney takes 399, the top of the money range, leaving 333–398 free.
        /// </summary>
        TransferMoney = 399,

        HandReplay = 400,
        HandReplay2 = 401,
        HandHistory = 402,
        HandStrength = 403,
        FindPlayer = 404,        

        LogError = 500,

        SetAutoMuck = 601,
        SetJumpToTable = 602,
        SetPlayerNotes = 603,
        AddExchangeRate = 604,
        RemoveExchangeRate = 605,

        Admin = 1000,
        AdminSetTableState = 1001,

    }

    /// <summary>
    /// Some replies reuse the number of the matching ClientMsgType request: DepositInitiate 321,
    /// TDSTransferPreview 330, TDSTransfer 331, HandReplay 400. Others add 1000 to it:
    /// SetMTTAutoRebuy 123 → 1123, RequestPhoneCode 211 → 1211, AccountSetReferral 215 → 1215. Many
    /// pairs follow neither rule; TipUpgrade 24, for example, answers with 1224.
    /// </summary>
    public enum ServerMsgType
    {
        Info = 0,
        
        GameStart = 1,

        [Obsolete("Use the Live lobby notification to determine the new status of the tournament")]        
        GameEnd = 2,

        HandStart = 3,
        GameStatusChanged = 4,
        HandStartWithPlayers = 5,
        HandStartPlayerBalances = 6,

        /// <summary>
        /// Value 7 is unassigned between HandStartPlayerBalances 6 and TimeBankStatus 8.
        /// </summary>
        TimeBankStatus = 8,
        TimeBankUsing = 9,

        Fold = 10,
        
        /// <summary>
        /// Each betting action has its own code in 11–18, with Fold just before them at 10.
        /// </summary>
        BidAnte = 11,
        BidSmallBlind = 12,
        BidBigBlind = 13,
        BidCheck = 14,
        BidBet = 15,
        BidCall = 16,
        BidRaise = 17,
        BidAllIn = 18,

        Dealer = 20,
        PlayerTurnChange = 21,
        SendCardHidden = 22,
        SendAllCardsToPlayer = 23,
        RevealCard = 24,
        /// <summary>
        /// MuckCard is 34, outside the 20–30 card run and just after WinnerSplit 33.
        /// </summary>
        MuckCard = 34,
        CardDiscard = 25,
        ReturnBackMoney = 26,
        MoveToPot = 27,
        RunningTwice = 28,
        CommunityCards = 29,
        PotResult = 30,
        WinnerByFold = 31,
        WinnerByStrongestHand = 32,
        WinnerSplit = 33,

        SkipNextHand = 39,

        AskShowCard = 40,

        PlayerBuyChips = 42,
        PlayerLeave = 43,
        PlayerStatus = 44, // player sitout, ready, etc..
        PlayerTakeSeat = 46,
        PlayerSetRunItTwice = 47,
        PrivateTablePasswordResponse = 48,
        TournamentCanceled = 50,
        TournamentEndResult = 51, // when a tournament ends
        BlindLevel = 52,
        GamePause = 53,

        VariantChanged = 54,
        LimitChanged = 55,

        MTTTableAssigned = 56,
        FinalTableWaiting = 57,
        FinalTable = 58,
        AskPlayerRebuy = 59,
        PlayerDoNotRebuy = 60,
        AskPlayerAddOn = 61,
        DealerTipStatus = 62,
        AskMakeDeal = 63,
        AskPlayerReEntry = 64,

        HandType = 70,

        PotSplitted = 80,
        

        EndOfHand = 81,

        PlayerPlayStatistic = 100,
        ExchangeRate = 101,

        DepositInitiateResponse = 321,
        
        TDSTransferPreviewResponse = 330,
        TDSTransferResponse = 331,
        
        HandReplay = 400,
        LastHandPlayed = 401,


        PRIORITY_MESSAGE = 1000, // messages received in this range must be show to the user
        /// <summary>
        /// Every member declared after PRIORITY_MESSAGE has a value above 1000, including
        /// ConnectResponse, Error and the Info codes.
        /// </summary>
        Chat = 1001,
        StatsPlayerOnline = 1002,
        PlayerBalance = 1003,
        Reinstall = 1004,

        PlayerWaiting = 1047,

        [Obsolete("Use live lobby notification to know the status of the tournament")]
        MTTStarting = 1070,
        [Obsolete("Use live lobby notification to know the status of the tournament")]
        MTTBlindChanged = 1071,


        /// <summary>
        /// ConnectResponse is 2001, far from the 1100s account replies declared next to it.
        /// </summary>
        ConnectResponse = 2001,
        AccountCreateResponse = 1100,
        AccountUsernameUniqueResponse = 1101,
        AccountEmailUniqueResponse = 1102,
        AccountPhoneUniqueResponse = 1108,
        /// <summary>
        /// AccountGovernmentIdUniqueResponse is 1010, not in the 1100 block with the other
        /// uniqueness replies.
        /// </summary>
        AccountGovernmentIdUniqueResponse = 1010,
        AccountValidateReferralCodeResponse = 1109,
        AccountSecurityCodeVerified = 1103,
        AccountPasswordChangeResponse = 1104,
        AccountUpdateResponse = 1105,

        CheckPromoCodeResponse = 1106,

        AccountRequestSecurityCodeResponse = 1107,

        SetMTTAutoRebuyReponse = 1123,
        SetMTTAutoAddOnReponse = 1124,
        ImageUploadResponse = 1125,

        RequestPhoneCodeResponse = 1211,
        SubmitPhoneCodeResponse = 1212,
        AccountRequestEmailVerificationResponse = 1213,
        AccountSetReferralResponse = 1215,

        TipUpgradeResponse = 1224,
        TipChangeResponse = 1225,

        TransferMoneyResponse = 1250,

        RequestWithdrawalResponse = 1260,

        /// <summary>
        /// Here Error is the message code 1300; it is a different thing from the Error enum above.
        /// </summary>
        Error = 1300,

        AdminMsg = 1400,
        AdminShuttingDown = 1401,
        Debug = 1402,
        /// <summary>
        /// MessageInfo has no explicit value, so it takes Debug + 1 = 1403; a member inserted
        /// between the two would change that number.
        /// </summary>
        MessageInfo,

        /// <summary>
        /// Pong is 1502 and TournamentAddChipsResult is 1501, declared in the opposite order.
        /// </summary>
        Pong = 1502,

        TournamentAddChipsResult = 1501,

        /// <summary>
        /// The Info codes 9900–9903 are the highest values in this enum.
        /// </summary>
        InfoTable = 9900,
        InfoTournament = 9901,
        InfoPlayer = 9902,
        InfoCurrency = 9903,
    }

    /// <summary>
    /// Here RegistrationOpen is 0, but in TournamentStatus2 it is 2, so casting a number from one
    /// enum to the other gives a different status.
    /// </summary>
    [Obsolete("use TournamentStatus2")]
    public enum TournamentStatus
    {
        RegistrationOpen = 0,
        Running = 1,
        Completed = 2,
        Canceled = 3,
    }

    /// <summary>
    /// Values are implicit: Hidden 0, Announced 1, RegistrationOpen 2, RunningWithLateRegistration
    /// 3, RunningRegistrationClosed 4, Completed 5, Canceled 6. Adding a member anywhere but the
    /// end renumbers everything after it.
    /// </summary>
    public enum TournamentStatus2
    {
        Hidden,
        Announced,
        RegistrationOpen,
        RunningWithLateRegistration,
        RunningRegistrationClosed,
        Completed,
        Canceled
    }

    /// <summary>
    /// NoLimit follows Undefined = 0, so it is 1. Together with PotLimit 2 and FixedLimit 4, these
    /// equal the LimitNo, LimitPot and LimitFixed bits of RefreshTableOption.
    /// </summary>
    public enum LimitType
    {
        Undefined,
        NoLimit,
        FixedLimit = 4,
        PotLimit = 2,
    }

    /// <summary>
    /// The streets run from PreFlop 2 to Showdown 6 in the order a hand is played, so a larger
    /// value means a later street; SeventhStreet is 8.
    /// </summary>
    public enum GameStatus
    {
        Undefined = 0,
        WaitingPlayers = 1,

        PreFlop = 2,
        Flop = 3,
        Turn = 4,
        River = 5,
        Showdown = 6,

        NoUsed = 7,

        SeventhStreet = 8, // river showed to all players
    }
    /// <summary>
    /// Table size N gets bit 1 &lt;&lt; (N - 2): Seats2 is 1 and Seats10 is 256. A set of sizes is
    /// an OR, e.g. Seats6 | Seats9 = 16 | 128 = 144. SeatsAll is 0, and Enum.HasFlag reports a zero
    /// flag as present in every value.
    /// </summary>
    [Flags]
    public enum NumberOfSeats
    {
        Seats2 = 1,
        Seats3 = 2,
        Seats4 = 4,
        Seats5 = 8,
        Seats6 = 16,
        Seats7 = 32,
        Seats8 = 64,
        Seats9 = 128,
        Seats10 = 256,
        SeatsAll = 0,
    }
    /// <summary>
    /// Each account kind is a single bit (1, 2, 4, 8, 32, 512), so several can be selected with OR;
    /// 16, 64, 128 and 256 are unassigned.
    /// </summary>
    [Flags]
    public enum AccountType
    {
        CashAvailable = 1,
        CashOnTable = 2,
        CashOnHold = 4,
        CashIncome = 8,

        Ticket = 32,

        PointsToUnlock = 512,
    }

    /// <summary>
    /// Values are implicit, from Undefined = 0 to LookingForTable = 8, so member order is part of the
    /// protocol.
    /// </summary>
    public enum PlayerStatus : int
    {
        /// <summary>
        /// Counting from 0: Ready 1, Sitout 2, Disconnected 3, SitoutNextHand 4, LeftNextHand 5,
        /// Cashier 6, LeaveSeat 7.
        /// </summary>
        Undefined,
        Ready,
        Sitout,
        Disconnected,
        SitoutNextHand,
        LeftNextHand,
        Cashier,
        LeaveSeat,
        /// <summary>
        /// Asks the server for a seat at another table (the bots).
        /// </summary>
        LookingForTable,
    }

    /// <summary>
    /// Values rise with standard poker hand rank, from High 1 to StraightFlush 9, so a larger value
    /// is a stronger category. Hidden 0 comes below all of them and is also the default.
    /// </summary>
    public enum HandType : int
    {
        Hidden = 0,
        High = 1,
        Pair = 2,
        TwoPair = 3,
        Tripple = 4,
        Straight = 5,
        Flush = 6,
        FullHouse = 7,
        FourOfaKind = 8,
        StraightFlush = 9,
    }

    /// <summary>
    /// Unknown is 0, the value of an unset Platform; Bot takes 8, after Mac 7.
    /// </summary>
    public enum Platform : int
    {
        Unknown = 0,

        Windows = 1,

        Html = 2,

        Android = 3,

        iOs = 4,

        Api = 5,

        Admin = 6,

        Mac = 7,
        
        Bot = 8
    }
    /// <summary>
    /// Unverified is 0, so an unset MemberStatus reads as Unverified.
    /// </summary>
    public enum MemberStatus
    {
        Unverified = 0,
        Pending = 1,
        Verified = 2,
    }
    /// <summary>
    /// Verified is 3 but not the highest value: Duplicated 4 follows it, so a test like "status
    /// &gt;= Verified" would also accept Duplicated.
    /// </summary>
    public enum PhoneStatus
    {
        Unverified = 0,
        Rejected = 1,
        Locked = 2,
        Verified = 3,
        Duplicated = 4,
    }

    /// <summary>
    /// Unknown is 0; the real gift kinds are 1–5.
    /// </summary>
    public enum GiftType
    {
        Unknown = 0,

        SignupBonus = 1,
        DepositBonus = 2,
        RakeBack = 3,
        ReferAFriendRegister = 4,
        ReferAFriendReferrer = 5,
    }

    public enum GiftProviderType
    {
        ChainOfReferer = 0,
        Skin = 1,
    }

    /// <summary>
    /// Grouped by tens: 1–5 cash movement, 10s bets and wins, 20s rake and tips, 30s chip buys and
    /// sells, 40–54 tournament money, 60s gifts, promo codes and tickets, 70s payouts, 80s TDS
    /// transfers, 100 rounding.
    /// </summary>
    public enum TransactionLineType
    {        
        Undefined = 0,
        
        Deposit = 1,
        Withdraw = 2,
        /// <summary>
        /// WithdrawCanceled is 4 and Transfer is 3, so declaration order does not follow the
        /// numbers here.
        /// </summary>
        WithdrawCanceled = 4,
        Transfer = 3,        
        TransferFrom = 5,

        Bet = 10,
        Won = 11,

        Rake = 20,
        RakeExpense = 21,
        RakePoints = 22,
        Tip = 23,        

        BuyChips = 30,
        BuyChipsReload = 31,
        BuyChipsReloadAuto = 32,
        SellChips = 35,

        SellChipsRecovery = 36,

        TournamentEntryFee = 40,
        TournamentEntryFeeRefund = 41,
        TournamentEntryFeeRefundCancel = 42,
        TournamentEntryFeeRefundReboot = 43,
        TournamentWinner = 45,
        TournamentHouseFee = 46,
        TournamentHouseFeeExpense = 47,
        TournamentHouseFeePoints = 48,
        [Obsolete("Use Rounding")]
        TournamentOther = 49,

        TournamentFreeRoll = 50,
        TournamentGuaranteed = 51,
        TournamentSatellite = 54,

        /// <summary>
        /// TournamentRebuy 52 and TournamentAddon 53 are declared after TournamentSatellite 54.
        /// </summary>
        TournamentRebuy = 52,
        TournamentAddon = 53,

        GiftSignupBonus = 60,
        GiftDepositBonus = 61,
        GiftReferAFriendRegister = 62,
        GiftRakeBackBonus = 63,
        GiftReferAFriendReferrer = 64,
        GiftOther = 69,

        PromoCode = 65,
        Ticket = 66,

        IncomePayout = 70,
        Rakeback = 71,

        TDSTransfer = 80,
        TDSTransferRetain = 81,
        
        Rounding = 100,
    }


    /// <summary>
    /// All lobby filters fit in one int: limits 1–4, stakes 16–128, visibility 256–2048, table
    /// types 4096–32768 plus 262144, speeds 65536–131072, variants 1048576–134217728, and
    /// FreerollOnly 268435456. For example, a no-limit Hold'em ring filter is LimitNo | TypeRing |
    /// VariantHoldem = 1 + 4096 + 1048576 = 1052673.
    /// </summary>
    [Flags]    
    public enum RefreshTableOption
    {        
        LimitNo = 1,
        LimitPot = 2,
        LimitFixed = 4,

        /// <summary>
        /// LimitAny = 1 | 2 | 4 = 7, and StakeAny below is 16 | 32 | 64 | 128 = 240.
        /// </summary>
        LimitAny = LimitNo | LimitPot | LimitFixed,

        StakeMicro = 16,
        StakeLow = 32,
        StakeMed = 64,
        StakeHigh= 128,

        StakeAny = StakeMicro | StakeLow | StakeMed | StakeHigh,

        HideFull = 256,
        HideEmpty = 512,
        ShowPrivate = 1024,
        ShowOnlyWithTip = 2048,

        TypeRing = 4096,
        TypeSitnGo = 8192,
        TypeTournament = 16384,
        TypePlayNow = 32768,
        /// <summary>
        /// TypeSpinNGo is bit 18, above the two speed bits, so the table-type bits are not
        /// contiguous.
        /// </summary>
        TypeSpinNGo = 262144,

        SpeedNormal = 65536,
        SpeedFast = 131072,
        /// <summary>
        /// SpeedAny = 65536 | 131072 = 196608.
        /// </summary>
        SpeedAny = SpeedNormal | SpeedFast,


        VariantHoldem = 1048576,
        VariantOmaha = 2097152,
        Variant7Stud = 4194304,
        VariantOmaha5 = 8388608,

        VariantMixTable = 16777216,
        VariantOmahaHiLow = 33554432,
        VariantOmaha5HiLow = 67108864,
        VariantTriOmaha = 134217728,

        /// <summary>
        /// VariantAny covers bits 20–27, which sum to 268435456 − 1048576 = 267386880.
        /// </summary>
        VariantAny = VariantHoldem | VariantOmaha | Variant7Stud | VariantOmaha5 | VariantMixTable | VariantOmahaHiLow | VariantOmaha5HiLow | VariantTriOmaha,

        /// <summary>
        /// FreerollOnly is bit 28, outside VariantAny, so selecting every variant does not turn it
        /// on.
        /// </summary>
        FreerollOnly = 268435456,
    };

    /// <summary>
    /// Off is 0, and the other triggers follow implicitly: OutOfChips 1 through UnderTableMax 4.
    /// </summary>
    public enum AutoRebuyTrigger
    {
        Off = 0,
        OutOfChips,
        UnderTableMin,
        UnderTableDefault,
        UnderTableMax,
    }

    /// <summary>
    /// TableMinimum is 0, so default(AutoRebuyAddChipsTo) is the table minimum.
    /// </summary>
    public enum AutoRebuyAddChipsTo
    {
        TableMinimum,
        TableDefault,
        TableMaximum,
    }

    /// <summary>
    /// Payload kinds are numbered 0–34, with 2, 6 and 7 unassigned; Generic 0 is the default.
    /// </summary>
    public enum CustomMessageType
    {        
        Generic = 0,

        ServerMsg = 1,
        MemberProfile = 3,
        
        TableSummaries = 4,
        TableSummary = 5,

        SitNGoSummaries = 8,
        TournamentsSummaries = 9,
        TournamentSummary = 10,

        Gifts = 11,

        Settings = 12,

        TransactionsHistory = 13,

        TournamentInformation = 14,

        HandReplayData = 15,

        HandHistory = 16,

        LiveLobbyRing = 17,
        LiveLobbyRingSelected = 18,
        LiveLobbyTournament = 19,

        BlindInformation = 20,

        Tickets = 21,

        PlayerLevelStatus = 22,

        HandStrengthResponse = 23,
        AvatarUploadResponse = 24,
        FindPlayerResult = 25,

        MemberPreference = 26,

        Warning = 27,

        CurrenciesInfo = 28,

        GiftUnlocked = 29,
        ExchangeRate = 30,

        TournamentSummaryUpdated = 31,

        PlayerTrustLevel = 32,

        DepositCompleted = 33,
        WithdrawalCompleted = 34,
    }
    /// <summary>
    /// A payload reports its kind through Type, which takes one of the CustomMessageType values.
    /// </summary>
    public interface ICustomMessage
    {
        CustomMessageType Type { get; }
    }

    /// <summary>
    /// This enum is not marked [Flags]. TexasHoldEm is 0 and All is -1 (every bit set in two's
    /// complement), so an OR of members cannot express TexasHoldEm, even though the other values
    /// are powers of two.
    /// </summary>
    public enum VariantType
    {
        All = -1,

        TexasHoldEm = 0,
        Omaha = 1,
        Omaha5 = 2,

        SevenStud = 4,
        TriOmaha = 8,

        MixTable = 256,
    }

    /// <summary>
    /// Each key's value spells its own name. A lookup matches the string, so renaming a field
    /// changes nothing, but editing a string changes the key.
    /// </summary>
    public static class SettingsTag
    {
        public const string Currencies = "Currencies";
        
        public const string PlayMoneyGiven = "PlayMoneyGiven";

        public const string PointExchangeRatePoints = "PointExchangeRatePoints";
        public const string PointExchangeRateValue = "PointExchangeRateValue";

        public const string Banner1 = "Banner1";
        public const string Banner2 = "Banner2";

        public const string AddText = "AddText";
        public const string AddLink = "AddLink";
        public const string AddTextTournaments = "AddTextTournaments";

        public const string Welcome = "Welcome";

        public const string EmailTemplates = "EmailTemplates";

        public const string PopupTitle = "PopupTitle";
        public const string PopupBannerUrl = "PopupBannerUrl";
        public const string PopupDescription = "PopupDescription";
        public const string PopupIdTournament = "PopupIdTournament";
        public const string PopupExpiration = "PopupExpiration";

        public const string TimeToPlayFast = "TimeToPlayFast";
        public const string TimeToPlayNormal = "TimeToPlayNormal";

    }

    /// <summary>
    /// Table kinds are single bits from 1 to 64 and can be ORed to match several kinds; Undefined
    /// is 0.
    /// </summary>
    [Flags]
    public enum TableType
    {
        Undefined = 0,

        Ring = 1,
        SitnGo = 2,
        Tournament = 4,
        PlayNow = 8,
        SpinnGo = 16,
        /// <summary>
        /// Play-money tables where the bots practise and rebuy at will; a tutorial table can be
        /// joined even when full.
        /// </summary>
        Training = 32,
        Tutorial = 64,
    }

    /// <summary>
    /// Suits are numbered 0–3 in the order Heart, Diamond, Club, Spade.
    /// </summary>
    public enum CardSuit : int
    {
        Heart = 0,
        Diamond = 1,
        Club = 2,
        Spade = 3,
    }

    /// <summary>
    /// The options are bits 1, 4, 8 and 16 and combine with OR; 2 is unassigned, and None (0)
    /// selects no option.
    /// </summary>
    [Flags]
    public enum FormatingMode
    {
        None = 0,

        SkipDecimalIfZero = 0b1,

        DisplayZero = 0b100,
        Pad = 0b1000,
        DoNotDisplayFraction = 0b10000,
    }

    [Obsolete]
    public enum GatewayName
    {
        Undefined = 0,
        PayUMoney = 1,
        Bank = 2,
        Webmoney = 3,
        Bitcoin = 4,
        Mehrpal = 5,
        GoCashFree = 6,
        SpectroCoin = 7,
        Skrill = 8,
        Payostar = 9,
        Manual = 10,
        Coinbase = 11,
        Ethereum = 12,
        CPC = 13,
        AstroPay = 14,
        GooglePay = 15,
        AppleyPay = 16,
        CoinGate = 17,
        Discord = 18,
        XGCS = 19,
        RazorPay = 20,
        PerfectMoney = 21,
        PerfectMoneyVoucher = 22,
        Zipett = 23,
        IranianDirectPay = 24,
    }

    /// <summary>
    /// Holds chip rates against USD and EUR as decimals. ChipCurrencyDisplayAs is a nullable
    /// Currency, so an implementer can leave the display currency unset.
    /// </summary>
    public interface IChipCurrencyConversion
    {
        decimal ChipExchangeRateUsd { get; set; }
        decimal ChipExchangeRateEur { get; set; }

        Currency? ChipCurrencyDisplayAs { get; set; }
    }
}

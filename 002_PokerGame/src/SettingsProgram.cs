/*
 * Holds process-wide configuration as mutable static fields: the server connection target, site
 * links, and defaults for table visuals, sounds, prompts, currency and feature switches that other
 * code reads directly. These are starting values that can be reassigned at run time. Where code
 * such as SoundPlay combines them with a user setting through ??, the user's own setting takes
 * precedence. Static field initializers run in declaration order, and several fields here rely on
 * that.
 */
using System.Collections.Generic;
using PokerGameServer;

namespace PokerGame
{
    public static class SettingsProgram
    {
        #region Program Server parameter

        public static string Name = "";

        private static string DemoServer = "testgame.cardroom.example";

        private static string LocalHostServer = "localhost";

        public static int Port = 14444;

        public static string DemoUrl;
        /// <summary>
        /// Initialized from DemoServer, which must stay declared above this field, or ServerIP
        /// would start as null.
        /// </summary>
        public static string ServerIP = DemoServer;

        public static string WebSite;

        public static string WebSiteTermsAndCondition;

        public static string Email;

        public const string ThemeAssemblyName = "Theme";

        /// <summary>
        /// True only when ServerIP exactly equals the demo host or localhost; string == is an
        /// ordinal, case-sensitive comparison.
        /// </summary>
        public static bool IsDemoServer { get { return ServerIP == DemoServer || ServerIP == LocalHostServer; } }

        #endregion

        #region Program settings

        public static string PointsName = "Points";

        public static string GameLanguage = "en";

        public static string Referal = "";

        public static HashSet<string> DepositGateways = new HashSet<string>();
        public static HashSet<string> WithdrawalGateways = new HashSet<string>();

        public static bool CanChangeTableShape = true;

        public static bool CanChangeTableBackground = true;

        /// <summary>
        /// Relative resource paths whose order matters, because DefaultBackground picks its entry
        /// by position.
        /// </summary>
        public static string[] TableBackgroundsFileName = { "TablesBackgrounds/landscape-2.jpg", "TablesBackgrounds/landscape-3.jpg", "TablesBackgrounds/landscape-4.jpg", "TablesBackgrounds/landscape-5.jpg", "TablesBackgrounds/landscape-6.jpg", "TablesBackgrounds/landscape-7.jpg", "TablesBackgrounds/landscape-8.jpg" };

        public static string[] TableBackgroundsDescriptions = { "", "", "", "", "", "", "", "" };

        public static string[] TableImagesFileName = { "Tables/table-1.png", "Tables/table-2.png", "Tables/table-3.png", "Tables/table-4.png", "Tables/table-5.png", "Tables/table-6.png", "Tables/table-7.png", "Tables/table-8.png",
                                                      "Tables/table-9.png",  "Tables/table-10.png", "Tables/table-11.png", "Tables/table-12.png", "Tables/table-13.png", "Tables/table-14.png", "Tables/table-15.png", "Tables/table-16.png", "Tables/table-17.png",
                                                      "Tables/table-18.png", "Tables/table-19.png", "Tables/table-20.png", "Tables/table-21.png", "Tables/table-22.png", "Tables/table-23.png", "Tables/table-24.png", "Tables/table-25.png",
                                                      "Tables/table-26.png", "Tables/table-27.png", "Tables/table-28.png", "Tables/table-29.png", "Tables/table-30.png", "Tables/table-31.png", "Tables/table-32.png", "Tables/table-33.png"    };

        public static string[] TableImagesDescriptions = { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        /// <summary>
        /// Index 4 selects landscape-6.jpg. The array must be declared above this line, or this
        /// initializer reads null and type initialization fails.
        /// </summary>
        public static string DefaultBackground = TableBackgroundsFileName[4];

        /// <summary>
        /// Takes the last entry, table-33.png, so appending images to the array changes the default
        /// table.
        /// </summary>
        public static string DefaultTable = TableImagesFileName[TableImagesFileName.Length - 1];

        public static bool IsRacetrackTableDefault = true;

        public static bool ShowLogoOnTable = true;

        public static bool CanChangeCardTheme = true;

        public static bool CanChangeCardBack = true;

        public static int DefaultCardTheme = 1;

        public static int DefaultCardBack = 1;

        public static bool AlwaysDisplayReferalCode = false;

        public static bool ReferalCodeRequired = false;

        public static bool ChatAlwaysVisible = true;

        public static bool AutoMuckDefault = true;

        public static bool DisableBiddingHotkeys = false;

        public static bool HideFoldedCardsDefault = true;

        public static bool MuteAllSounds = false;

        public static bool MuteApplauseSoundDefault = false;

        public static bool MuteWinningSoundDefault = false;

        /// <summary>
        /// Used by SoundPlay when the user has no bidding-voice setting: true plays the plain
        /// action sound instead of the spoken one.
        /// </summary>
        public static bool MuteBiddingVoiceSoundDefault = true;

        public static bool ShowWinningAnimation = true;

        public static bool ShowWinningLabel = true;

        public static bool AnimatedAmount = true;

        public static bool AskConfirmationBeforeAllIn = false;

        public static bool AskConfirmationBeforeTableClosing = true;

        public static bool AskConfirmationBeforeAppClosing = true;

        public static bool RunItTwice = true;

        public static int DefaultAutoRebuyTrigger = 0;

        public static int DefaultAddChipsTo = 2;

        public static bool IsAddChipsTextContent = false;

        public static bool IsGoToLobbyTextContent = false;

        public static bool AlwaysShowEmptySeats = false;

        public static bool AlwaysShowSitOutNextHand = false;

        public static bool StartLobbyMaximized = false;

        public static Currency FiatCurrency = Currency.PlayMoney;

        public static Currency ChipCurrencyDisplayAs = Currency.USD;

        public static bool DisableAccountManagement = true;

        public static bool DisableCashier = true;

        public static bool DisableBuiltInAvatar = false;

        public static bool EnableAvatarCustom = false;

        public static bool ShowDefaultAvatar = false;

        public static bool BotMode = false;

        public static bool ShowHandStrenght = true;

        public static bool DisplayPotWithRakeIncluded = true;

        public static int ChipMode = 2;

        public static int YourTurnCardsDisplayMode = 1;
     

        public static bool IsTip2StripAvailable = false;

        public static bool IsAnimatedDealerAvailable = false;

        public static bool PasswordProtectedTransferP2P = false;

        public static bool DisableCancelWithdrawalAction = false;
        #endregion
    }
}

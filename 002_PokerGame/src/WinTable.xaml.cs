/*
 * Shows one poker table in a window and keeps it in step with a Table object. Setting the Table
 * property calls InitContext, which subscribes to the table's messages, binds the ten seat, bet
 * and dealer-spot controls, and lays them out for an oval or racetrack shape. Table messages are
 * queued onto the window's dispatcher and routed by type in Table_OnTableMsg to animations
 * (dealing, folding, bets sliding into pots, pots sliding to winners), sounds and popups. An Info
 * message redraws the whole table through ProcessTableInfo. In replay mode a local Table replaces
 * the live one, and recorded events are stepped through the same drawing code. The window also
 * sends player actions to the server, saves its size and state, and holds its aspect ratio through
 * a window-message hook while the user resizes.
 */
using CustomChromeLibrary;
using PokerGame.Common;
using PokerGame.Converters;
using PokerGame.uc;
using PokerGameServer;
using PokerGameServer.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace PokerGame
{
    public partial class WinTable : CustomChromeWindow, IWinTable, INotifyPropertyChanged
    {
        #region Parameters

        /// <summary>
        /// Horizontal anchor for pot controls. ProcessTableInfo and UpdatePotsValue place each pot
        /// a multiple of DistanceBetweenPots away from it, and MoveBidToPot slides every bid toward
        /// this X.
        /// </summary>
        private const double PotLeft = 300;
        /// <summary>
        /// Vertical position shared by all pots and by the bid-to-pot animation.
        /// SetBackgroudAndPlaceObject sets it to 255 on a racetrack table and 235 on an oval one;
        /// this starting value holds only until the first layout.
        /// </summary>
        private double _potTop = 245;
        private const int DistanceBetweenPots = 100;

        private readonly List<Point> _cardsDestinationFirstCard = new List<Point>();
        private readonly List<Point> _cardsDestinationSecondCard = new List<Point>();
        /// <summary>
        /// Folded-card images that ProcessFoldMessage put on canvasTable. They are kept so
        /// RemoveFoldedCards can take them off the canvas, and so the settings handler can show or
        /// hide them when the hide-folded-cards option changes.
        /// </summary>
        private readonly List<Image> _foldedCardOnTable = new List<Image>();
        private Point _dealerPos;
        /// <summary>
        /// Seat controls indexed by screen position 0 to 9, filled once by InitContext in the
        /// ucPlayer0..ucPlayer9 order. Every lookup through Table.GetPositionFromRank indexes into
        /// this list, so the order must match the XAML names.
        /// </summary>
        private readonly List<ucPlayer> _playersUi = new List<ucPlayer>();
        /// <summary>
        /// Bet-amount controls, indexed by screen position exactly like _playersUi; each one also
        /// carries its own index as SeatIndex, which MoveBidToPot reads back.
        /// </summary>
        private readonly List<ucAmount> _bidsUi = new List<ucAmount>();
        /// <summary>
        /// Dealer-button spot images, one per screen position. AnimationDealerButton reads their
        /// canvas coordinates as targets for the moving imgDealer button.
        /// </summary>
        private readonly List<Image> _dealerUi = new List<Image>();
        /// <summary>
        /// Counter of hidden cards dealt in the current hand. HandStart resets it to 0, and each
        /// SendCardHidden gives the receiving player the next value in p.Index.
        /// </summary>
        private int _playerIndex;

        /// <summary>
        /// Pot controls created by CreatePot and reused from hand to hand; they are hidden by
        /// RemoveArtifacts but never taken out of the list. The leading entries follow
        /// Info.PotsDetails by index, and the split-pot controls made in ProcessPotResult are
        /// appended after them.
        /// </summary>
        private readonly List<ucAmount> _potsUi = new List<ucAmount>();

        /// <summary>
        /// True while the constructor sets up controls, so chkRunItTwice_Checked and
        /// Window_StateChanged ignore the changes that setup makes and send or save nothing.
        /// </summary>
        private readonly bool _isBinding = true;
        /// <summary>
        /// Width divided by height, taken in Window_SourceInitialized before the saved size is
        /// applied; WindowProc uses it to keep that proportion during resizes.
        /// </summary>
        private double _aspectRatio;
        /// <summary>
        /// Armed by a single press on the header while maximized. The next mouse move then restores
        /// the window under the cursor and starts a drag, and releasing the button disarms it.
        /// </summary>
        private bool _mRestoreIfMove = false;
        /// <summary>
        /// Which side follows the other during a resize. It is null between resizes, fixed by the
        /// first WINDOWPOSCHANGING of a drag (true: height follows width), and cleared again at
        /// EXITSIZEMOVE.
        /// </summary>
        private bool? _adjustingHeight = null;

        /// <summary>
        /// Set by Window_Closing when closing goes ahead; RequestClose returns it so callers learn
        /// whether the user agreed to close.
        /// </summary>
        private bool _isClose;
        /// <summary>
        /// Skips the closing confirmation. It is set when this player is moved to another
        /// tournament table, and by Window_Closing itself when no seat is taken or the table is a
        /// tournament.
        /// </summary>
        private bool _forceClose;
        /// <summary>
        /// Preferred seat for this table size as read at InitContext. The settings handler compares
        /// it with the current setting and redraws the table when they differ.
        /// </summary>
        private int? _preferedSeatAtLoading = null;
        /// <summary>
        /// Table shape as it was last laid out; the settings handler redraws the table when
        /// Table.IsRaceTrack no longer matches it.
        /// </summary>
        private bool _templateRacetrackAtLoading;
        /// <summary>
        /// True while the rebuy button shows the "next hand" wording set on
        /// TournamentAddChipsResult. CheckVisibilityOfRebuy restores the plain wording and clears
        /// it.
        /// </summary>
        private bool _rebuyOnNextHand;

        private Table _table;
        /// <summary>
        /// My winnings from pots with more than one player since HandStart. After the applause
        /// plays it is set to int.MinValue, so further wins in the same hand stay below the
        /// threshold and the sound plays at most once per hand.
        /// </summary>
        private long _amountWonThisRound;
        /// <summary>
        /// Latest pause popup built by ShowPause, or null before the first one. HandStart hides it,
        /// and buy-chip and no-rebuy messages update its list of waiting names.
        /// </summary>
        private ucGamePause _ucPause;
        /// <summary>
        /// Shared blink storyboard from the application resources. It is begun on cmdImBack when
        /// this player sits out and stopped when the player comes back or leaves.
        /// </summary>
        private readonly Storyboard _blinkAnimation = Application.Current.Resources["BlinkAnimation"] as Storyboard;

        #endregion

        /// <summary>
        /// Sets up the window before any Table is assigned, so the code here must not read Table
        /// except through null-safe access.
        /// </summary>
        public WinTable()
        {
            InitializeComponent();
            // The window is its own binding source, which is why it implements
            // INotifyPropertyChanged for the statistics, dealer image and tip price properties.
            DataContext = this; //For Binding

            // While _isBinding is true, the checkbox and window-state handlers ignore what the
            // next calls change; it is cleared once setup is done.
            _isBinding = true;
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Translate();
            }
            // Runs after Translate so that buttons switched to text content get captions, while
            // their tooltips from Translate stay.
            ModifyTableButtons();
            // No Table is assigned yet, so this only hides the run-it-twice checkbox; it is called
            // again once table state arrives.
            SetCheckBoxRunItTwice();
            _isBinding = false;

            // The strip-dealer image appears only when the program settings enable that tip
            // feature; the same flag gates btnTip2Strip in PlayerStatusChange.
            Util.SetVisible(imgStripDealer, SettingsProgram.IsTip2StripAvailable);

            ((MoneyConverter)this.Resources["MoneyConverter"]).Currency = SettingsProgram.ChipCurrencyDisplayAs;

            // With hand logging on, the table is dimmed on a black background and the logo hidden.
            // The same flag elsewhere makes animations instant and skips the dealer image and the
            // winning animation.
            if (HandLogger.EnableHandLogging)
            {
                this.MainGrid.Background = Brushes.Black;
                this.imgBackground.Visibility = Visibility.Hidden;
                this.imgTable.Opacity = 0.2;
                this.Logo.Opacity = 0;
            }
        }

        /// <summary>
        /// Fills the localized tooltips and captions from Dic by key; the constructor skips it in
        /// the designer.
        /// </summary>
        private void Translate()
        {
            headerDealer.ToolTip = Dic.Get("TableDealer");
            headerChat.ToolTip = Dic.Get("TableChat");
            headerReplayer.ToolTip = Dic.Get("TabHandHistoryReplayer");
            headerTournament.ToolTip = Dic.Get("GlobalTournament");
            headerPlayerStats.ToolTip = Dic.Get("TabPlayerStats");

            cmdPayBB.Content = Dic.Get("TablePostBB");
            lblPostBB.Text = Dic.Get("TablePostBBInfo");
            cbSitOutNextBB.Content = Dic.Get("TableSitoutNextBB");
            cmdWait.Content = Dic.Get("TableWaitingJoinAction");
            cmdWaitStop.Content = Dic.Get("TableWaitingLeaveAction");
            btnExpandChat.ToolTip = Dic.Get("GlobalExpand");
            btnCollapseChat.ToolTip = Dic.Get("GlobalCollapse");

            cbSitOutNextHand.Content = Dic.Get("ButtonSitOutNextHand");
            cmdImBack.Content = Dic.Get("ButtonIMBack");
            cmdRebuy.ToolTip = Dic.Get("GlobalRebuy");
            cmdReload.ToolTip = Dic.Get("ButtonReload");
            cmdLobby.ToolTip = Dic.Get("TableGoToLobby");
            cmdTileTables.ToolTip = Dic.Get("TablesTile");
            cmdOptions.ToolTip = Dic.Get("TableOptions");
            cmdLeaveSeat.ToolTip = Dic.Get("ButtonLeaveSeat");
            cmdLeaveTable.ToolTip = Dic.Get("ButtonLeaveTable");
            chkRunItTwice.Content = Dic.Get("OptionRunItTwice") + " (" + Dic.Get("OptionOnThisTable") + ")";

            lblHandReplayer.Text = Dic.Get("Replayer");
            tbHand.Text = Dic.Get("ButtonReplayHand");

            btnPrevReplay.ToolTip = Dic.Get("ReplayerPrevReplay");
            btnRestart.ToolTip = Dic.Get("ReplayerRestart");
            btnPlay.ToolTip = Dic.Get("ReplayerPlay");
            btnPause.ToolTip = Dic.Get("ReplayerPause");
            btnNextAction.ToolTip = Dic.Get("ReplayerNext");
            btnNextReplay.ToolTip = Dic.Get("ReplayerNextReplay");

            btnTip2Strip.Content = Dic.Get("Tip2Strip");
        }

        /// <summary>
        /// When the program settings ask for text labels, these buttons lose their icon style and
        /// take the application's default Button style with localized text.
        /// </summary>
        private void ModifyTableButtons()
        {
            if (SettingsProgram.IsAddChipsTextContent)
            {
                cmdRebuy.Style = Application.Current.FindResource(typeof(Button)) as Style;
                cmdRebuy.Content = Dic.Get("GlobalRebuy");
                cmdReload.Style = Application.Current.FindResource(typeof(Button)) as Style;
                cmdReload.Content = Dic.Get("ButtonReload");
            }
            if (SettingsProgram.IsGoToLobbyTextContent)
            {
                cmdLobby.Style = Application.Current.FindResource(typeof(Button)) as Style;
                cmdLobby.Content = Dic.Get("TableGoToLobby");
            }
        }

        /// <summary>
        /// Shows the run-it-twice checkbox only to a seated player at a non-tournament table and
        /// copies that player's RunItTwice value into it. The Checked handler is detached while
        /// IsChecked is set, so syncing from server state does not send a SetRunItTwice message
        /// back.
        /// </summary>
        private void SetCheckBoxRunItTwice()
        {
            // Before a Table is assigned, Table?.Me yields null and the checkbox stays hidden.
            bool visible = Table?.Me != null && !Table.IsTournament;
            Util.SetVisible(chkRunItTwice, visible);
            if (visible)
            {
                chkRunItTwice.Checked -= chkRunItTwice_Checked;
                chkRunItTwice.IsChecked = Table.Me.RunItTwice;
                chkRunItTwice.Checked += chkRunItTwice_Checked;
            }
        }

        #region Window life cycle

        /// <summary>
        /// Needs Table to be assigned before the window loads, because the title reads it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = string.Format(Dic.Get("TableTitle"), Table.Id, Table.Name, CPGE.Current.Profile.Username);
            SettingsUser.Current.SettingsSaving += Current_SettingsSaving;
            CPGE.Current.OnServerMsg += Current_OnServerMsg;
            // StartReplay may already have subscribed this handler; removing it first keeps
            // exactly one subscription, so each custom message is handled once.
            CPGE.Current.OnCustomMessage -= Current_OnCustomMessage;
            CPGE.Current.OnCustomMessage += Current_OnCustomMessage;
            // Called directly with the window as sender, which installs the resize hook and
            // restores the saved size and maximized state.
            Window_SourceInitialized(sender, e);
            // The chat tab and chat control start visible only when the program settings keep chat
            // always visible.
            Util.SetVisible(tabChat, SettingsProgram.ChatAlwaysVisible);
            Util.SetVisible(ucChat, SettingsProgram.ChatAlwaysVisible);
        }

        /// <summary>
        /// Handles custom messages from CPGE.Current: hand-history lists for the hand being
        /// replayed and tournament information for this table's tournament. Each UI update is
        /// queued onto the dispatcher.
        /// </summary>
        private void Current_OnCustomMessage(CPGE sender, CustomMessageType type, object msg)
        {
            if (type == CustomMessageType.HandHistory)
            {
                HandHistory handHistory = msg as HandHistory;
                // On a live table _replayData is null, so the right side is null, the comparison
                // is false and hand histories are ignored.
                if (handHistory.NearHandNumber == _replayData?.HandNumber)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Hands has no change notification of its own, so the property change is
                        // raised by hand before the list is used.
                        Hands = new ObservableCollection<HandPlayed>(handHistory.Hands);
                        OnPropertyChanged("Hands");
                        // Selects the replayed hand in the list. Because selectedHand is still
                        // null here, the SelectedHand setter only highlights it and does not open
                        // another replay.
                        SelectedHand = Hands.FirstOrDefault(x => x.HandNumber == handHistory.NearHandNumber);
                    }));
                }
            }
            else if (type == CustomMessageType.TournamentInformation)
            {
                TournamentInformation information = msg as TournamentInformation;
                // Only tournament tables react, and only to information about their own
                // tournament; the prize pool is rebound from Table.Tour.
                if (Table.IsTournament && information.IdTournament == Table.Tour.Id)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ucPrizePool.BindPrizePool(Table.Tour);
                    }));
                }
            }
        }

        /// <summary>
        /// Undoes the subscriptions made at load and when the Table was set, and removes the
        /// window-message hook if one was installed.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            SettingsUser.Current.SettingsSaving -= Current_SettingsSaving;
            CPGE.Current.OnServerMsg -= Current_OnServerMsg;
            CPGE.Current.OnCustomMessage -= Current_OnCustomMessage;
            hwndSource?.RemoveHook(WindowProc);
            if (Table != null)
                Table.OnTableMsg -= Table_OnTableMsgDispatcher;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // A replay still playing stops with its window.
            _timerReplayer?.Dispose();
            // Replays and windows whose table was already detached by CloseWithoutLeavingSeat send
            // no leave message.
            if (Table == null || Table.IsReplay)
                return;
            Table.OnTableMsg -= Table_OnTableMsgDispatcher;
            CPGE.Current.Send(ClientMsg.LeaveTable(Table.Id));
        }

        /// <summary>
        /// Detaches the table and sets _table to null before closing, so Window_Closing and
        /// Window_Closed both see no Table and return early: no confirmation is shown and no leave
        /// message is sent.
        /// </summary>
        public void CloseWithoutLeavingSeat()
        {
            if (Table != null)
            {
                Table.OnTableMsg -= Table_OnTableMsgDispatcher;
                _table = null;
            }
            this.Close();
        }

        #endregion

        #region Table layout

        /// <summary>
        /// Binds every control to the current Table and lays it out. The table subscription is
        /// removed before it is added, so a repeat call, as the replay does at each small blind,
        /// does not double the handlers. The control lists are filled only once, and each call sets
        /// seat positions, contexts and layout again.
        /// </summary>
        private void InitContext()
        {
            DisplayVariant();
            Table.OnTableMsg -= Table_OnTableMsgDispatcher;
            Table.OnTableMsg += Table_OnTableMsgDispatcher;

            if (_playersUi.Count == 0)
            {
                _playersUi.AddRange(new[] { ucPlayer0, ucPlayer1, ucPlayer2, ucPlayer3, ucPlayer4, ucPlayer5, ucPlayer6, ucPlayer7, ucPlayer8, ucPlayer9 });
            }
            foreach (ucPlayer player in _playersUi)
            {
                // The position is the control's index in _playersUi, so ucPlayer3 is position 3.
                player.Position = _playersUi.IndexOf(player);
                player.Context = Table;
            }

            if (_bidsUi.Count == 0)
            {
                _bidsUi.AddRange(new[] { ucAmount0, ucAmount1, ucAmount2, ucAmount3, ucAmount4, ucAmount5, ucAmount6, ucAmount7, ucAmount8, ucAmount9 });
            }
            int seatIndex = 0;
            foreach (ucAmount bid in _bidsUi)
            {
                // The seat index given here becomes SeatIndex, which MoveBidToPot uses to find the
                // player still sitting behind a bid.
                bid.SetContext(Table.CurrencyPlay, Table.Blind, seatIndex++);
            }

            if (_dealerUi.Count == 0)
            {
                _dealerUi.AddRange(new[] { imgDealer0, imgDealer1, imgDealer2, imgDealer3, imgDealer4, imgDealer5, imgDealer6, imgDealer7, imgDealer8, imgDealer9 });
            }
            // All dealer spots start hidden; ProcessTableInfo shows them again for enabled seats
            // on fill tables.
            _dealerUi.ForEach(i => i.Visibility = Visibility.Hidden);

            ucDealerChat.Context = Table;
            ucChat.Context = Table;
            ucBidding1.Context = Table;
            divReload.Context = Table;
            ucMessages.Context = Table;
            SetBlindText();
            SetBackgroudAndPlaceObject();
            // Remembered so that a later settings save can tell whether the preferred seat changed
            // and the table needs a redraw.
            _preferedSeatAtLoading = SettingsUser.Current.GetPreferedSeat(Table.NbSeats);
            _templateRacetrackAtLoading = Table.IsRaceTrack;
        }

        /// <summary>
        /// Builds a pack URI into the theme assembly. For example, a stored name "Blue.png" with
        /// shape "RT" becomes "Blue.pngRT", which the Replace turns into ".../Images/BlueRT.png".
        /// </summary>
        private string GetTableImageName(string tableName)
        {
            return string.Format("/{0};component/Images/{1}.png", SettingsProgram.ThemeAssemblyName,
                tableName.Replace(".png", ""));
        }

        /// <summary>
        /// Same scheme as GetTableImageName but for .jpg backgrounds, so a stored name with or
        /// without the extension gives the same path.
        /// </summary>
        private string GetTableBackgroundName(string backgroundName)
        {
            return string.Format("/{0};component/Images/{1}.jpg", SettingsProgram.ThemeAssemblyName,
                backgroundName.Replace(".jpg", ""));
        }

        /// <summary>
        /// Picks the table and background images for the chosen shape, then sets every seat, bet
        /// and dealer spot to absolute coordinates, followed by small shifts for the current seat
        /// count. Positions are set outright before shifting, so running it again after a settings
        /// change does not pile shifts on top of each other.
        /// </summary>
        private void SetBackgroudAndPlaceObject()
        {
            // A null setting takes the program default; a blank value or one that is not in the
            // known file list then falls back to the first listed file, and the correction is
            // written back to the user settings.
            if (SettingsUser.Current.TableImage == null)
                SettingsUser.Current.TableImage = SettingsProgram.DefaultTable;
            if (SettingsUser.Current.TableBackground == null)
                SettingsUser.Current.TableBackground = SettingsProgram.DefaultBackground;

            string tableImage = SettingsUser.Current.TableImage;
            string tableBackground = SettingsUser.Current.TableBackground;
            if (string.IsNullOrWhiteSpace(tableImage) || !SettingsProgram.TableImagesFileName.Contains(tableImage))
                tableImage = SettingsUser.Current.TableImage = SettingsProgram.TableImagesFileName.First();
            if (string.IsNullOrWhiteSpace(tableBackground) || !SettingsProgram.TableBackgroundsFileName.Contains(tableBackground))
                tableBackground = SettingsUser.Current.TableBackground = SettingsProgram.TableBackgroundsFileName.First();

            // The shape suffix is added to both image names, so each image needs an "RT" and an
            // "Oval" file.
            string shape = SettingsUser.Current.IsRacetrackTable == true ? "RT" : "Oval";
            imgTable.Source = Util.LoadLocalImage(GetTableImageName(tableImage + shape));
            // If the background cannot be loaded, a generic background is shown at 30% opacity
            // instead. The table image above has no such fallback.
            try
            {
                imgBackground.Source = Util.LoadLocalImage(GetTableBackgroundName(tableBackground + shape));
                imgBackground.Opacity = 1;
            }
            catch (Exception)
            {
                imgBackground.Source = Util.LoadLocalImage(string.Format("/{0};component/Images/main_bg.jpg",
                    SettingsProgram.ThemeAssemblyName));
                imgBackground.Opacity = 0.3;
            }
            // Copies the user's shape choice onto the table; IsRaceTrack reads this value, so the
            // branch below and later redraws follow it.
            Table.IsRaceTrack = SettingsUser.Current.IsRacetrackTable == true;

            // Same control order as _playersUi, _bidsUi and _dealerUi, so array index i is screen
            // position i.
            var players = new[] { ucPlayer0, ucPlayer1, ucPlayer2, ucPlayer3, ucPlayer4, ucPlayer5, ucPlayer6, ucPlayer7, ucPlayer8, ucPlayer9 };
            var amounts = new[] { ucAmount0, ucAmount1, ucAmount2, ucAmount3, ucAmount4, ucAmount5, ucAmount6, ucAmount7, ucAmount8, ucAmount9 };
            var dealers = new[] { imgDealer0, imgDealer1, imgDealer2, imgDealer3, imgDealer4, imgDealer5, imgDealer6, imgDealer7, imgDealer8, imgDealer9 };

            // Positions are given as left/top pairs, one pair per seat
            void PlaceSeats(double[] playerPositions, bool[] playerFlips, double[] amountPositions, bool[] amountFlips, double[] dealerPositions)
            {
                // Each position array holds 20 numbers for 10 seats. For example, seat 3 takes its
                // left from element 6 and its top from element 7, and Flip takes the seat's own
                // flag.
                for (int i = 0; i < players.Length; i++)
                {
                    Canvas.SetLeft(players[i], playerPositions[i * 2]);
                    Canvas.SetTop(players[i], playerPositions[i * 2 + 1]);
                    players[i].Flip = playerFlips[i];
                }
                for (int i = 0; i < amounts.Length; i++)
                {
                    Canvas.SetLeft(amounts[i], amountPositions[i * 2]);
                    Canvas.SetTop(amounts[i], amountPositions[i * 2 + 1]);
                    amounts[i].Flip = amountFlips[i];
                }
                for (int i = 0; i < dealers.Length; i++)
                {
                    Canvas.SetLeft(dealers[i], dealerPositions[i * 2]);
                    Canvas.SetTop(dealers[i], dealerPositions[i * 2 + 1]);
                }
            }

            // Moves an element relative to where PlaceSeats put it. A zero top offset leaves the
            // vertical position alone.
            void Shift(UIElement element, double left, double top = 0)
            {
                Canvas.SetLeft(element, Canvas.GetLeft(element) + left);
                if (top != 0)
                    Canvas.SetTop(element, Canvas.GetTop(element) + top);
            }

            // With six seats, seats 1 and 7 move 50 px left and seats 2 and 6 move 50 px right,
            // together with their bets and dealer spots.
            void ShiftSixSeats()
            {
                Shift(ucPlayer1, -50);
                Shift(ucPlayer2, 50);
                Shift(ucPlayer6, 50);
                Shift(ucPlayer7, -50);
                Shift(ucAmount1, -50);
                Shift(ucAmount2, 50);
                Shift(ucAmount6, 50);
                Shift(ucAmount7, -50);
                Shift(imgDealer1, -50);
                Shift(imgDealer2, 50);
                Shift(imgDealer6, 50);
                Shift(imgDealer7, -50);
            }

            // The racetrack and oval branches differ only in coordinates, the pot height, the
            // strip-dealer image size and the per-seat-count shifts.
            if (IsRaceTrack)
            {
                Util.SetVisible(tableLogoRacetrack, false);
                Util.SetVisible(tableLogoOval, false);
                // Under hand logging both logos stay hidden; otherwise the logo for this shape
                // follows the program setting.
                if (!HandLogger.EnableHandLogging)
                    Util.SetVisible(tableLogoRacetrack, SettingsProgram.ShowLogoOnTable);

                PlaceSeats(
                    new double[] { -20, 0, 180, -40, 440, -40, 630, 0, 680, 140, 640, 280, 440, 330, 180, 330, -20, 280, -70, 140 },
                    new[] { true, true, false, false, false, false, false, true, true, true },
                    new double[] { 140, 130, 230, 90, 470, 90, 550, 130, 550, 220, 550, 290, 450, 320, 230, 320, 140, 290, 140, 220 },
                    new[] { true, false, true, false, false, false, true, false, true, true },
                    new double[] { 180, 120, 370, 100, 430, 100, 610, 120, 660, 220, 620, 360, 430, 390, 370, 390, 170, 360, 130, 220 });

                Canvas.SetTop(totalPot, 150);
                Canvas.SetTop(publicCards, 175);
                _potTop = 255;
                imgStripDealer.Width = 80;
                imgStripDealer.Height = 80;
                Canvas.SetTop(imgStripDealer, 25);
                Canvas.SetLeft(imgStripDealer, 360);

                // For three, five or seven seats, seat 7 and its bet and dealer spot move 100 px
                // right; other seat counts not listed keep the base layout.
                if (Table.NbSeats == 3 || Table.NbSeats == 5 || Table.NbSeats == 7)
                {
                    Shift(ucPlayer7, 100);
                    Shift(ucAmount7, 100);
                    Shift(imgDealer7, 100);
                }
                else if (Table.NbSeats == 6)
                {
                    ShiftSixSeats();
                }
                else if (Table.NbSeats == 9)
                {
                    // With nine seats, seat 7 is unflipped and moved 190 px right, and seats 5 and
                    // 8 also move, each with its own bet and dealer-spot offsets.
                    ucPlayer7.Flip = false;
                    Shift(ucPlayer5, -50, 20);
                    Shift(ucPlayer7, 190);
                    Shift(ucPlayer8, 50, 20);
                    Shift(ucAmount5, -30, 20);
                    Shift(ucAmount7, 100);
                    Shift(ucAmount8, 50, 20);
                    Shift(imgDealer5, -40, 20);
                    Shift(imgDealer7, 10);
                    Shift(imgDealer8, 50, 20);
                }
            }
            else
            {
                Util.SetVisible(tableLogoOval, false);
                Util.SetVisible(tableLogoRacetrack, false);
                if (!HandLogger.EnableHandLogging)
                    Util.SetVisible(tableLogoOval, SettingsProgram.ShowLogoOnTable);

                PlaceSeats(
                    new double[] { 0, 0, 190, -50, 420, -50, 610, 0, 680, 120, 640, 250, 440, 320, 170, 320, -30, 250, -70, 120 },
                    new[] { true, true, false, false, false, false, false, true, true, true },
                    new double[] { 150, 130, 220, 80, 470, 80, 550, 130, 560, 190, 550, 270, 450, 310, 240, 310, 150, 270, 140, 190 },
                    new[] { true, false, true, false, false, false, true, false, true, true },
                    new double[] { 190, 120, 360, 90, 420, 90, 590, 120, 670, 240, 620, 330, 430, 370, 340, 370, 160, 320, 120, 240 });

                Canvas.SetTop(totalPot, 130);
                Canvas.SetTop(publicCards, 155);
                _potTop = 235;
                imgStripDealer.Width = 120;
                imgStripDealer.Height = 120;
                Canvas.SetTop(imgStripDealer, -5);
                Canvas.SetLeft(imgStripDealer, 340);

                // The oval layout treats five seats separately: seats 0 and 3 move 60 px inward
                // and 20 px up, and seat 7 moves 80 px right.
                if (Table.NbSeats == 3 || Table.NbSeats == 7)
                {
                    Shift(ucPlayer7, 80);
                    Shift(ucAmount7, 80);
                    Shift(imgDealer7, 80);
                }
                else if (Table.NbSeats == 5)
                {
                    Shift(ucPlayer0, 60, -20);
                    Shift(ucPlayer3, -60, -20);
                    Shift(ucPlayer7, 80);
                    Shift(ucAmount0, 60, -20);
                    Shift(ucAmount3, -60, -20);
                    Shift(ucAmount7, 80);
                    Shift(imgDealer0, 60, -20);
                    Shift(imgDealer3, -60, -20);
                    Shift(imgDealer7, 80);
                }
                else if (Table.NbSeats == 6)
                {
                    ShiftSixSeats();
                }
                else if (Table.NbSeats == 9)
                {
                    ucPlayer7.Flip = false;
                    Shift(ucPlayer8, 50);
                    Shift(ucPlayer7, 190);
                    Shift(ucPlayer5, -50);
                    Shift(ucAmount8, 50);
                    Shift(ucAmount7, 100);
                    Shift(ucAmount5, -50);
                    Shift(imgDealer8, 50);
                    Shift(imgDealer7, 30);
                    Shift(imgDealer5, -50);
                }
            }

            // Pots that already exist move to the new height; their left positions are kept.
            foreach (ucAmount pot in _potsUi)
            {
                Canvas.SetTop(pot, _potTop);
            }
        }

        #endregion

        #region Bind Properties

        /// <summary>
        /// Hand number now shown in lblHandNumber; SetHandNumberText updates it only when a
        /// different number arrives.
        /// </summary>
        public long CurrentHandNumber { get; set; }

        /// <summary>
        /// Hand shown before the current one; 0 means none yet. btnPreviousHand opens it in the
        /// replayer.
        /// </summary>
        public long PreviousHandNumber { get; set; }

        /// <summary>
        /// Hand list for the history panel, replaced whenever a hand-history reply for the replayed
        /// hand arrives.
        /// </summary>
        public ObservableCollection<PokerGameServer.Models.HandPlayed> Hands { get; set; }

        PokerGameServer.Models.HandPlayed selectedHand;
        /// <summary>
        /// Bound to the hand-history list. A new value opens that hand in HandReplayer only when
        /// both the old and the new value are non-null, so the first selection made after the list
        /// loads just highlights it and later changes switch hands.
        /// </summary>
        public PokerGameServer.Models.HandPlayed SelectedHand
        {
            get
            {
                return selectedHand;
            }
            set
            {
                if (selectedHand != value)
                {
                    if (value != null && selectedHand != null)
                        PokerGame.HandReplayer.View(value.HandNumber, this);

                    selectedHand = value;
                    OnPropertyChanged("SelectedHand");
                    listBoxHandHistory.ScrollIntoView(selectedHand);
                }
            }
        }

        string _playerHandsPlayed;
        /// <summary>
        /// Bound statistics text; an unset or empty value reads as "0". The other statistics
        /// properties below use the same pattern and are filled from PlayerPlayStatistic messages.
        /// </summary>
        public string PlayerHandsPlayed
        {
            get
            {
                if (!string.IsNullOrEmpty(_playerHandsPlayed))
                    return _playerHandsPlayed;
                return "0";
            }
            set
            {
                if (_playerHandsPlayed != value)
                {
                    _playerHandsPlayed = value;
                    OnPropertyChanged("PlayerHandsPlayed");
                }
            }
        }
        string _playerHandsWon;
        public string PlayerHandsWon
        {
            get
            {
                if (!string.IsNullOrEmpty(_playerHandsWon))
                    return _playerHandsWon;
                return "0";
            }
            set
            {
                if (_playerHandsWon != value)
                {
                    _playerHandsWon = value;
                    OnPropertyChanged("PlayerHandsWon");
                }
            }
        }
        string _playerTotalBet;
        public string PlayerTotalBet
        {
            get
            {
                if (!string.IsNullOrEmpty(_playerTotalBet))
                    return _playerTotalBet;
                return "0";
            }
            set
            {
                if (_playerTotalBet != value)
                {
                    _playerTotalBet = value;
                    OnPropertyChanged("PlayerTotalBet");
                }
            }
        }
        string _playerTotalWon;
        public string PlayerTotalWon
        {
            get
            {
                if (!string.IsNullOrEmpty(_playerTotalWon))
                    return _playerTotalWon;
                return "0";
            }
            set
            {
                if (_playerTotalWon != value)
                {
                    _playerTotalWon = value;
                    OnPropertyChanged("PlayerTotalWon");
                }
            }
        }
        string _playerProfit;
        public string PlayerProfit
        {
            get
            {
                if (!string.IsNullOrEmpty(_playerProfit))
                    return _playerProfit;
                return "0";
            }
            set
            {
                if (_playerProfit != value)
                {
                    _playerProfit = value;
                    OnPropertyChanged("PlayerProfit");
                }
            }
        }

        /// <summary>
        /// Reads the table's shape flag, which SetBackgroudAndPlaceObject sets from the user
        /// settings.
        /// </summary>
        public bool IsRaceTrack
        {
            get
            {
                return Table.IsRaceTrack;
            }
        }

        /// <summary>
        /// Number of chat messages that arrived while another tab was selected. Selecting the chat
        /// tab resets it.
        /// </summary>
        private int _chatCounter = 0;

        private BitmapImage _dealerImage;
        /// <summary>
        /// Bound dealer picture. Change notification is raised only when a different image object
        /// is assigned.
        /// </summary>
        public BitmapImage DealerImage
        {
            get { return _dealerImage; }
            set
            {
                if (_dealerImage == value)
                    return;
                _dealerImage = value;
                OnPropertyChanged("DealerImage");
            }
        }

        /// <summary>
        /// Tip prices in the table currency from the last DealerTipStatus message. A value of zero
        /// disables the matching tip command.
        /// </summary>
        private long _tipToStripPrice = 0;
        private long _tipToReplacePrice = 0;

        /// <summary>
        /// Formatted with the table's currency, and raised by name when DealerTipStatus updates the
        /// price.
        /// </summary>
        public string TipToStripPrice
        {
            get { return Formatting.FormatNumberWithUnit(_tipToStripPrice, Table.Currency); }
        }
        public string TipToReplacePrice
        {
            get { return Formatting.FormatNumberWithUnit(_tipToReplacePrice, Table.Currency); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Source of this window's Win32 messages; Window_SourceInitialized attaches WindowProc to
        /// it and Window_Unloaded detaches it.
        /// </summary>
        System.Windows.Interop.HwndSource hwndSource;

        private RelayCommand _resetPlayerStatsCommand;
        private RelayCommand _tipToStripCommand;
        private RelayCommand _tipToReplaceCommand;

        /// <summary>
        /// Created on first access and then reused, so bindings keep the same command object.
        /// </summary>
        public ICommand ResetPlayerStatsCommand
        {
            get { return _resetPlayerStatsCommand ?? (_resetPlayerStatsCommand = new RelayCommand(param => this.ResetPlayerStatsCommandExecute(), param => this.CanResetPlayerStatsCommandExecute())); }
        }
        /// <summary>
        /// Asks the server to reset this player's statistics at this table; the new values come
        /// back in a PlayerPlayStatistic message.
        /// </summary>
        private void ResetPlayerStatsCommandExecute()
        {
            ClientMsg msg = new ClientMsg()
            {
                Type = ClientMsgType.PlayStatisticsReset,
                IdTable = _table.Id,
            };
            CPGE.Current.Send(msg);
        }
        private Boolean CanResetPlayerStatsCommandExecute()
        {
            if (string.IsNullOrEmpty(PlayerHandsPlayed))
                return false;

            return true;
        }

        #region TipToStrip

        /// <summary>
        /// Sends a TipUpgrade for the current strip price. The TipUpgradeResponse message then
        /// reports success or failure.
        /// </summary>
        public ICommand TipToStripCommand
        {
            get { return _tipToStripCommand ?? (_tipToStripCommand = new RelayCommand(param => this.TipToStripCommandExecute(), param => this.CanTipToStripCommandExecute())); }
        }
        private void TipToStripCommandExecute()
        {
            ClientMsg msg = new ClientMsg()
            {
                Type = ClientMsgType.TipUpgrade,
                IdTable = Table.Id,
                Value = _tipToStripPrice
            };
            CPGE.Current.Send(msg);
        }
        /// <summary>
        /// Disabled until a DealerTipStatus message gives a non-zero price. That handler calls
        /// InvalidateRequerySuggested so this is checked again.
        /// </summary>
        private Boolean CanTipToStripCommandExecute()
        {
            if (_tipToStripPrice == 0)
                return false;
            return true;
        }
        #endregion

        #region TipToReplace

        /// <summary>
        /// Sends a TipChange for the current replace price; the TipChangeResponse message reports
        /// the outcome.
        /// </summary>
        public ICommand TipToReplaceCommand
        {
            get { return _tipToReplaceCommand ?? (_tipToReplaceCommand = new RelayCommand(param => this.TipToReplaceCommandExecute(), param => this.CanTipToReplaceCommandExecute())); }
        }
        private void TipToReplaceCommandExecute()
        {
            ClientMsg msg = new ClientMsg()
            {
                Type = ClientMsgType.TipChange,
                IdTable = _table.Id,
                Value = _tipToReplacePrice
            };
            CPGE.Current.Send(msg);

        }
        private Boolean CanTipToReplaceCommandExecute()
        {
            if (_tipToReplacePrice == 0)
                return false;
            return true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Redraws the whole table from a TableInfo snapshot: hand strength, waiting list, reload,
        /// seats and their bets, community cards, pots, rake, blinds, hand number, status-dependent
        /// buttons and any pause. It is the full refresh used for Info messages, seat or shape
        /// changes and replay steps.
        /// </summary>
        private void ProcessTableInfo(TableInfo info)
        {
            // A null info makes info?.Id null, which differs from any table id, so both null and
            // other tables' info are ignored.
            if (info?.Id != _table.Id)
                return;
            var me = Table.Me;
            EvaluateHand(me);

            foreach (var uc in _playersUi)
                uc.RaceTrack = IsRaceTrack;

            UpdateWaitingList();
            UpdateReload();

            // Take-seat buttons are offered on every seat only while this viewer has no seat.
            bool isSeated = me != null;
            foreach (var uc in _playersUi)
            {
                uc.ShowTakeSeatButton(!isSeated);
            }

            // Collects the bets still standing in front of players, so they can be shown with the
            // last pot.
            long amountBid = 0;

            // Folded cards from earlier messages are cleared, because the snapshot redraws each
            // seat from scratch.
            RemoveFoldedCards();
            amountBid += SetPlayerControl(Table.GetPlayerAtPosition(0), ucPlayer0, ucAmount0);
            amountBid += SetPlayerControl(Table.GetPlayerAtPosition(1), ucPlayer1, ucAmount1);
            amountBid += SetPlayerControl(Table.GetPlayerAtPosition(2), ucPlayer2, ucAmount2);
            amountBid += SetPlayerControl(Table.GetPlayerAtPosition(3), ucPlayer3, ucAmount3);
            amountBid += SetPlayerControl(Table.GetPlayerAtPosition(4), ucPlayer4, ucAmount4);
            amountBid += SetPlayerControl(Table.GetPlayerAtPosition(5), ucPlayer5, ucAmount5);
            amountBid += SetPlayerControl(Table.GetPlayerAtPosition(6), ucPlayer6, ucAmount6);
            amountBid += SetPlayerControl(Table.GetPlayerAtPosition(7), ucPlayer7, ucAmount7);
            amountBid += SetPlayerControl(Table.GetPlayerAtPosition(8), ucPlayer8, ucAmount8);
            amountBid += SetPlayerControl(Table.GetPlayerAtPosition(9), ucPlayer9, ucAmount9);

            publicCards.SetCards(info.PublicCards, info.CommunityCardsR2T1, info.CommunityCardsR2T2);
            RemoveArtifacts();
            long amountRake = 0;
            double potLeft = PotLeft;
            // With several pots the first new pot moves right by whole pot spacings. For example,
            // 3 pots: 300 + (3 / 2) * 100 = 400, so new pots sit at 400, 300 and 200.
            if (info.PotsDetails.Count > 1) //If there are more than one pot center the pot on the table
            {
                potLeft += ((info.PotsDetails.Count / 2) * DistanceBetweenPots);
            }
            for (int i = 0; i < info.PotsDetails.Count; i++)
            {
                ucAmount potAmount;
                // An existing pot is reused with its earlier left position; only a newly created
                // pot gets a left position here.
                if (_potsUi.Count >= i + 1)
                {
                    potAmount = _potsUi[i];
                    potAmount.Visibility = Visibility.Visible;
                }
                else
                {
                    potAmount = CreatePot("pot" + i);
                    Canvas.SetLeft(potAmount, potLeft - (DistanceBetweenPots * i));
                }

                PotDetail p = info.PotsDetails[i];

                // The program setting decides whether the pot shows the amount with rake or
                // without.
                long potValue = SettingsProgram.DisplayPotWithRakeIncluded ? p.AmountIncludingRake : p.Amount;

                // Only the last pot receives the sum of standing bets as SetAmount's second
                // argument; every earlier pot gets 0.
                if (i == info.PotsDetails.Count - 1)
                {
                    potAmount.SetAmount(potValue, amountBid);
                }
                else
                {
                    potAmount.SetAmount(potValue, 0);
                }
                amountRake += p.AmountRake;
            }
            lblRake.Content = "Rake: " + Formatting.FormatNumber(amountRake, Table.CurrencyPlay);
            SetBlindText();

            //Sanity check if someone have refreshed and the game go on
            if (info.CurrentPlayerTurn == CPGE.Current.MyId)
                ucBidding1.Refresh(new ServerMsg(ServerMsgType.PlayerTurnChange, CPGE.Current.MyId, info.MinimunBid, info.MinimunRaise), me);

            // Rechecked after the seats are redrawn, since the chat rules depend on who is playing
            // and who is all-in.
            CheckChatEnable();
            SetCheckBoxRunItTwice();

            // The hand number is kept while the table waits for players, so the last hand's number
            // stays visible between hands.
            if (info.Status != GameStatus.WaitingPlayers)
            {
                SetHandNumberText(info.HandNumber);
            }
            if (me != null)
                PlayerStatusChange(me.Status);

            // ShowPause can decline to show anything, in which case isPause stays false and the
            // tournament timers are handled normally below.
            bool isPause = false;
            if (Table.Info.BreakEndIn > 0)
            {
                isPause = ShowPause(Table.Info.BreakEndIn);
            }
            // The next-blind timer is shown only when no pause is shown and the tournament has a
            // real start date.
            if (isPause == false && Table.IsTournament && Table.Tour.Summary.DateStarting != DateTime.MinValue)
            {
                ucPayouts1.SetNextBlindTime(Table.Tour);
            }
            // On a fill table, the dealer spot of every enabled seat is made visible again.
            if (Table.IsFillTable)
            {
                for (int i = 0; i < _dealerUi.Count; i++)
                {
                    if (Table.IsSeatDisable(i) == false)
                        _dealerUi[i].Visibility = Visibility.Visible;
                }
            }
            if (isPause)
                ucPayouts1.HideTimers();
        }

        /// <summary>
        /// Manages the waiting-list panel for ring tables. It is shown only to a viewer without a
        /// seat when every seat is taken, and it offers either a join button with the queue length
        /// or this viewer's place with a leave button.
        /// </summary>
        private void UpdateWaitingList()
        {
            if (Table.IsTournament)
                return;
            bool amPlaying = Table.Me != null;
            CheckChatEnable();

            if (amPlaying)
            {
                gridWaiting.Visibility = Visibility.Hidden;
                return;
            }

            // The panel stays hidden while at least one seat is free, since a free seat can simply
            // be taken.
            if (Table.Info.Players.Count(p => p != null) < Table.SummaryRing.MaxPlayers)
            {
                gridWaiting.Visibility = Visibility.Hidden;
                return;
            }
            gridWaiting.Visibility = Visibility.Visible;

            // For example, with the waiting ids [7, 12, 5] and my id 12, the first branch is
            // skipped and the text shows "2/3".
            int nbPeople = Table.Info.IdPlayersWaiting == null ? 0 : Table.Info.IdPlayersWaiting.Count;
            if (Table.Info.IdPlayersWaiting == null || !Table.Info.IdPlayersWaiting.Contains(CPGE.Current.MyId))
            {
                cmdWait.Visibility = Visibility.Visible;
                cmdWait.IsEnabled = true;
                cmdWaitStop.Visibility = Visibility.Hidden;
                lblWaiting.Text =
                    Dic.Get("TableWaitingTitle") + ". " +
                    Dic.Get("TableWaitingInfo") + ": " + nbPeople + " " + Dic.Get("GlobalPlayer") + ". " +
                    Dic.Get("TableWaitingJoinQuestion");
            }
            else
            {
                cmdWait.Visibility = Visibility.Hidden;
                cmdWaitStop.Visibility = Visibility.Visible;
                cmdWaitStop.IsEnabled = true;
                lblWaiting.Text =
                    Dic.Get("TableWaitingTitle") + ". " +
                    Dic.Get("TableWaitingInfo") + ": " + (Table.Info.IdPlayersWaiting.IndexOf(CPGE.Current.MyId) + 1) + "/" + nbPeople + " " + Dic.Get("GlobalPlayer");
            }
            // The waiting names from the ring summary are added on a new line when the summary has
            // them.
            if (Table.SummaryRing.WaitingListName != null)
            {
                lblWaiting.Text += Environment.NewLine + String.Join(", ", Table.SummaryRing.WaitingListName);
            }
        }

        /// <summary>
        /// Shows the reload panel when this player is seated with nothing left, either in the stack
        /// or already bet (Money + MoneyBidTotal == 0), and hides the options panel then. A viewer
        /// without a seat never sees the reload panel; a seated player with chips keeps whatever
        /// state it had.
        /// </summary>
        private void UpdateReload()
        {
            var me = Table.Me;
            if (me != null)
            {
                if (me.Money + me.MoneyBidTotal == 0)
                {
                    divReload.Display(0);
                    divOptions.Visibility = Visibility.Hidden;
                }
            }
            else divReload.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sets the two chat switches. When the tournament is not running, the first is on and the
        /// second off. Otherwise the first follows whether this player is seated and playing, and
        /// the second whether the hand is not at showdown while some playing player is all-in.
        /// </summary>
        private void CheckChatEnable()
        {
            if (this.Table.Tour != null && this.Table.Tour.Summary.IsRunning() == false)
                ucChat.SetEnable(true, false); // MTT is not running
            else
                ucChat.SetEnable(this.Table.Me != null && this.Table.Me.IsPlaying, (this.Table.Info.Status != GameStatus.Showdown) && (this.Table.Info.Players.Any(p => p != null && p.IsPlaying && p.IsAllIn)));
        }

        /// <summary>
        /// Draws one seat and returns its current bet so ProcessTableInfo can add them up. An empty
        /// seat still has its bet control set to 0 and adds nothing.
        /// </summary>
        private long SetPlayerControl(Player p, ucPlayer playerDisplay, ucAmount bid)
        {
            bool isBounty = Table.Tour != null && Table.Tour.Summary.IsBounty;
            playerDisplay.SetPlayer(p, isBounty);
            if (p == null)
            {
                bid.SetAmount(0, 0); //Angle are corrupt if I don't call this
                return 0;
            }
            // Each dealer found while redrawing moves the dealer button to that player's seat.
            if (p.IsDealer)
                AnimationDealerButton(p.Rank);
            bid.SetAmount(p.MoneyBid, 0);
            return p.MoneyBid;
        }

        /// <summary>
        /// Reacts only to balance updates. The reload panel refreshes its available money when it
        /// is open and the balance is in this table's currency (Value2 holds the currency as an
        /// integer).
        /// </summary>
        private void Current_OnServerMsg(CPGE sender, ServerMsg msg)
        {
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    switch (msg.Type)
                    {
                        case ServerMsgType.PlayerBalance:
                            if (msg.Value2 == (int)Table.Currency && divReload.Visibility == Visibility.Visible) //Refresh reload only if currency is the same
                                divReload.DisplayAvailableMoney();
                            break;
                    }
                }));
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("Error in processing server msg " + msg, ex, false);
            }
        }

        #region Process table message

        /// <summary>
        /// The table raises its messages on whatever thread it uses; this queues each one onto the
        /// window's dispatcher in arrival order, so Table_OnTableMsg runs on the UI thread.
        /// </summary>
        private void Table_OnTableMsgDispatcher(Table t, ServerMsg msg, Player me)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Table_OnTableMsg(t, msg, me);
            }));
        }

        /// <summary>
        /// Routes one table message. The dealer chat and folded-cards controls see every message,
        /// and the messages control sees it when this player is seated, all before the table-id
        /// filter. After that come leave handling, a switch for seated players only, and a general
        /// switch. Types such as Info, PlayerTakeSeat, TournamentEndResult and PlayerBuyChips are
        /// handled by both switches, in that order.
        /// </summary>
        private void Table_OnTableMsg(Table t, ServerMsg msg, Player me)
        {
            ucDealerChat.OnTableMsg(msg);
            ucFolded.OnTableMsg(msg, me);

            if (me != null)
            {
                ucMessages.OnTableMsg(msg);
            }
            // An IdTable of 0 passes the filter along with this table's id, so messages without a
            // table id are processed here too.
            if (msg.IdTable != Table.Id && msg.IdTable != 0)
                return;

            // The waiting list is refreshed whenever anyone leaves, since a freed seat hides it.
            if (msg.Type == ServerMsgType.PlayerLeave)
            {
                UpdateWaitingList();
                if (msg.IdPlayer == CPGE.Current.MyId)
                {
                    // When this player leaves, the sit-out and hand-number controls are reset so
                    // that a later seat starts clean.
                    _blinkAnimation.Stop(cmdImBack);

                    Util.SetVisible(cmdImBack, false);
                    Util.SetVisible(cbSitOutNextHand, false);
                    Util.SetVisible(lblHandNumber, false);
                    cbSitOutNextBB.IsChecked = false;
                    cbSitOutNextHand.IsChecked = false;

                    // Re-reading the table info redraws the seats after the viewer leaves, so the
                    // take-seat buttons return, when the user has a preferred seat.
                    if (_preferedSeatAtLoading != null)
                    {
                        ProcessTableInfo(Table.Info);
                    }
                }
            }

            if (me != null)
            {
                switch (msg.Type)
                {
                    case ServerMsgType.PlayerBuyChips:
                        // Buying chips changes the rebuy and reload buttons only when this player
                        // bought them.
                        if (msg.IdPlayer != Table.MyId)
                            break;
                        CheckVisibilityOfRebuy(me);
                        break;
                    case ServerMsgType.PlayerTakeSeat:
                    case ServerMsgType.PlayerSetRunItTwice:
                        SetCheckBoxRunItTwice();
                        break;
                    case ServerMsgType.TournamentAddChipsResult:
                        // Marks the rebuy button with the "next hand" wording;
                        // CheckVisibilityOfRebuy restores it on the next Info or tournament-end
                        // message.
                        _rebuyOnNextHand = true;
                        cmdRebuy.Content = Dic.Get("GlobalRebuy") + " " + Dic.Get("GlobalNextHand");
                        break;
                    case ServerMsgType.TournamentEndResult:
                    case ServerMsgType.Info:
                        AnimDealer.Stop();
                        CheckVisibilityOfRebuy(me);
                        SetBlindText();
                        break;
                    case ServerMsgType.TimeBankStatus:
                        AnimDealer.Stop();
                        if (msg.IdPlayer == me.Id)
                        {
                            // Shows the seconds of time bank left, with a plural ending when there
                            // is more than one.
                            lblTimebank.Content = Dic.Get("TableTimebank") + ": " + msg.Value + " second" + (msg.Value > 1 ? "s" : "");
                        }
                        break;
                    case ServerMsgType.PlayerPlayStatistic:
                        // Values holds, in order, hands played, hands won, total bet and total
                        // won; profit is computed here as total won minus total bet. For example,
                        // 500 bet and 800 won gives a profit of 300.
                        PlayerHandsPlayed = msg.Values[0].ToString();
                        PlayerHandsWon = msg.Values[1].ToString();
                        PlayerTotalBet = Formatting.FormatNumberWithUnit(msg.Values[2], _table.Currency);
                        PlayerTotalWon = Formatting.FormatNumberWithUnit(msg.Values[3], _table.Currency);
                        PlayerProfit = Formatting.FormatNumberWithUnit(msg.Values[3] - msg.Values[2], _table.Currency);
                        break;
                }
            }
            // The player concerned comes from the message if it carries one, or else from the
            // table by id. It can be null, and only some cases below check for that.
            Player p = msg.PlayerData ?? Table.FindPlayer(msg.IdPlayer);
            switch (msg.Type)
            {
                case ServerMsgType.TipUpgradeResponse:
                    // Value 1 means the tip went through. For this player the stack is set to
                    // Value3, and the announcement names the tipping player; any other value shows
                    // an error box.
                    if (msg.Value == 1)
                    {
                        if (p.Id == Table.MyId)
                            p.Money = msg.Value3;
                        var name = Table.FindPlayer(p.Id).Name;
                        txtTipMessage.Text = String.Format("{0} {1}", name, Dic.Get("DealerStripped"));
                        Storyboard sb = (Storyboard)Resources["Tip2StripMessageAnimation"];
                        sb.Begin(TipMessageHolder);
                    }
                    else
                        WPFMessageBox.Show(this, "There was an error. Try again later.", "Tip 2 Strip", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case ServerMsgType.TipChangeResponse:
                    if (msg.Value == 1)
                    {
                        if (p.Id == Table.MyId)
                            p.Money = msg.Value3;
                        var name = Table.FindPlayer(p.Id).Name;
                        txtTipMessage.Text = String.Format("{0} {1}", name, Dic.Get("DealerReplaced"));
                        Storyboard sb = (Storyboard)Resources["Tip2StripMessageAnimation"];
                        sb.Begin(TipMessageHolder);
                    }
                    else
                        WPFMessageBox.Show(this, "There was an error. Try again later.", "Tip 2 Strip", MessageBoxButton.OK, MessageBoxImage.Error);

                    break;
                // Known errors are shown in the messages area and marked with
                // ServerMsgExt.Handled; other error codes pass through this switch untouched.
                case ServerMsgType.Error:
                    switch ((Error)msg.Value)
                    {
                        case Error.BuyChipsWhilePlaying:
                            ucMessages.SetMessage("Cannot buy chips while playing", null, MessageType.ServerMessage);
                            ServerMsgExt.Handled(msg);
                            break;
                        case Error.HitAndRun:
                        case Error.TableIsStopped:
                            ucMessages.SetMessage(msg.Text);
                            ServerMsgExt.Handled(msg);
                            break;
                        case Error.RebuyRejectedTooManyChips:
                            ucMessages.SetMessage("Cannot rebuy because you have too many chips");
                            ServerMsgExt.Handled(msg);
                            break;
                        case Error.RebuyRejectedMaxLimitAllowed:
                            ucMessages.SetMessage("Cannot rebuy because there is no rebuy available");
                            ServerMsgExt.Handled(msg);
                            break;
                        case Error.RebuyRejectedTimeLimit:
                            ucMessages.SetMessage("Cannot rebuy because you the time limit is expired");
                            ServerMsgExt.Handled(msg);
                            break;
                    }
                    break;
                case ServerMsgType.PlayerWaiting:
                    UpdateWaitingList();
                    // The waiting-over sound plays only when Value is 0, Value2 is 1 and the
                    // message concerns this player.
                    if (msg.Value == 0 && msg.Value2 == 1 && msg.IdPlayer == CPGE.Current.MyId)
                    {
                        SoundPlay.Play(SoundName.WaitingOver, true, this);
                    }
                    break;
                case ServerMsgType.FinalTableWaiting:
                    ucMessages.SetMessage(Dic.Get("WaitingForFinalTable"), new TimeSpan(0, 0, 0, 30));
                    break;

                case ServerMsgType.RunningTwice:
                    AnimDealer.Stop();
                    ucMessages.SetMessage(Dic.Get("OptionRunItTwice"), new TimeSpan(0, 0, 0, 2));
                    break;

                // Values lists the players asked to rebuy. If this player is among them, the rebuy
                // dialog (tournament) or the reload panel (ring) opens; otherwise a pause popup
                // lists the other players' names for Value2 seconds.
                case ServerMsgType.AskPlayerRebuy:
                    if (me != null && msg.Values != null && msg.Values.Contains(me.Id))
                    {
                        if (Table.IsTournament)
                        {
                            divRebuy.DisplayRebuy(Table, DateTime.UtcNow.AddSeconds(msg.Value2));
                        }
                        else
                        {
                            divReload.Display(0);
                            // Cancelling this reload does not sit the player out, unlike a reload
                            // opened by UpdateReload.
                            divReload.SitoutOnCancel = false;
                        }
                    }
                    else if (msg.Values != null)
                    {
                        ShowPause((int)msg.Value2, msg.Values.Select(i => Table.FindPlayerName((int)i)).ToList());
                    }
                    break;
                case ServerMsgType.AskPlayerReEntry:
                    divRebuy.DisplayReEntry(Table, (int)msg.Value);
                    break;
                case ServerMsgType.AskPlayerAddOn:
                    _ucPause.CanBuyAddOn();
                    break;

                case ServerMsgType.BlindLevel:
                    // The blind-increase notice appears only when the current blind differs from
                    // the table's blind; the blind label and timer are refreshed either way.
                    if (Table.BlindCurrent != Table.Blind)
                        ucMessages.SetMessage(String.Format(Dic.Get("TableBlindIncrease"), Table.BlindStr));
                    SetBlindText();
                    // Assigning the context again makes the bidding control recompute its button
                    // amounts for the new blind.
                    ucBidding1.Context = Table; // Refresh amount of button
                    ucPayouts1.SetNextBlindTime(Table.Tour);
                    break;
                case ServerMsgType.Info:
                    ProcessTableInfo(msg.Info);
                    break;
                case ServerMsgType.GameStart:
                    SoundPlay.Play(SoundName.Buzzer, true, this);
                    // Value3 holds the pause length in seconds. On a ring table ShowPause shows
                    // nothing unless it has names to list.
                    ShowPause((int)msg.Value3);
                    break;
                case ServerMsgType.GamePause:
                    AnimDealer.Stop();
                    ShowPause((int)msg.Value3);
                    ucPayouts1.HideTimers(); //In case of pause
                    break;
                case ServerMsgType.SkipNextHand:
                    // The post-big-blind prompt and the sit-out-next-BB box appear so the player
                    // can choose; paying hides the prompt again.
                    Util.SetVisible(gridPostBB, true);
                    Util.SetVisible(cbSitOutNextBB, true);
                    Util.SetEnabled(cbSitOutNextBB, true);
                    break;
                case ServerMsgType.PotResult:
                    AnimDealer.Stop();
                    // Animates the pot in msg.Pot to its winners; see ProcessPotResult.
                    ProcessPotResult(Table, msg.Pot);
                    break;
                case ServerMsgType.MoveToPot:
                    AnimDealer.Stop();
                    // Bets move to the pot first, then the bidding controls refresh for the next
                    // betting round.
                    MoveBidToPot();
                    ucBidding1.Refresh(msg, me);
                    break;
                case ServerMsgType.PlayerTurnChange:
                    AnimDealer.Stop();
                    ucBidding1.Refresh(msg, me);
                    break;

                case ServerMsgType.TournamentEndResult:
                    AnimDealer.Stop();
                    // For this player, Value is the finishing place and Value2 the prize; a prize
                    // of 0 picks the no-prize wording. A finish in place 1 also hides the
                    // tournament timers.
                    if (msg.IdPlayer == Table.MyId)
                    {
                        var prize = msg.Value2 == 0
                            ? Dic.Get("DealerFinishNoPrize")
                            : String.Format(Dic.Get("DealerFinishPrize"), Formatting.FormatNumberWithUnit(msg.Value2, Table.Currency));
                        ucMessages.SetMessage(String.Format(Dic.Get("DealerFinishYou_2"), null, Formatting.Order((int)msg.Value).ToLower(), prize));
                    }
                    if (msg.Value == 1)
                    {
                        ucPayouts1.HideTimers();
                    }
                    break;

                case ServerMsgType.Fold:
                    ProcessFoldMessage(p);
                    // The hand strength is computed again after each fold, because the chance to
                    // win depends on who is still in.
                    EvaluateHand(me);
                    break;
                case ServerMsgType.BidAllIn:
                case ServerMsgType.BidAnte:
                case ServerMsgType.BidSmallBlind:
                case ServerMsgType.BidBigBlind:
                case ServerMsgType.BidCheck:
                case ServerMsgType.BidBet:
                case ServerMsgType.BidCall:
                case ServerMsgType.BidRaise:
                    // An all-in can change whether chat is allowed, so chat is rechecked before
                    // the bet is drawn.
                    if (msg.Type == ServerMsgType.BidAllIn)
                        CheckChatEnable();
                    AnimDealer.Stop();
                    if (p != null)
                    {
                        // The bet control at the player's screen position shows msg.Value, and the
                        // total pot label is refreshed with it.
                        _bidsUi[Table.GetPositionFromRank(p.Rank)].SetAmount(msg.Value);
                        DisplayTotalPotValue();
                    }
                    else
                    {
                        HandLogger.LogError($"Missing player '{msg.PlayerData?.Name ?? "???"}' #{msg.IdPlayer}", Table.Info);
                    }
                    ucBidding1.Refresh(msg, me);
                    break;
                case ServerMsgType.ReturnBackMoney:
                    // Money handed back redraws the bet control at the player's position from the
                    // player's current bet.
                    _bidsUi[Table.GetPositionFromRank(p.Rank)].SetAmount(p.MoneyBid);
                    break;
                case ServerMsgType.PlayerTakeSeat:
                    // When this player takes a seat and has a preferred seat for this table size,
                    // the table is redrawn from Info right away.
                    if (msg.IdPlayer == CPGE.Current.MyId)
                    {
                        int? seat = SettingsUser.Current.GetPreferedSeat(Table.NbSeats);
                        if (seat != null)
                        {
                            ProcessTableInfo(Table.Info);
                        }
                    }
                    if (msg.IdPlayer == CPGE.Current.MyId)
                    {
                        UpdateWaitingList();
                        UpdateReload();
                    }
                    break;
                case ServerMsgType.PlayerBuyChips:
                    // The stack is set to the bought amount. For this player the reload panel
                    // closes and the add-on offer is removed from any pause popup; for others
                    // their name leaves the popup's waiting list.
                    p.Money = msg.Value;
                    if (p.Id == Table.MyId)
                    {
                        Util.SetVisible(divReload, false);
                        if (_ucPause != null)
                            _ucPause.RemoveAddOnOption();
                    }
                    else
                    {
                        if (_ucPause != null)
                            _ucPause.RemoveWaitingName(p.Name);
                    }
                    break;
                case ServerMsgType.PlayerDoNotRebuy:
                    if (_ucPause != null && p != null)
                    {
                        _ucPause.RemoveWaitingName(p.Name);
                    }
                    break;
                case ServerMsgType.DealerTipStatus:
                    // Text carries the dealer image URL, Value2 the strip price and Value3 the
                    // replace price. Raising both price properties and requerying commands updates
                    // the tip buttons' labels and enabled state.
                    SetNewDealerImage(msg.Text);
                    _tipToStripPrice = msg.Value2;
                    _tipToReplacePrice = msg.Value3;

                    OnPropertyChanged("TipToStripPrice");
                    OnPropertyChanged("TipToReplacePrice");
                    CommandManager.InvalidateRequerySuggested();
                    break;
                case ServerMsgType.PlayerStatus:
                    // Only this player's own status changes are applied, and only while seated.
                    if (msg.IdPlayer == CPGE.Current.MyId && me != null)
                        PlayerStatusChange((PlayerStatus)msg.Value);
                    break;
                case ServerMsgType.CommunityCards:
                    publicCards.SetCards(msg.Cards, msg.CommunityCardsR2T1, msg.CommunityCardsR2T2);
                    break;

                case ServerMsgType.HandStart:
                    // Resets the view for a new hand: hand strength and sit-out options for seated
                    // players, bets at 0, empty board, deal counter and win total back at 0, and
                    // the pause popup hidden.
                    Util.SetVisible(ucHandStrength, me != null && SettingsProgram.ShowHandStrenght);
                    Util.SetVisible(cbSitOutNextHand, me != null);

                    ucBidding1.HasBetThisRound = false;
                    publicCards.SetCards(null, null, null);
                    foreach (var u in _bidsUi)
                    {
                        u.SetAmount(0);
                    }
                    // Value carries the new hand number.
                    SetHandNumberText((int)msg.Value);

                    SoundPlay.Play(SoundName.ShufflingCards, this);
                    RemoveArtifacts();
                    _playerIndex = 0;
                    _amountWonThisRound = 0;
                    _cardsDestinationFirstCard.Clear();
                    _cardsDestinationSecondCard.Clear();
                    Util.SetVisibleOrHidden(_ucPause, false);
                    if (me != null)
                        PlayerStatusChange(me.Status);
                    CheckChatEnable();
                    UpdateWaitingList();
                    break;
                case ServerMsgType.GameStatusChanged:
                    GameStatusChange(msg, me);
                    ucBidding1.Refresh(msg, me);
                    EvaluateHand(me);
                    break;
                // Only the seat change is animated here; ProcessTableInfo shows the dealer spots
                // themselves.
                case ServerMsgType.Dealer:
                    // An unknown dealer id shows and moves no button.
                    Player dealer = Table.FindPlayer(msg.IdPlayer);
                    if (dealer != null)
                    {
                        Util.SetVisible(imgDealer, true);
                        AnimationDealerButton(dealer.Rank);
                    }
                    break;

                case ServerMsgType.SendCardHidden:
                    // A hidden card flies from a fixed point near the top middle of the table to
                    // the player's newest card slot. For example, a player holding 2 cards
                    // receives the animation for card index 1.
                    AnimDealer.Animate();
                    // A viewer who is not in the hand loses the pause popup as soon as cards are
                    // dealt.
                    if (me == null || !me.IsPlaying)
                        Util.SetVisible(_ucPause, false);
                    if (p.Cards == null) { break; }
                    var ucp = _playersUi[Table.GetPositionFromRank(p.Rank)];
                    p.Index = _playerIndex++;

                    int cardIndex = (p.Cards.Count - 1);
                    Point initialcardPosition = new Point(400, 100);

                    SoundPlay.Play(SoundName.DealCard, this);

                    // Deals take 200 ms, or happen at once under hand logging.
                    int milliseconds = 200;
                    if (HandLogger.EnableHandLogging)
                        milliseconds = 0;
                    SendCard(initialcardPosition.X, initialcardPosition.Y, ucp.GetCardCoordinate(cardIndex), milliseconds, new CardMovingData() { UcPlayer = ucp, CardIndex = cardIndex });

                    break;

                case ServerMsgType.SendAllCardsToPlayer:
                    Util.SetVisible(gridPostBB, false);
                    EvaluateHand(me);
                    // The player's dealt cards are recorded for the replayer under the current
                    // hand number.
                    if (me?.Cards != null)
                        ucReplayer.AddHand(Table.Info.HandNumber, me.Cards);
                    break;
                case ServerMsgType.Chat:
                    ProcessChatMessage(msg);
                    break;
                case ServerMsgType.AskShowCard:
                    ucMuckCtrl.Display(msg, Table.Info.HandNumber);
                    break;
                case ServerMsgType.MTTTableAssigned:
                    // When this player is moved to another tournament table, the window closes
                    // without confirmation. Otherwise, a table left with no players shows a
                    // collapse notice.
                    if (msg.IdPlayer == Table.MyId)
                    {
                        _forceClose = true;
                        this.Close();
                    }
                    else if (Table.Info != null && Table.Info.Players.Count(pl => pl != null) == 0)
                    {
                        ucMessages.SetMessage(Dic.Get("TournamentCollapse"), Dic.Get("TableLeaveTitle"), MessageType.Collapse);
                    }
                    break;
                case ServerMsgType.VariantChanged:
                    // The variant label and the mix-table banner change, then the banner animation
                    // and a notification sound play.
                    DisplayVariant();
                    tbMixTableVariant.Text = VariantTypeUtil.TypeToString(Table.Variant);
                    var anim = (Storyboard)this.Resources["MixTableTextAnimation"];
                    anim.Begin(MixTableText);

                    SoundPlay.Play(SoundName.Notification, this);
                    break;
                case ServerMsgType.EndOfHand:
                    // Between hands the total-pot label, the dealer button, the pots and the rake
                    // text are cleared.
                    Util.SetVisible(lblTotalPot, false);
                    Util.SetVisible(imgDealer, false);
                    RemoveArtifacts();
                    break;
            }
        }

        #endregion

        /// <summary>
        /// The URL must be absolute, or the Uri constructor throws. Under hand logging the image is
        /// left unchanged.
        /// </summary>
        private void SetNewDealerImage(String imageUrl)
        {
            if (HandLogger.EnableHandLogging == false)
                DealerImage = new BitmapImage(new Uri(imageUrl, UriKind.Absolute));
        }

        /// <param name="waitingOn">List of player name waiting or in pause. Could be null.</param>
        private bool ShowPause(int nbSecond, List<string> waitingOn = null)
        {
            // Returns whether a pause popup was shown. On ring tables one appears only with names
            // to list; otherwise each call adds a new ucGamePause to Popups with its end time, and
            // _ucPause refers to the newest one.
            DateTime endPause = DateTime.Now.AddSeconds(nbSecond);
            if (this.Table.Type == TableType.Ring && (waitingOn == null || waitingOn.Count == 0))
            {
                return false;
            }
            _ucPause = new ucGamePause(false);
            _ucPause.Setup(endPause, waitingOn, _table.IsTournament ? _table.Tour.Summary.IsInBreak : false, _table, divRebuy);

            Popups.Children.Add(_ucPause);
            return true;
        }

        /// <summary>
        /// Animates a folded hand: one card back per card in the variant flies from the player's
        /// second card slot to the player's bet spot, turned along the direction of travel with a
        /// little random tilt and offset. The player must not be null.
        /// </summary>
        private void ProcessFoldMessage(Player p)
        {
            var speed = Util.Rnd.Next(300, 500);
            var destination = _bidsUi[Table.GetPositionFromRank(p.Rank)];
            Point startPoint = _playersUi[Table.GetPositionFromRank(p.Rank)].GetCardCoordinate(1);

            double dx = destination.OriginalPosition.X;
            double dy = destination.OriginalPosition.Y;

            // Angle in radians from the start point to the destination; it is turned into degrees,
            // rotated 90 degrees and tilted by a random amount from Util.Rnd below.
            double angle = Math.Atan2(dy - startPoint.Y, dx - startPoint.X);
            double wcard = 22;
            // Seats of rank 0 to 2 get 21 px cards, 5 to 7 get 23 px and the rest 22 px. The
            // height keeps the 50:70 card ratio, for example 22 * 70 / 50 = 30.8.
            if (p.Rank == 0 || p.Rank == 1 || p.Rank == 2)
                wcard--;
            else if (p.Rank == 5 || p.Rank == 6 || p.Rank == 7)
                wcard++;
            double hcard = wcard * 70 / 50;

            for (int i = 0; i < Table.NbCards; i++)
            {
                Image card = new Image()
                {
                    Source = CardExt.ImageBack,
                    Width = wcard,
                    Height = hcard
                };

                // Hidden cards are still placed and tracked, so turning the setting off later
                // shows them again.
                if (SettingsUser.Current.HideFoldedCards == true)
                    card.Visibility = Visibility.Collapsed;

                RotateTransform transform = new RotateTransform(1, card.Width / 2, card.Height / 2)
                {
                    Angle = 90 + (angle * 180 / Math.PI) + Util.Rnd.Next(-15, 15)
                };
                card.RenderTransform = transform;
                canvasTable.Children.Add(card);
                _foldedCardOnTable.Add(card);
                Canvas.SetLeft(card, startPoint.X);
                Canvas.SetTop(card, startPoint.Y);
                // Z-index 1 keeps folded cards below pots (25) and dealt cards (100).
                Panel.SetZIndex(card, 1);

                AnimationUtil.MoveTo(card, new Point
                {
                    X = dx + 30 + Util.Rnd.Next(-4, 4),
                    Y = dy + 33 + Util.Rnd.Next(-4, 4)
                }, TimeSpan.FromMilliseconds(speed));
            }
        }

        /// <summary>
        /// Moves imgDealer to the dealer spot image at the seat shown for that rank, in 500 ms or
        /// at once under hand logging. The player's first card coordinate is also stored in
        /// _dealerPos.
        /// </summary>
        private void AnimationDealerButton(int rank)
        {
            Image dealerSpot = _dealerUi[Table.GetPositionFromRank(rank)];
            _dealerPos = _playersUi[Table.GetPositionFromRank(rank)].GetCardCoordinate(0);

            int milliseconds = 500;
            if (HandLogger.EnableHandLogging)
                milliseconds = 0;
            AnimationUtil.MoveTo(imgDealer, new Point
            {
                X = Canvas.GetLeft(dealerSpot),
                Y = Canvas.GetTop(dealerSpot)
            }, TimeSpan.FromMilliseconds(milliseconds));
        }

        /// <summary>
        /// Applies a change of betting round: new community cards are drawn and the hand evaluated,
        /// the board clears at the end of a hand, cards sound on flop, turn and river, and the
        /// sit-out-next-BB and leave-seat buttons are set again.
        /// </summary>
        private void GameStatusChange(ServerMsg msg, Player me)
        {
            if (msg.Cards != null && msg.Cards.Count > 0)
            {
                AnimDealer.AnimateShort();
                publicCards.SetCards(Table.Info.PublicCards);
                EvaluateHand(me);
            }

            // WaitingPlayers marks the start of a new hand. The board and folded cards are cleared,
            // and the finished hand is handed to the replayer.
            if (msg.Value == (long)GameStatus.WaitingPlayers)
            {
                // publicCards.SetCards(null) empties the board for the next hand.
                publicCards.SetCards(null);
                RemoveFoldedCards();
                if (me != null)
                    ucReplayer.HandCompleted(Table.Info.HandNumber);
            }
            else if (Table.Info.Status == GameStatus.Flop || Table.Info.Status == GameStatus.Turn || Table.Info.Status == GameStatus.River)
            {
                RemoveFoldedCards();
                if (SettingsUser.Current.PlayCardsSound == true)
                {
                    foreach (Card c in msg.Cards)
                        SoundPlay.Play(c, this);
                }
                else
                {
                    SoundPlay.Play(SoundName.DealCard, this);
                }
            }
            // For example, a ring table where this player is Ready, 3 players started the hand and
            // the status is PreFlop shows the box; heads-up or between hands it is hidden.
            bool postBb = !Table.IsTournament && me != null && me.Status == PlayerStatus.Ready && Table.NbPlayersStartOfHand > 2 && Table.Info.Status != GameStatus.WaitingPlayers;
            Util.SetVisible(cbSitOutNextBB, postBb);

            // Hidden on every status change; PlayerStatusChange shows it again only when the
            // player is Ready and the table is waiting for players.
            Util.SetVisible(cmdLeaveSeat, false);
        }

        #region Utility functions

        /// <summary>
        /// Hides every pot control, clears the rake text and refreshes the total-pot label from the
        /// table's current total.
        /// </summary>
        private void RemoveArtifacts()
        {
            _potsUi.ForEach(p => p.Visibility = Visibility.Hidden);
            lblRake.Content = null;
            DisplayTotalPotValue();
        }

        /// <summary>
        /// Takes each folded card off the canvas before clearing the list, since clearing the list
        /// alone would leave the images drawn.
        /// </summary>
        private void RemoveFoldedCards()
        {
            foreach (Image card in _foldedCardOnTable)
            {
                canvasTable.Children.Remove(card);
            }
            _foldedCardOnTable.Clear();
        }

        /// <summary>
        /// Makes a pot control, adds it to the canvas and appends it to _potsUi. A seat index of -1
        /// ties it to no seat, OnMove credits the winner when it arrives, and z-index 25 puts it
        /// over folded cards and under dealt cards.
        /// </summary>
        private ucAmount CreatePot(String name)
        {
            ucAmount pot = new ucAmount();
            pot.OnMove += ucPot_OnMove;
            pot.Name = name;
            pot.SetContext(Table.CurrencyPlay, Table.Blind, -1);
            pot.DisplayTextForPot = true;
            canvasTable.Children.Add(pot);
            _potsUi.Add(pot);
            Canvas.SetTop(pot, _potTop);
            Panel.SetZIndex(pot, 25);
            pot.Visibility = Visibility.Visible;
            return pot;
        }

        /// <param name="withRake">If equal true then rake will be added to the total</param>
        private void DisplayTotalPotValue(bool withRake)
        {
            // Starts from the table total and adds every pot's rake when asked. A total of 0 hides
            // the label; otherwise it shows the amount without decimals when they are zero.
            long total = Table.Total;
            if (withRake)
                total += Table.Info.PotsDetails.Sum(p => p.AmountRake);
            Util.SetVisible(lblTotalPot, total > 0);
            if (total > 0)
            {
                lblTotalPot.Content = string.Format(Dic.Get("TableTotalPot"), Formatting.FormatNumberWithUnit(total, Table.CurrencyPlay, FormatingMode.SkipDecimalIfZero));
            }
        }

        /// <summary>
        /// Uses the program-wide rake setting, so the total shown matches the pot amounts.
        /// </summary>
        private void DisplayTotalPotValue()
        {
            DisplayTotalPotValue(SettingsProgram.DisplayPotWithRakeIncluded);
        }

        /// <summary>
        /// Animates every standing bet into the pot area. Each bet control gets a copy that slides
        /// to (PotLeft, _potTop), and the original is reset to the player's current bet, or 0 for
        /// an empty seat. Only the last animation gets a completion handler, which then refreshes
        /// the pot values; with no bet above zero, nothing moves and the pots are not refreshed
        /// here.
        /// </summary>
        private void MoveBidToPot()
        {
            ucBidding1.HasBetThisRound = false; //Reset BB Option

            // Make sure there is enough pot for everyone to get a pot once everything is finished
            for (int i = 0; i < Table.Info.PotsDetails.Count; i++)
            {
                // Pot controls are made for every pot first, so UpdatePotsValue finds one per pot
                // when the animation ends.
                if (_potsUi.Count <= i)
                {
                    CreatePot("pot" + i);
                }
            }

            // Get the list of amount to move to the pots
            int counter = 0;
            // Only bets above zero are moved, and counter tracks which of them is last so the
            // completion handler is attached once.
            List<ucAmount> bids = _bidsUi.Where(u => u.Amount > 0).ToList();

            foreach (ucAmount bidUi in bids)
            {
                ucAmount bid = new ucAmount
                {
                    Flip = bidUi.Flip
                };
                canvasTable.Children.Add(bid);
                Canvas.SetLeft(bid, Canvas.GetLeft(bidUi));
                Canvas.SetTop(bid, Canvas.GetTop(bidUi));
                Panel.SetZIndex(bid, Panel.GetZIndex(bidUi));
                // Seat index -1 marks the copy as belonging to no seat; it exists only for the
                // slide.
                bid.SetContext(Table.CurrencyPlay, Table.Blind, -1);
                bid.SetAmount(bidUi.Amount, 0, true);

                PokerGameServer.Player p = Table.GetPlayerAtPosition(bidUi.SeatIndex);
                if (p != null)
                {
                    bidUi.SetAmount(p.MoneyBid);
                }
                else
                {
                    bidUi.SetAmount(0);
                }

                // execute on completion of storyboard
                EventHandler eh = null;
                if (counter == bids.Count - 1)
                    eh = BidToPotAnimation_Completed;

                AnimationUtil.MoveTo(bid, new Point
                {
                    X = PotLeft,
                    Y = _potTop,
                }, ucAmount.TimeSpanAnimationMoveChips, true, eh);

                counter++;
            }
        }

        /// <summary>
        /// Runs after the last bet arrives; the pot refresh is done synchronously on the dispatcher
        /// at Render priority.
        /// </summary>
        private void BidToPotAnimation_Completed(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                UpdatePotsValue();
                DisplayTotalPotValue();
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Sets each pot's amount and position from Info.PotsDetails and totals the rake. Ordinary
        /// pots are centred around PotLeft: for 3 pots, 300 - 200 / 2 = 200, plus (3 / 2) * 100 =
        /// 300, giving 300, 400 and 500; for 2 pots, 250 + 100 = 350, giving 350 and 450; a single
        /// pot stays at 300.
        /// </summary>
        private void UpdatePotsValue()
        {
            int nbPot = Table.Info.PotsDetails.Count;
            double gapBetweenPot = (nbPot - 1) * DistanceBetweenPots;
            double potLeft = PotLeft - gapBetweenPot / 2;
            if (nbPot > 1) //If there are more than one pot center the pot on the table
                potLeft += ((nbPot / 2) * DistanceBetweenPots);

            long amountRake = 0;
            for (int i = 0; i < nbPot; i++)
            {
                if (_potsUi.Count <= i)
                {
                    // A unique name from a new GUID; since CreatePot appends, the pot at index i
                    // exists right after this call.
                    CreatePot("missingpot" + Guid.NewGuid().ToString("N"));
                }
                var tablepot = Table.Info.PotsDetails[i];
                long potValue = SettingsProgram.DisplayPotWithRakeIncluded ? tablepot.AmountIncludingRake : tablepot.Amount;
                ucAmount pot = _potsUi[i];
                pot.SetAmount(potValue, 0);
                // Run-it-twice pots are flipped and placed at left 150 (20 px further for an Omaha
                // low pot and 20 px less for an Omaha high pot), the first series 10 px above the
                // board and the second 65 px below it.
                if (tablepot.IsR2TSerie1 || tablepot.IsR2TSerie2)
                {
                    double top = Canvas.GetTop(publicCards);
                    pot.Flip = true;
                    int left = 150;
                    if (tablepot.OmahaLow)
                    {
                        left += 20;
                    }
                    else if (tablepot.OmahaHi)
                    {
                        left -= 20;
                    }
                    if (tablepot.IsR2TSerie1)
                    {
                        Canvas.SetLeft(pot, left);
                        Canvas.SetTop(pot, top - 10);
                    }
                    else
                    {
                        Canvas.SetLeft(pot, left);
                        Canvas.SetTop(pot, top + 65);
                    }
                }
                else
                {
                    Canvas.SetLeft(pot, potLeft + (DistanceBetweenPots * i));
                    Canvas.SetTop(pot, _potTop);
                }
                amountRake += tablepot.AmountRake;
            }
            lblRake.Content = "Rake: " + Formatting.FormatNumber(amountRake, Table.CurrencyPlay);
        }

        #endregion

        #region Control Event handler

        /// <summary>
        /// Travels with a dealt-card image so the completion callback in SendCard can tell the
        /// right seat control which card index arrived.
        /// </summary>
        public class CardMovingData
        {
            public int CardIndex { get; set; }

            public ucPlayer UcPlayer { get; set; }
        }

        /// <summary>
        /// Adds chat for this table to the chat control. While another tab is selected the unread
        /// badge counts up; with the chat tab selected it stays hidden at 0.
        /// </summary>
        private void ProcessChatMessage(ServerMsg msg)
        {
            if (msg.IdTable == Table.Id)
            {
                ucChat.AddMessage(msg);

                if (tabs.SelectedItem != tabChat)
                {
                    borderChatCounter.Visibility = Visibility.Visible;
                    _chatCounter++;
                }
                else
                {
                    borderChatCounter.Visibility = Visibility.Hidden;
                    _chatCounter = 0;
                }
                tbChatCounter.Text = _chatCounter.ToString();
            }
        }

        /// <summary>
        /// Animates one finished pot to its winners. An index with no pot control, or a result with
        /// no winners, does nothing. With several winners the pot is split into one control per
        /// winner, each moves to its winner's seat, and the winning cards, banner text and sounds
        /// are shown for each.
        /// </summary>
        private void ProcessPotResult(Table table, PotResult potResult)
        {
            if (_potsUi.Count - 1 < potResult.IndexPot)
                return;

            // Pots are taken from winnerPots by winner index, so at least one winner is needed.
            if (potResult.Winners.Count == 0) //Happen when there is an error on the server side.
                return;

            // The rake-included amount is set on the pot first, and the total label drops the
            // rake, so what moves to the winners is what they receive.
            ucAmount pot = _potsUi[(int)potResult.IndexPot];

            if (SettingsProgram.DisplayPotWithRakeIncluded)
            {
                pot.SetAmount(potResult.Amount, 0, true);
                DisplayTotalPotValue(false);
            }

            List<ucAmount> winnerPots = new List<ucAmount>();
            winnerPots.Add(pot);

            // Every share uses the first winner's MoneyWin. For example, 3 winners with 50 each
            // leave the pot at 50 and add two split pots of 50 at the same left; a pot with no
            // left set uses 100.
            if (potResult.Winners.Count > 1)
            {
                long division = potResult.Winners[0].MoneyWin;
                pot.SetAmount(division);
                for (int i = 1; i < potResult.Winners.Count; i++)
                {
                    ucAmount newpot = CreatePot("split" + i + "of" + pot.Name);
                    newpot.SetAmount(division);
                    double left = Canvas.GetLeft(pot);
                    if (double.IsNaN(left))
                        left = 100;
                    Canvas.SetLeft(newpot, left);
                    winnerPots.Add(newpot);
                }
            }

            int index = 0;
            foreach (PlayerHand p in potResult.Winners)
            {
                // Only this player's wins in pots contested by more than one player count toward
                // the applause. For example, with a current blind of 10, winnings above 2000 in
                // one hand play it once.
                if (p.IdPlayer == Table.MyId && potResult.NbPlayer > 1)
                {
                    _amountWonThisRound += p.MoneyWin;
                    if ((SettingsUser.Current.MuteApplause == false) && _amountWonThisRound > Table.BlindCurrent * 200)
                    {
                        SoundPlay.Play(SoundName.Congratulation, this);
                        _amountWonThisRound = int.MinValue;
                    }
                }

                // The index moves on before a departed winner is skipped, so later winners still
                // get their own pot control.
                ucAmount potTotal = winnerPots[index++];
                Player pPot = Table.FindPlayer(p.IdPlayer);
                // A winner who left his seat is skipped; the winners after him are still animated.
                if (pPot == null)
                    continue;
                int position = Table.GetPositionFromRank(pPot.Rank);
                var ucWinner = _playersUi[position];
                var cardToFlip = new List<Card>();
                if (p.Cards != null) cardToFlip.AddRange(p.Cards);
                if (p.Breakers != null) cardToFlip.AddRange(p.Breakers);
                // Winning cards are highlighted on the board series that matches the run-it-twice
                // series of the pot, or on the shared board.
                var whichCardsFlip = CardsSeries.Community;
                if (potResult.IsR2TSerie1)
                    whichCardsFlip = CardsSeries.Serie1;
                else if (potResult.IsR2TSerie2)
                    whichCardsFlip = CardsSeries.Serie2;
                publicCards.SetWinningCards(cardToFlip, whichCardsFlip);
                ucWinner.SetWinningCards(cardToFlip);

                potTotal.WinInfo = p;
                ucAmount bid = _bidsUi[Table.GetPositionFromRank(pPot.Rank)];
                // The pot starts near this winner's bet spot, shifted 30 px left, and ends over
                // the winner's seat, 50 px down; on arrival it raises OnMove, which credits the
                // winner.
                potTotal.MoveTo(
                    Canvas.GetLeft(bid) - 30,
                    Canvas.GetTop(bid),
                    Canvas.GetLeft(ucWinner),
                    Canvas.GetTop(ucWinner) + 50);

                var winner = Table.FindPlayer(potTotal.WinInfo.IdPlayer);

                tbWinnerName.Text = winner.Name;
                // Hand types up to High show only "won the pot!"; better hands name the hand type.
                if (potTotal.WinInfo.HandResult <= HandType.High)
                {
                    tbWinsWith.Text = "won the pot!";
                    tbWinningHand.Text = "";
                }
                else
                {
                    tbWinsWith.Text = "won with a";
                    tbWinningHand.Text = ResourceManager.HandTypeToString(potTotal.WinInfo.HandResult);
                }

                // The user's setting wins when set; otherwise the program default decides, and
                // hand logging always skips the animation.
                if (HandLogger.EnableHandLogging == false && (SettingsUser.Current.ShowWinningAnimatioin ?? SettingsProgram.ShowWinningAnimation))
                {
                    var sb = (Storyboard)this.Resources["WinningAnimation"];
                    sb.Begin(WinningText);
                }

                if (!(SettingsUser.Current.MuteWinningSound ?? SettingsProgram.MuteWinningSoundDefault))
                {
                    SoundPlay.Play(SoundName.WinnerSound, this);
                }
            }
        }

        /// <summary>
        /// Raised when a pot reaches its winner. The seat's shown stack grows by the winner's
        /// MoneyWin with an animation; a winner who is no longer at the table is skipped.
        /// </summary>
        private void ucPot_OnMove(object sender, EventArgs e)
        {
            PlayerHand p = (sender as ucAmount).WinInfo;

            Player player = Table.FindPlayer(p.IdPlayer);
            if (player == null)
                return;

            ucPlayer winnerUi = _playersUi[Table.GetPositionFromRank(player.Rank)];
            winnerUi.SetAmountWithAnimation(winnerUi.Amount + p.MoneyWin);
        }


        /// <summary>
        /// Size is saved only in the normal state, so a maximized size never replaces the stored
        /// window size.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                SettingsLocal.Current.TableWidth = (int)this.Width;
                SettingsLocal.Current.TableHeight = (int)this.Height;
                SettingsLocal.Current.Save();
            }
        }
        #endregion

        /// <summary>
        /// Updates the controls for this player's new status, then rechecks chat and the leave-seat
        /// button.
        /// </summary>
        private void PlayerStatusChange(PlayerStatus status)
        {
            switch (status)
            {
                case PlayerStatus.Ready:
                    Util.SetVisible(cmdImBack, false);
                    Util.SetVisible(divReload, false);
                    // The sit-out-next-hand box shows when the program always allows it or when
                    // more than one player is playing the hand; a Ready status also unchecks it.
                    Util.SetVisible(cbSitOutNextHand, SettingsProgram.AlwaysShowSitOutNextHand || this.Table.NbPlayerPlayingTheHand > 1);
                    cbSitOutNextHand.IsChecked = false;
                    // The tip button appears only on ring tables whose summary allows tips and
                    // when the program enables the feature.
                    Util.SetVisible(btnTip2Strip, SettingsProgram.IsTip2StripAvailable && !Table.IsTournament && Table.SummaryRing.CanTip == true);
                    break;
                case PlayerStatus.Cashier:
                    UpdateReload();
                    break;
                case PlayerStatus.SitoutNextHand:
                    Util.SetVisible(btnTip2Strip, false);
                    Util.SetVisible(cbSitOutNextHand, false);
                    Util.SetVisible(cbSitOutNextBB, false);
                    break;
                case PlayerStatus.Sitout:
                    Util.SetVisible(cbSitOutNextBB, false);
                    Util.SetVisible(cbSitOutNextHand, false);
                    Util.SetVisible(ucHandStrength, false);
                    Util.SetVisible(cmdImBack, true);
                    _blinkAnimation.Begin(cmdImBack);
                    break;
            }
            CheckChatEnable();
            // Leaving the seat is offered only to a Ready player between hands.
            bool visibleLeaveSeat = status == PlayerStatus.Ready && Table.Info.Status == GameStatus.WaitingPlayers;
            Util.SetVisible(cmdLeaveSeat, visibleLeaveSeat);
        }

        #region Wait on next position
        private void cmdWait_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until UpdateWaitingList runs again on a PlayerWaiting
            // message and shows the updated state. Value2 1 joins the list; the stop button sends
            // 0 to leave it.
            cmdWait.IsEnabled = false;
            CPGE.Current.Send(new ClientMsg() { Type = ClientMsgType.TableSetWaiting, IdTable = Table.Id, Value2 = 1 });
        }

        private void cmdWaitStop_Click(object sender, RoutedEventArgs e)
        {
            cmdWaitStop.IsEnabled = false;
            CPGE.Current.Send(new ClientMsg() { Type = ClientMsgType.TableSetWaiting, IdTable = Table.Id, Value2 = 0 });
        }
        #endregion

        #region Setting

        /// <summary>
        /// Reapplies user settings after they are saved, queued onto the dispatcher. Redoing the
        /// layout also copies the shape setting onto Table.IsRaceTrack, which is why the shape
        /// comparison below sees the new value; it runs only when a background is set.
        /// </summary>
        void Current_SettingsSaving(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!string.IsNullOrWhiteSpace(SettingsUser.Current.TableBackground))
                    SetBackgroudAndPlaceObject();

                bool hideFoldedCards = SettingsUser.Current.HideFoldedCards == true;
                foreach (Image card in _foldedCardOnTable)
                {
                    Util.SetVisible(card, !hideFoldedCards);
                }
                // A changed preferred seat is stored and the table is redrawn, which rotates the
                // seats around it.
                if (_preferedSeatAtLoading != SettingsUser.Current.GetPreferedSeat(Table.NbSeats))
                {
                    _preferedSeatAtLoading = SettingsUser.Current.GetPreferedSeat(Table.NbSeats);
                    ProcessTableInfo(Table.Info);
                }
                if (_templateRacetrackAtLoading != Table.IsRaceTrack)
                {
                    ProcessTableInfo(Table.Info);
                    _templateRacetrackAtLoading = Table.IsRaceTrack;
                }
            }));
        }
        #endregion

        /// <summary>
        /// Close raises Closing before returning, so _isClose already tells whether Window_Closing
        /// let the close go ahead.
        /// </summary>
        public bool RequestClose()
        {
            this.Close();
            return _isClose;
        }

        /// <summary>
        /// Decides whether the window may close and marks this player as leaving. Replays and
        /// detached tables close freely. Otherwise the user may be asked, and Cancel keeps the
        /// window open.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Table == null || Table.IsReplay)
                return;

            //Leave the seat when clicking the button closing
            if (Table.Info != null && Table.Info.Players.All(p => p == null) || Table.IsTournament)
            {
                // With no player seated, or at any tournament table, no confirmation is asked.
                _forceClose = true;
            }
            // The user's choice about confirmations wins when set; otherwise the program default
            // applies.
            bool confirmClosing = !_forceClose && SettingsUser.Current.AskConfirmationBeforeTableClosing.GetValueOrDefault(SettingsProgram.AskConfirmationBeforeTableClosing);
            bool leave = true;
            Player me = Table.Me;
            // A Ready player during a hand, while connected, gets a three-way question; only Yes
            // closes.
            if (confirmClosing && me != null && me.Status == PlayerStatus.Ready && Table.IsHandCurrentlyPlaying && CPGE.Current.IsConnected) //Player going to play, could lost
            {
                leave = WPFMessageBox.Show(this, Dic.Get("TableLeaveDuringHand"), Dic.Get("TableLeaveTitle"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes;
            }
            else if (confirmClosing) //Player isn't playing and Can leave freely
            {
                // Otherwise the simple question applies. On Yes, a ring table is left at once and
                // this player is marked LeftNextHand locally; on No the close is cancelled.
                if (WPFMessageBox.Show(this, Dic.Get("TableLeaveMsg"), Dic.Get("TableLeaveTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (Table.Type == TableType.Ring)
                    {
                        CPGE.Current.Send(ClientMsg.LeaveTable(Table.Id));
                        if (Table.Me != null)
                            Table.Me.Status = PlayerStatus.LeftNextHand;
                    }
                }
                else
                {
                    leave = false;
                }
            }
            if (leave)
            {
                // Every accepted close also sets this player to LeftNextHand on the server;
                // Window_Closed then sends the leave message.
                CPGE.Current.ChangeStatus(Table.Id, PlayerStatus.LeftNextHand);
                _isClose = true;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Show a card animation to a destination on the canvas
        /// </summary>
        /// <param name="to">Target location</param>
        /// <param name="destination">Used on the card animation callback</param>
        private void SendCard(double fromX, double fromY, Point to, int timeSendCardMs, CardMovingData destination)
        {
            // A start point that is NaN, as Canvas.GetLeft returns for an element never placed, is
            // replaced by 0 so the card starts at the canvas edge.
            if (double.IsNaN(fromX))
                fromX = 0;
            if (double.IsNaN(fromY))
                fromY = 0;

            Image cardMoving = new Image();
            cardMoving.Source = CardExt.ImageBack;
            cardMoving.Stretch = Stretch.Uniform;
            cardMoving.Height = 70;
            cardMoving.Width = 50;
            // A 50x70 card back is drawn at z-index 100 so it flies over pots and folded cards; on
            // arrival the seat control is told which card index landed.
            cardMoving.Tag = destination;
            canvasTable.Children.Add(cardMoving);
            Canvas.SetLeft(cardMoving, fromX);
            Canvas.SetTop(cardMoving, fromY);
            Panel.SetZIndex(cardMoving, 100);

            AnimationUtil.MoveTo(cardMoving, to, TimeSpan.FromMilliseconds(timeSendCardMs), true, (a, b) =>
            {
                destination.UcPlayer.ReportAnimationComplete(destination.CardIndex);
            });
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Activating the window stops any taskbar flashing started for it.
            Util.FlashWindowStop(this);
        }

        /// <summary>
        /// Shows this player's current hand and win chance. It stays hidden in replays, without
        /// cards or while any card is face down. Otherwise the chance is computed on a background
        /// task and the labels are updated on the dispatcher.
        /// </summary>
        private void EvaluateHand(Player me)
        {
            if (Table.IsReplay || (me?.Cards == null || me.Cards.Any(c => c.IsHidden == true)))
            {
                Util.SetVisibleDispatch(ucHandStrength, false);
                return;
            }
            Task.Factory.StartNew(() =>
            {
                // With one card or none there is nothing to rate, so the panel is hidden and its
                // text cleared.
                if ((me.Cards == null) || (me.Cards.Count <= 1))
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Util.SetVisibleDispatch(ucHandStrength, false);
                        ucHandStrength.lblCurrentHand.Text = null;
                    }));
                    return;
                }

                Hand best;
                // The best hand comes back through the out parameter; a null best leaves the panel
                // unchanged.
                double chanceToWin = Table.ChanceToWin(out best);
                if (best != null)
                {

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (best.Best.Count > 0)
                        {
                            Util.SetVisibleDispatch(ucHandStrength, SettingsProgram.ShowHandStrenght);
                            ucHandStrength.lblCurrentHand.Text = String.Format(
                                "{0} {1}",
                                ResourceManager.HandTypeToString(best.Type),
                                ResourceManager.HandCardToString(best.Best[0].Number));
                            // The bar's colour comes from the win chance and its value is that
                            // chance as a percentage, for example 0.35 becomes 35.
                            ucHandStrength.progressBarHandStrength.Background = new SolidColorBrush(GetColorFromPercentage(chanceToWin));
                            ucHandStrength.progressBarHandStrength.Value = chanceToWin * 100;
                        }
                    }));
                }
            });
        }

        /// <summary>
        /// Goes from red through yellow to green as the chance rises. For example, 0.25 gives (255,
        /// 127, 0), 0.5 gives (255, 255, 0), 0.75 gives (127, 255, 0) and 1 gives (0, 255, 0). A
        /// NaN fails every comparison and ends as red.
        /// </summary>
        private static Color GetColorFromPercentage(double percentage)
        {
            if (percentage == 0)
                return Colors.Red;
            if (percentage < 0.5)
                return Color.FromRgb(255, (byte)(255 * percentage * 2), 0);
            if (percentage >= 0.5)
                return Color.FromRgb((byte)(255 - (255 * (percentage - 0.5) * 2)), 255, 0);
            return Colors.Red;
        }

        /// <summary>
        /// Acts only on a new number. The old current number becomes the previous one, and the
        /// previous-hand button appears once that is non-zero. For example, 0 then 101 shows no
        /// button, and 101 then 102 shows "last hand = 101".
        /// </summary>
        private void SetHandNumberText(long handNumber)
        {
            if (handNumber != CurrentHandNumber)
            {
                lblHandNumber.Visibility = Visibility.Visible;
                lblHandNumber.Content = string.Format(Dic.Get("TableThisHand_0"), handNumber);
                PreviousHandNumber = CurrentHandNumber;
                CurrentHandNumber = handNumber;
                if (PreviousHandNumber != 0)
                {
                    btnPreviousHand.Visibility = Visibility.Visible;
                    btnPreviousHand.Content = String.Format("{0} = {1}", Dic.Get("TableLastHand"), PreviousHandNumber);
                }
            }
        }

        /// <summary>
        /// Shows the table's blind text through the localized "blinds" format and makes the label
        /// visible.
        /// </summary>
        private void SetBlindText()
        {
            lblBlind.Content = String.Format(Dic.Get("TableBlinds_0"), Table.BlindStr);
            lblBlind.Visibility = Visibility.Visible;
        }

        private void cmdPayBB_Click(object sender, RoutedEventArgs e)
        {
            // The prompt hides at once; the server is told to take the big blind on the next hand.
            this.gridPostBB.Visibility = Visibility.Hidden;
            CPGE.Current.Send(ClientMsg.PayBBOnNextHand(Table.Id, true));
        }

        /// <summary>
        /// Escape closes the side panels even when hotkeys are off. F1 to F5 click fold, check,
        /// call, raise and all-in when those buttons are visible; otherwise they toggle the
        /// matching pre-action box, and F4 toggles call-any.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                divOptions.Visibility = Visibility.Hidden;
                divReload.Visibility = Visibility.Hidden;
                divRebuy.Visibility = Visibility.Hidden;
                divStripDealer.Visibility = Visibility.Hidden;
            }

            // When hotkeys are off, they are ignored. Escape still closes the popups.
            if (SettingsUser.Current.DisableBiddingHotkeys == true)
                return;

            // Each key clicks the button by raising its Click event, which runs the bidding
            // control's normal handler.
            if (e.Key == Key.F1)
            {
                if (ucBidding1.cmdFold.Visibility == Visibility.Visible)
                    ucBidding1.cmdFold.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                else if (ucBidding1.chkFold.Visibility == Visibility.Visible)
                    ucBidding1.chkFold.IsChecked = !ucBidding1.chkFold.IsChecked;
            }
            if (e.Key == Key.F2)
            {
                if (ucBidding1.cmdCheck.Visibility == Visibility.Visible)
                    ucBidding1.cmdCheck.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                else if (ucBidding1.chkCheck.Visibility == Visibility.Visible)
                    ucBidding1.chkCheck.IsChecked = !ucBidding1.chkCheck.IsChecked;
            }
            if (e.Key == Key.F3)
            {
                if (ucBidding1.cmdCall.Visibility == Visibility.Visible)
                    ucBidding1.cmdCall.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                else if (ucBidding1.chkCall.Visibility == Visibility.Visible)
                    ucBidding1.chkCall.IsChecked = !ucBidding1.chkCall.IsChecked;
            }
            if (e.Key == Key.F4)
            {
                if (ucBidding1.cmdRaise.Visibility == Visibility.Visible)
                    ucBidding1.cmdRaise.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                else if (ucBidding1.chkCallAny.Visibility == Visibility.Visible)
                    ucBidding1.chkCallAny.IsChecked = !ucBidding1.chkCallAny.IsChecked;
            }
            if (e.Key == Key.F5)
            {
                if (ucBidding1.cmdAllIn.Visibility == Visibility.Visible)
                    ucBidding1.cmdAllIn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                else if (ucBidding1.chkAllIn.Visibility == Visibility.Visible)
                    ucBidding1.chkAllIn.IsChecked = !ucBidding1.chkAllIn.IsChecked;
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Minimizing is not saved, so reopening restores the last normal or maximized state;
            // changes made during setup are ignored too.
            if (_isBinding || WindowState == WindowState.Minimized)
                return;
            SettingsLocal.Current.IsMaximized = WindowState == WindowState.Maximized;
            SettingsLocal.Current.Save();
        }

        private void tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting the chat tab clears the unread badge and resets the count.
            if (tabs.SelectedItem == tabChat)
            {
                this.borderChatCounter.Visibility = Visibility.Hidden;
                _chatCounter = 0;
                this.tbChatCounter.Text = _chatCounter.ToString();
            }
        }

        #region Replayer

        /// <summary>
        /// Recorded hand being replayed; it stays null for a live table, which keeps hand-history
        /// replies from matching.
        /// </summary>
        private PokerGameServer.Models.HandReplayData _replayData;
        /// <summary>
        /// Index of the next recorded event to apply; btnRestart_Click sets it back to 0.
        /// </summary>
        private int _replayerIterator;
        /// <summary>
        /// Autoplay timer from btnPlay_Click; Window_Closed and btnPause_Click dispose it.
        /// </summary>
        private Timer _timerReplayer;

        /// <summary>
        /// Turns this window into a replayer. It detaches any live table, creates a local Ring
        /// table with id -1, hides the live controls, shows the replayer panels, applies events up
        /// to the first visible action and asks the server for the hand list around this hand.
        /// </summary>
        public void StartReplay(HandReplayData data)
        {
            _replayData = data;
            _replayerIterator = 0;
            if (_table != null)
                _table.OnTableMsg -= Table_OnTableMsgDispatcher;
            // Assigned to the field, not the Table property, so InitContext is not called yet; it
            // runs when the replay reaches the small blind.
            _table = new Table(new TableSummary { Id = -1, Type = TableType.Ring }, CPGE.Current);

            ucHandStrength.Visibility = Visibility.Hidden;
            ucBidding1.Visibility = Visibility.Hidden;
            gridBottom.Visibility = Visibility.Hidden;
            tabs.Visibility = Visibility.Hidden;
            spSmallButtons.Visibility = Visibility.Hidden;
            spSitouts.Visibility = Visibility.Hidden;
            cmdLeaveSeat.Visibility = Visibility.Hidden;
            borderDark.Visibility = Visibility.Hidden;

            titleHandReplayer.Visibility = Visibility.Visible;
            gridHandReplayerBottom.Visibility = Visibility.Visible;
            gridHandReplayerSide.Visibility = Visibility.Visible;
            ReplayMoveToNextAction();
            // The reply can come before Window_Loaded, so the window listens before it asks.
            CPGE.Current.OnCustomMessage -= Current_OnCustomMessage;
            CPGE.Current.OnCustomMessage += Current_OnCustomMessage;
            // The reply reaches Current_OnCustomMessage, which fills the hand list when
            // NearHandNumber equals this hand.
            CPGE.Current.Send(new ClientMsg() { Type = ClientMsgType.HandHistory, Value = data.HandNumber });
        }

        /// <summary>
        /// Applies recorded events to the local table, one at a time, until one counts as a visible
        /// step. Table setup events are applied here directly, and some player and rebuy events are
        /// skipped.
        /// </summary>
        private void ReplayMoveToNextAction()
        {
            bool moveToNext = false;
            // This advances through recorded events until it has applied one visible action: a
            // bid, fold, status change, split or pot result. A GameStatusChanged to PreFlop does
            // not count as a stop. The loop ends when the events run out.
            do
            {
                if (_replayerIterator >= _replayData.Events.Count)
                    break;
                var msg = _replayData.Events[_replayerIterator++];
                switch (msg.Type)
                {
                    // Once the table is a tournament table its currency stays Tournament;
                    // otherwise the event sets it. The money converter then follows the table
                    // currency.
                    case ServerMsgType.InfoCurrency:
                        if (_table.SummaryRing.Currency != Currency.Tournament)
                            _table.SummaryRing.Currency = (Currency)msg.Value;
                        ((MoneyConverter)this.Resources["MoneyConverter"]).Currency = _table.SummaryRing.Currency;
                        break;
                    case ServerMsgType.InfoTable:
                        _table.SummaryRing.Variant = (VariantType)msg.Value3;
                        // Ring replays show amounts in the user's real-money currency from local
                        // settings.
                        _table.SummaryRing.Currency = SettingsLocal.Current.RealMoney;
                        _table.SummaryRing.Name = msg.Text;
                        break;
                    case ServerMsgType.InfoTournament:
                        _table.SummaryRing.Currency = Currency.Tournament;
                        _table.SummaryRing.Variant = (VariantType)msg.Value3;
                        _table.SummaryRing.Name = msg.Text;
                        break;
                    case ServerMsgType.InfoPlayer:
                        // The table info is created by the first recorded player; each player is
                        // placed in the Players slot matching its rank.
                        if (_table.Info == null)
                        {
                            _table.Info = new TableInfo();
                            _table.Info.FixMe();
                        }
                        _table.Info.Players[msg.PlayerData.Rank] = Utility.Clone(msg.PlayerData);
                        break;
                    case ServerMsgType.HandStart:
                        // Marks the table as a replay, which turns off hand evaluation and the
                        // leave-on-close logic, and takes the table id from the event so later
                        // events pass the id filter.
                        _table.IsReplay = true;
                        _table.Info.HandNumber = msg.Value;
                        lblVariant.Content = _table.SummaryRing.Variant.ToString();
                        Title = tbTableName.Text = _table.SummaryRing.Name;
                        _table.Id = _table.SummaryRing.Id = _table.Info.Id = msg.IdTable;
                        // A recorded summary without a seat count is treated as 10 seats.
                        if (_table.SummaryRing.MaxPlayers == 0)
                            _table.SummaryRing.MaxPlayers = 10;
                        break;
                    case ServerMsgType.Dealer:
                        // Needs the dealer to be among the recorded players; FindPlayer's result
                        // is used directly.
                        _table.FindPlayer(msg.IdPlayer).IsDealer = true;
                        break;
                    case ServerMsgType.BidSmallBlind:
                        // The small blind is the first point where seats, blind and dealer are
                        // known, so the table is bound and drawn here; the blind event itself is
                        // then applied below.
                        _table.SummaryRing.Blind = msg.Value;
                        InitContext();
                        ProcessTableInfo(_table.Info);
                        RemoveArtifacts();
                        RemoveFoldedCards();
                        break;
                    case ServerMsgType.SendCardHidden:
                        if (msg.IdPlayer == CPGE.Current.MyId) //Don't display own hand (some player cheating with this)
                            continue;
                        break;
                    case ServerMsgType.PlayerBuyChips:
                    case ServerMsgType.PlayerStatus:
                    case ServerMsgType.PlayerTakeSeat:
                    case ServerMsgType.AskPlayerRebuy:
                    case ServerMsgType.AskPlayerReEntry:
                        // These events are skipped, and the loop moves on to the next event
                        // without a stop.
                        continue;
                }
                // Events for other tables are skipped, except muck-card events, which are applied
                // whatever their table id.
                if (msg.IdTable == Table.Id || msg.Type == ServerMsgType.MuckCard)
                {
                    _table.ProcessMessage(msg, CPGE.Current);
                    // Every type whose enum value lies between BidBigBlind and BidAllIn counts as
                    // a step, as do status changes, folds, pot splits and pot results.
                    moveToNext = (msg.Type >= ServerMsgType.BidBigBlind && msg.Type <= ServerMsgType.BidAllIn || msg.Type == ServerMsgType.GameStatusChanged ||
                        msg.Type == ServerMsgType.Fold || msg.Type == ServerMsgType.PotSplitted || msg.Type == ServerMsgType.PotResult);
                    if (msg.Type == ServerMsgType.GameStatusChanged && msg.Value == (long)GameStatus.PreFlop)
                        moveToNext = false;
                }
            } while (!moveToNext);
        }

        /// <summary>
        /// Rewinds to the first event, empties every seat, redraws the empty table and advances to
        /// the first visible action.
        /// </summary>
        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            _replayerIterator = 0;
            for (int i = 0; i < _table.Info.Players.Count; i++)
            {
                _table.Info.Players[i] = null;
            }
            ProcessTableInfo(_table.Info);
            ReplayMoveToNextAction();
        }

        #endregion

        /// <summary>
        /// Starts autoplay at once and then every 2 seconds, each tick queuing one step on the
        /// dispatcher. The old timer is disposed first so only one runs; after the last event each
        /// step does nothing.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            _timerReplayer?.Dispose();
            _timerReplayer = new Timer((a) =>
            {
                Dispatcher.BeginInvoke(new Action(ReplayMoveToNextAction));
            }, 0, TimeSpan.Zero, TimeSpan.FromSeconds(2));
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            _timerReplayer?.Dispose();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            btnRestart_Click(sender, e);
        }

        private void btnNextAction_Click(object sender, RoutedEventArgs e)
        {
            ReplayMoveToNextAction();
        }

        private void btnPrevReplay_Click(object sender, RoutedEventArgs e)
        {
            // The hand list runs newest first, so "previous replay" moves down the list by
            // increasing the index, down to the oldest hand.
            if (listBoxHandHistory.SelectedIndex < listBoxHandHistory.Items.Count - 1)
            {
                listBoxHandHistory.SelectedIndex++;
            }
        }

        /// <summary>
        /// Moves up toward index 0, the newest hand, and stops there.
        /// </summary>
        private void btnNextReplay_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxHandHistory.SelectedIndex > 0)
            {
                listBoxHandHistory.SelectedIndex--;
            }
        }

        /// <summary>
        /// Ring tables offer reload to seated players; tournaments offer rebuy only when rebuys are
        /// allowed (ReBuyNbLimit above 0). The "next hand" wording is cleared first.
        /// </summary>
        private void CheckVisibilityOfRebuy(Player me)
        {
            if (_rebuyOnNextHand)
            {
                _rebuyOnNextHand = false;
                cmdRebuy.Content = Dic.Get("GlobalRebuy");
            }
            Util.SetVisible(cmdReload, me != null && Table.IsTournament == false);
            Util.SetVisible(cmdRebuy, me != null && Table.IsTournament && Table.Tour.Summary.ReBuyNbLimit > 0);
        }

        private void cbSitOutNextBB_Checked(object sender, RoutedEventArgs e)
        {
            // The value comes from the current IsChecked state, 1 or 0, so the same handler works
            // for checking and unchecking.
            CPGE.Current.Send(new ClientMsg() { Type = ClientMsgType.SitoutOnNextBb, IdTable = Table.Id, Value = cbSitOutNextBB.IsChecked == true ? 1 : 0 });
        }

        private void cbSitOutNextHand_Checked(object sender, RoutedEventArgs e)
        {
            // Nothing is sent unless this viewer is seated and not already set to sit out next
            // hand.
            if (Table?.Me == null)
                return;
            if (Table.Me.Status != PlayerStatus.SitoutNextHand)
                CPGE.Current.ChangeStatus(Table.Id, PlayerStatus.SitoutNextHand);
        }

        private void cbSitOutNextHand_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking puts the player back to Ready at once.
            CPGE.Current.ChangeStatus(Table.Id, PlayerStatus.Ready);
        }

        private void cmdImBack_Click(object sender, RoutedEventArgs e)
        {
            // Sets the player Ready, shows the sit-out box again for a seated player and stops the
            // blinking.
            CPGE.Current.ChangeStatus(Table.Id, PlayerStatus.Ready);
            Util.SetVisible(cbSitOutNextHand, Table.Me != null);
            Util.SetVisible(cmdImBack, false);
            _blinkAnimation.Stop(cmdImBack);
            cbSitOutNextHand.IsChecked = false;
        }

        private void cmdTournamentLobby_Click(object sender, RoutedEventArgs e)
        {
            // Opens this table's tournament in the lobby.
            WinLobby.LoadTournament(Table.Tour.Summary, false);
        }

        private void cmdLobby_Click(object sender, RoutedEventArgs e)
        {
            // The first open window implementing IWinLobby is brought to front; with none open,
            // nothing happens.
            foreach (Window w in Application.Current.Windows)
            {
                if (w is IWinLobby)
                {
                    Util.ActivateWindow(w);
                    break;
                }
            }
        }
        private void cmdLeaveSeat_Click(object sender, RoutedEventArgs e)
        {
            // Only the status is sent; the seat controls change when the server's messages arrive.
            CPGE.Current.ChangeStatus(Table.Id, PlayerStatus.LeaveSeat);
        }

        private void cmdLeaveTable_Click(object sender, RoutedEventArgs e)
        {
            // Same path as closing the window, including the confirmation logic.
            RequestClose();
        }

        private void cmdReload_Click(object sender, RoutedEventArgs e)
        {
            if (Table.Me == null)
            {
                WPFMessageBox.Show(this, "You must be sit at the table!", Dic.Get("ButtonReload"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Reloading needs at least the minimum buy-in in available cash: the big blind times
            // TakeSeatMin. For example, a big blind of 20 and a minimum of 40 need 800.
            if (CPGE.Current.GetMoneyBalance(Table.Currency, AccountType.CashAvailable) < Table.SummaryRing.BB * Table.SummaryRing.TakeSeatMin)
            {
                WPFMessageBox.Show(this, Dic.Get("ReloadNotEnoughCredit"), Dic.Get("ButtonReload"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            divOptions.Visibility = Visibility.Hidden;
            // -1 is passed here, where the automatic reload in UpdateReload passes 0.
            divReload.Display(-1);
        }

        private void cmdRebuy_Click(object sender, RoutedEventArgs e)
        {
            // The other side panels close first, so only the rebuy dialog is open.
            this.divRebuy.Visibility = Visibility.Hidden;
            divReload.Visibility = Visibility.Hidden;
            divOptions.Visibility = Visibility.Hidden;
            divStripDealer.Visibility = Visibility.Hidden;
            divRebuy.DisplayRebuy(Table);
        }

        private void cmdOptions_Click(object sender, RoutedEventArgs e)
        {
            // Shows the options panel and closes the other side panels so they do not overlap.
            divRebuy.Visibility = Visibility.Hidden;
            divReload.Visibility = Visibility.Hidden;
            divOptions.Visibility = Visibility.Visible;
            divStripDealer.Visibility = Visibility.Hidden;
        }

        #region event handler

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the bound properties; with no subscribers nothing happens.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private void btnExpandChat_Click(object sender, RoutedEventArgs e)
        {
            // Row 1 shrinks to nothing and row 3 takes all the space, giving the chat the full
            // height of its grid.
            this.gridChat.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);
            this.gridChat.RowDefinitions[3].Height = new GridLength(1, GridUnitType.Star);
        }

        private void btnCollapseChat_Click(object sender, RoutedEventArgs e)
        {
            // Row 1 gets its space back and the chat row drops to a tenth of a share.
            this.gridChat.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            this.gridChat.RowDefinitions[3].Height = new GridLength(0.1, GridUnitType.Star);
        }

        private void btnPreviousHand_Click(object sender, RoutedEventArgs e)
        {
            // Opens the hand before the current one in the replayer; the button appears only once
            // that number is non-zero.
            HandReplayer.View(PreviousHandNumber);
        }

        private void btnTip2Strip_Click(object sender, RoutedEventArgs e)
        {
            // Every side panel closes, including the strip-dealer one, before it reopens for this
            // table.
            this.divRebuy.Visibility = Visibility.Hidden;
            this.divReload.Visibility = Visibility.Hidden;
            this.divOptions.Visibility = Visibility.Hidden;
            this.divStripDealer.Visibility = Visibility.Hidden;
            divStripDealer.Display(Table);
        }

        #region Title Handle

        /// <summary>
        /// Keeps the initial aspect ratio while the user resizes. Pure moves pass through,
        /// maximizing is handled by Util.WmGetMinMaxInfo, and the adjusting direction is reset when
        /// the resize ends.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch ((Util.WM)msg)
            {
                #region window position changing
                case Util.WM.WINDOWPOSCHANGING:
                    {
                        Util.WINDOWPOS pos = (Util.WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(Util.WINDOWPOS));
                        // Messages that do not change the size are left alone so plain moves
                        // behave normally.
                        if ((pos.flags & Util.SWP.NOSIZE) != 0)
                        {
                            return IntPtr.Zero;
                        }
                        if (HwndSource.FromHwnd(hwnd).RootVisual as Window == null)
                        {
                            return IntPtr.Zero;
                        }
                        // Chosen once per resize from the cursor's nearest edges. For example,
                        // with the cursor 3 px from the right edge and 200 px from the top and
                        // bottom, dTop > dLeft, so a side edge is being dragged and the height
                        // follows the width.
                        if (!_adjustingHeight.HasValue)
                        {
                            Point mousePosition = Util.GetMousePosition();

                            double dLeft = Math.Min(Math.Abs(mousePosition.X - pos.x),
                                                    Math.Abs(mousePosition.X - pos.x - pos.cx));
                            double dTop = Math.Min(Math.Abs(mousePosition.Y - pos.y),
                                                Math.Abs(mousePosition.Y - pos.y - pos.cy));

                            _adjustingHeight = dTop > dLeft;
                        }

                        if (_adjustingHeight.Value)
                        {
                            // For example, with a ratio of 1.6, a width of 960 gives a height of
                            // 600; a height not below the screen height is left unchanged.
                            double height = pos.cx / _aspectRatio;
                            if (height < System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).Bounds.Height)
                            {
                                pos.cy = (int)(height); // Adjusting height
                            }
                        }
                        else
                        {
                            // The width follows the height unless the width already equals the
                            // screen width.
                            if (pos.cx != System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).Bounds.Width)
                                pos.cx = (int)(pos.cy * _aspectRatio); // Adjusting width
                        }
                        // The adjusted size is written back into the message, and the message is
                        // marked handled.
                        Marshal.StructureToPtr(pos, lParam, true);
                        handled = true;
                    }
                    break;
                #endregion
                #region resize end
                case Util.WM.EXITSIZEMOVE:
                    _adjustingHeight = null;
                    break;
                #endregion
                #region maxmize
                case Util.WM.GETMINMAXINFO:
                    Util.WmGetMinMaxInfo(hwnd, lParam);
                    break;
                    #endregion
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Hooks Win32 messages and restores the saved window state and size. The ratio is taken
        /// from the size before the saved size is applied, so resizing always keeps the window's
        /// designed proportions.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs ea)
        {
            hwndSource = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual((System.Windows.Media.Visual)sender);
            hwndSource.AddHook(new System.Windows.Interop.HwndSourceHook(WindowProc));

            _aspectRatio = Width / Height;

            if (SettingsLocal.Current.IsMaximized)
                WindowState = WindowState.Maximized;
            // Saved sizes of 100 or less are ignored, so an unset setting of 0 keeps the designed
            // size.
            if (SettingsLocal.Current.TableHeight > 100)
                Height = SettingsLocal.Current.TableHeight;
            if (SettingsLocal.Current.TableWidth > 100)
                Width = SettingsLocal.Current.TableWidth;
        }


        private void rctHeader_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles maximized and normal on resizable windows; a single press on
            // a maximized window arms the restore-and-drag.
            if (e.ClickCount == 2)
            {
                if (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip)
                {
                    Util.SwitchWindowState(this);
                }
            }
            else
            {
                if (WindowState == WindowState.Maximized)
                {
                    _mRestoreIfMove = true;
                }
            }

        }

        private void rctHeader_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _mRestoreIfMove = false;
        }

        private void rctHeader_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Restores the window so that the cursor keeps the same relative position on it. For
            // example, a press at 25% of the width with a restored width of 1000 puts the left
            // edge 250 px left of the cursor before the drag starts.
            if (_mRestoreIfMove)
            {
                _mRestoreIfMove = false;

                double percentHorizontal = e.GetPosition(this).X / ActualWidth;
                double targetHorizontal = RestoreBounds.Width * percentHorizontal;

                double percentVertical = e.GetPosition(this).Y / ActualHeight;
                double targetVertical = RestoreBounds.Height * percentVertical;

                WindowState = WindowState.Normal;

                Util.POINT lMousePosition;
                Util.GetCursorPos(out lMousePosition);

                Left = lMousePosition.X - targetHorizontal;
                Top = lMousePosition.Y - targetVertical;

                DragMove();
            }
        }


        #endregion

        private void chkRunItTwice_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored during setup; otherwise the box state is sent as 1 or 0 for this table.
            if (_isBinding)
                return;
            CPGE.Current.Send(new ClientMsg()
            {
                Type = ClientMsgType.SetRunItTwice,
                Value = chkRunItTwice.IsChecked == true ? 1 : 0,
                IdTable = Table.Id
            });
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Exceptions from DragMove are swallowed so a click that cannot start a drag does
            // nothing.
            try
            {
                //Look's like DragMove is not thread safe
                DragMove();
            }
            catch (Exception)
            {
                //Eat
            }
        }

        private void DisplayVariant()
        {
            // Shows the table variant in the header label; it is called again on VariantChanged.
            lblVariant.Content = VariantTypeUtil.TypeToString(Table.Variant);
        }

        /// <summary>
        /// Assigning a different table binds the window to it. The same table is ignored, and a
        /// tournament table also shows its tournament tabs, payouts and prize pool.
        /// </summary>
        public Table Table
        {
            get { return _table; }
            set
            {
                if (_table == value)
                    return;
                _table = value;
                InitContext();
                // The join's Info may have come before this window listened: it is drawn as sent.
                if (value.Info != null)
                    Table_OnTableMsgDispatcher(value,
                        new ServerMsg(ServerMsgType.Info) { Info = value.Info }, value.Me);

                if (value.IsTournament)
                {
                    // The tournament is looked up by id first, and otherwise by its summary.
                    var mtt = CPGE.Current.GetMtt(value.Tour.Id) ?? CPGE.Current.GetTournament(value.Tour.Summary);
                    ucPayouts1.SetMtt(mtt);
                    cmdTournamentLobby.Visibility = Visibility.Visible;
                    tabTournament.Visibility = Visibility.Visible;
                    tabPrizePool.Visibility = Visibility.Visible;
                    ucPrizePool.BindPrizePool(_table.Tour);
                    ucWinMTTDetails1.Init(Table.Tour);
                }
            }
        }

        /// <summary>
        /// The application's main window when it is a lobby, or null otherwise.
        /// </summary>
        public IWinLobby WinLobby
        {
            get
            {
                return Application.Current.MainWindow as IWinLobby;
            }
        }
    }
}

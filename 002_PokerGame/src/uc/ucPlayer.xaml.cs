/*
 * Renders one seat at a poker table as a WPF control: avatar, name, chip count, hole cards, status
 * label, turn timer, chat bubble and player note. Assigning Context subscribes to the table's
 * message event, and each message is marshalled to the UI thread and routed by
 * _Context_OnTableMsg. Seat-change messages toggle the take-seat button, messages about this
 * seat's player update money, cards, status and timers, and other messages only clear the status
 * or the timer. SetPlayer binds a player to the seat and reads table info, so Context must be set
 * first. Two System.Timers timers and a media player drive the half-turn warning, the status
 * auto-hide and the timebank sound, and their callbacks hop back to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PokerGame.Converters;
using PokerGameServer;
using MediaPlayer = System.Windows.Media.MediaPlayer;
using MessageBox = System.Windows.MessageBox;

namespace PokerGame.uc
{
    /// <summary>
    /// Interaction logic for ucPlayer.xaml
    /// </summary>
    public partial class ucPlayer
    {
        #region Variables
        
        /// <summary>
        /// Amount is a long dependency property so Int64Animation can animate it, and
        /// OnAmountChange rewrites lblCash on every animated step. The default must be the long
        /// literal 0L, because Register rejects a default whose type differs from the property
        /// type.
        /// </summary>
        public static readonly DependencyProperty AmountProperty = DependencyProperty.Register("Amount", typeof(long), typeof(ucPlayer), new UIPropertyMetadata(0L, OnAmountChange));
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Avatar opacities: full for an active player, 0.2 when disconnected and 0.5 when sitting
        /// out, applied through SetAvatarEffect.
        /// </summary>
        private static readonly double DefaultOpacity = 1.0;
        private static readonly double DisconnectOpacity = 0.2;
        private static readonly double SitoutOpacity = 0.5;

        /// <summary>
        /// Loaded once with the timebank sound in the constructor and replayed from MediaEnded
        /// until _dateTimeBankOver passes.
        /// </summary>
        private readonly MediaPlayer _mpTimeBank = new MediaPlayer();

        /// <summary>
        /// The seated player as last fetched from the table. It is null for an empty seat.
        /// </summary>
        private Player _currentPlayer;
        /// <summary>
        /// The seated player's id, or 0 for an empty seat. Message routing compares msg.IdPlayer
        /// with it and also requires it to be nonzero, so messages carrying IdPlayer 0 are never
        /// treated as this seat's.
        /// </summary>
        private int _idCurrentPlayer;
        private bool _raceTrack;
        /// <summary>
        /// Set by the first SetPlayer call, so the early return for an unchanged player only
        /// applies after the seat has been bound once.
        /// </summary>
        private bool _init;
        private bool _closed;
        /// <summary>
        /// True from StartUsingTimebank until a bid, fold or muck. While true, HideStatusLabel
        /// keeps the status visible outside tournaments.
        /// </summary>
        private bool _isUsingTimebank;
        private Table _context;
        private System.Timers.Timer _timerPlaySoundAtYourTurn;
        /// <summary>
        /// Deadline of the current timebank. MpTimeBankMediaEnded loops the sound only while now is
        /// before it.
        /// </summary>
        private DateTime _dateTimeBankOver;
        /// <summary>
        /// One-shot timer that calls HideStatusLabel after a status has been shown for its keep
        /// time. It is created lazily and reused.
        /// </summary>
        private System.Timers.Timer _timerSetBackCashText;
        /// <summary>
        /// Incremented for each chat line. A delayed hide only acts if no newer line has arrived
        /// since it was scheduled.
        /// </summary>
        private int _chatNumber;
        
        #endregion
        
        #region Properties
        
        public long Amount
        {
            get => (long)GetValue(AmountProperty);
            set => SetValue(AmountProperty, value);
        }

        /// <summary>
        /// Table whose messages drive this seat. Reassigning the same table does nothing, so the
        /// handler is never subscribed twice.
        /// </summary>
        public Table Context
        {
            get => _context;
            set
            {
                if (_context != value)
                {
                    // Detaches from the previous table so this seat stops reacting to a table it
                    // no longer shows.
                    if (_context != null)
                    {
                        _context.OnTableMsg -= _Context_OnTableMsgDispatcher;
                    }

                    _context = value;
                    _closed = false;
                    // After the handler is attached, the money converter resource is switched to
                    // the new table's currency so bound amounts format in it.
                    _context.OnTableMsg += _Context_OnTableMsgDispatcher;

                    ((MoneyConverter) Resources["MoneyConverterPlayer"]).Currency = _context.Currency;
                }
            }
        }
    
        [Description("Index position in the seats array")]
        [Browsable(true)]
        public int Position { get; set; }

        [Description("Flip player horizontally")]
        [Browsable(true)]
        public bool Flip { get; set; }

        [Description("Racetrack look and feel")]
        [Browsable(true)]
        public bool RaceTrack
        {
            get => _raceTrack;
            // The setter may run off the UI thread, so the card refresh is posted to the
            // dispatcher when needed. Cards are redrawn because GetucCard maps indices to
            // different slots depending on RaceTrack.
            set
            {
                _raceTrack = value;
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(new Action(SetUiElements));
                }
                else
                {
                    SetUiElements();
                }
            }
        }

        /// <summary>
        /// Clears all seven slots and then redraws the current player's cards, so cards left in
        /// slots that are no longer used do not linger. SetCards reads _context.NbCards, so Context
        /// must be assigned first.
        /// </summary>
        private void SetUiElements()
        {
            SetCards(null);
            if (_currentPlayer != null)
            {
                SetCards(_currentPlayer.Cards);
            }
        }
        
        #endregion

        #region Construction
        
        public ucPlayer()
        {
            InitializeComponent();
            // A local null value overrides any inherited DataContext, so bindings inside the
            // control do not pick up the parent's data.
            DataContext = null;

            // Dictionary lookups for the captions run only at run time, not in the designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Translate();
            }

            // Everything starts hidden, and SetPlayer or ShowTakeSeatButton later decides what to
            // show.
            canvasNote.Visibility = Visibility.Collapsed;
            gContent.Visibility = Visibility.Hidden;
            cmdTakeSeat.Visibility = Visibility.Collapsed;
            countdownCircle.Visibility = Visibility.Collapsed;

            Util.SetVisible(DefaultAvatarImage, SettingsProgram.ShowDefaultAvatar);
            // The default avatar is visible only when imgAvatar has no image, so the two never
            // show together.
            DefaultAvatarImage.Opacity = imgAvatar.Source != null ? 0 : DefaultOpacity;
            // The avatar opens the same context menu as the stats area.
            imgAvatar.ContextMenu = gridStats.ContextMenu;

            // The sound is opened here once, and each later Play rewinds Position to zero first.
            _mpTimeBank.MediaEnded += MpTimeBankMediaEnded;
            _mpTimeBank.Stop();
            _mpTimeBank.Open(SoundPlay.GetSoundUrl(SoundName.Timebank));

            // Hand-logging mode uses a plain high-contrast look and hides the avatar and its
            // frame.
            if (HandLogger.EnableHandLogging)
            {
                cmdTakeSeat.Foreground = Brushes.Silver;
                cmdTakeSeat.Background = Brushes.Black;
                lblName.Foreground = Brushes.White;
                lblCash.Foreground = Brushes.Yellow;
                lblStatus.Foreground = Brushes.White;
                pedastal.BorderBrush = Brushes.Black;
                pedastal.Background = Brushes.Black;
                pedastal.Opacity = 1;
                DefaultAvatarImage.Visibility = Visibility.Hidden;
                imgAvatar.Visibility = Visibility.Hidden;
                ellipse.Visibility = Visibility.Hidden;
            }

            // Connection-wide subscription, detached again in UserControl_Unloaded.
            CPGE.Current.OnCustomMessage += Current_OnCustomMessage;
        }

        /// <summary>
        /// Member-preference updates can change this player's note. SetNote is posted to the
        /// dispatcher because the event may be raised off the UI thread.
        /// </summary>
        private void Current_OnCustomMessage(CPGE sender, CustomMessageType type, object msg)
        {
            if (_currentPlayer != null && type == CustomMessageType.MemberPreference)
            {
                Dispatcher?.BeginInvoke(new Action(SetNote));
            }
        }

        private void Translate()
        {
            WinnerText.Text = Dic.Get("GlobalWinner").ToUpper() + "!";
            cmdCloseNote.Content = Dic.Get("GlobalOk");
            menuNote.Header = Dic.Get("TableSetPlayerNote");
        }

        #endregion

        /// <summary>
        /// The x coordinate is the control's canvas left plus the card slot's left margin, and y is
        /// the canvas top plus 100. For example, left 300 with a slot margin of 40 gives (340, top
        /// + 100). If the control has no Canvas.Left or Canvas.Top, the result is NaN.
        /// </summary>
        public Point GetCardCoordinate(int cardIndex)
        {
            return new Point(Canvas.GetLeft(this) + GetucCard(cardIndex).Margin.Left, Canvas.GetTop(this) + 100);
        }

        private void _Context_OnTableMsgDispatcher(Table t, ServerMsg msg, Player me)
        {
            // Invoke is synchronous, so the raising thread waits until the UI thread has handled
            // each message, which keeps messages in order.
            Dispatcher.Invoke(new Action(() => _Context_OnTableMsg(t, msg, me)));
        }

        /// <summary>
        /// Routes one table message. Seat-occupancy changes update every seat. A take-seat message
        /// lets only the matching seat claim the player and then returns. Messages about this
        /// seat's player update its display and return. Any other message only clears the status or
        /// the timer.
        /// </summary>
        private void _Context_OnTableMsg(Table t, ServerMsg msg, Player me)
        {
            // Every seat reacts to occupancy changes, not only the affected one, because take-seat
            // button visibility depends on whether the local user is seated.
            if (msg.Type == ServerMsgType.PlayerTakeSeat || msg.Type == ServerMsgType.PlayerLeave || msg.Type == ServerMsgType.MTTTableAssigned)
            {
                // This seat is cleared when its player leaves, or when the player is moved and the
                // message names a nonzero table.
                if (msg.IdPlayer == _idCurrentPlayer && _idCurrentPlayer != 0)
                {
                    // MTT player moved to a new table
                    if (msg.Type == ServerMsgType.PlayerLeave || (msg.IdTable != 0 && msg.Type == ServerMsgType.MTTTableAssigned))
                    {
                        SetPlayer(null);
                    }
                }

                ShowTakeSeatButton(me == null); //Take seat button must always be visible if there is no player at this seat, even if you are already seated somewhere at the table

                UpdateLayout();
            }

            if (msg.Type == ServerMsgType.PlayerTakeSeat)
            {
                // Only the seat whose position maps from the message's rank claims the newcomer.
                if (t.GetPositionFromRank(msg.PlayerData.Rank) == Position)
                {
                    SetPlayer(Context.FindPlayer(msg.IdPlayer));

                    // A player without chips at a cash table shows the "sitting" placeholder.
                    // OnAmountChange switches to the full display once the amount turns positive.
                    if (Context.IsTournament || Context.IsReplay || msg.PlayerData.Money > 0)
                    {
                        ShowPlayer();
                    }
                    else
                    {
                        ShowSitting();
                    }

                    UpdateLayout();
                }

                // Returning here keeps a take-seat message from reaching the per-player handling
                // below.
                return;
            }

            if (msg.IdPlayer == _idCurrentPlayer && _idCurrentPlayer != 0)
            {
                // The player is fetched again from the table so later updates act on the table's
                // current object.
                var player = Context.FindPlayer(msg.IdPlayer);
                _currentPlayer = player;

                // If the table no longer has the player, the message is logged and dropped.
                if (player == null)
                {
                    HandLogger.LogError(string.Format("Missing player '{0}' #{1}", msg.PlayerData?.Name ?? "???", msg.IdPlayer), Context.Info);
                    return;
                }

                // Bid messages carry the bid in Value and the remaining stack in Value2. For
                // example, a call of 50 leaving 950 sets MoneyBid to 50 and Money to 950 before
                // the switch below shows the label.
                if (msg.Type == ServerMsgType.BidAllIn ||
                    msg.Type == ServerMsgType.BidBet ||
                    msg.Type == ServerMsgType.BidCall ||
                    msg.Type == ServerMsgType.BidCheck ||
                    msg.Type == ServerMsgType.BidRaise ||
                    msg.Type == ServerMsgType.BidSmallBlind ||
                    msg.Type == ServerMsgType.BidBigBlind ||
                    msg.Type == ServerMsgType.BidAnte)
                {
                    player.MoneyBid = msg.Value;
                    player.Money = msg.Value2;
                    SetMoneyText(player);
                }

                switch (msg.Type)
                {
                    case ServerMsgType.HandStart:
                        BetPeriodOver();
                        SetCards(null);
                        SetMoneyText(player);
                        break;

                    // Value holds the timebank length in seconds.
                    case ServerMsgType.TimeBankUsing:
                        StartUsingTimebank((int)msg.Value);
                        break;

                    case ServerMsgType.PlayerBuyChips:
                        SetMoneyText(player);
                        break;

                    case ServerMsgType.PlayerSetRunItTwice:
                        SetStatusRunItTwice();
                        break;

                    // Check, call, raise and bet labels hide after 3 seconds. All-in and fold pass
                    // true, so those labels stay until EndOfHand, GameStatusChanged or PotResult
                    // calls HideStatusLabel.
                    case ServerMsgType.BidCheck:
                        BetPeriodOver();
                        SetStatusLabel(Dic.Get("BiddingCheck"), false, 3);
                        _isUsingTimebank = false;
                        break;

                    case ServerMsgType.BidCall:
                        BetPeriodOver();
                        SetStatusLabel(Dic.Get("BiddingCall"), false, 3);
                        _isUsingTimebank = false;
                        break;

                    case ServerMsgType.BidRaise:
                        BetPeriodOver();
                        SetStatusLabel(Dic.Get("BiddingRaise"), false, 3);
                        _isUsingTimebank = false;
                        break;

                    case ServerMsgType.BidBet:
                        BetPeriodOver();
                        SetStatusLabel(Dic.Get("BiddingBet"), false, 3);
                        _isUsingTimebank = false;
                        break;

                    case ServerMsgType.BidAllIn:
                        BetPeriodOver();
                        SetStatusLabel(Dic.Get("BiddingAllIn"), true, 3);
                        _isUsingTimebank = false;
                        break;

                    // A fold also clears this seat's cards and refreshes the stack.
                    case ServerMsgType.Fold:
                        BetPeriodOver();
                        SetStatusLabel(Dic.Get("BiddingFold"), true, 3);
                        _isUsingTimebank = false;
                        SetCards(null);
                        SetMoneyText(player);
                        break;

                    // Muck shows whatever cards the table currently holds for the player.
                    case ServerMsgType.MuckCard:
                        BetPeriodOver();
                        SetStatusLabel(Dic.Get("TableMuck"), true, 3);
                        _isUsingTimebank = false;
                        SetCards(player.Cards);
                        break;

                    case ServerMsgType.RevealCard:
                        SetCards(player.Cards);
                        break;

                    // The player's full state is pushed at once, so the seat is revealed with full
                    // opacity, cards and money.
                    case ServerMsgType.SendAllCardsToPlayer:
                        ShowPlayer();
                        SetAvatarEffect(DefaultOpacity);
                        SetCards(player.Cards);
                        SetMoneyText(player);
                        break;

                    case ServerMsgType.CardDiscard:
                        SetCards(null);
                        break;

                    case ServerMsgType.PlayerStatus:
                        PlayerStatusChanged(_currentPlayer.Status);
                        break;

                    case ServerMsgType.PlayerTurnChange:
                        if (_idCurrentPlayer == msg.IdPlayer)
                        {
                            // Values[5] carries the turn length in seconds. A value of 0 falls
                            // back to the table's TimeToPlay inside SetCurrentPlayerTurn.
                            SetCurrentPlayerTurn((int)msg.Values[5]);
                        }
                        else
                        {
                            BetPeriodOver();
                        }

                        break;

                    // Returned money ends this seat's betting timer and refreshes the stack.
                    case ServerMsgType.ReturnBackMoney:
                        BetPeriodOver();
                        SetMoneyText(player);
                        break;

                    case ServerMsgType.TipUpgradeResponse:
                        SetMoneyText(player);
                        break;

                    case ServerMsgType.TipChangeResponse:
                        SetMoneyText(player);
                        break;

                    case ServerMsgType.EndOfHand:
                        HideStatusLabel();
                        break;

                    case ServerMsgType.Chat:
                        txtChat.Text = msg.Text;
                        gridChat.Visibility = Visibility.Visible;
                        
                        // Hides the chat bubble after 3 seconds on a pool thread; the hide goes
                        // through the dispatcher. Only the latest line's timer hides it.
                        int chatNumber = ++_chatNumber;
                        Task.Factory.StartNew(() =>
                        {
                            System.Threading.Thread.Sleep(3000);

                            if (chatNumber == _chatNumber)
                                Util.SetVisibleDispatch(gridChat, false);
                        });

                        break;

                    case ServerMsgType.MTTTableAssigned:
                        SetPlayer(null); //The last player sitting in this seat was moved to a new table
                        break;
                }

                return;
            }

            // These messages concern the table or another player, so this seat only tidies its own
            // status and timer.
            switch (msg.Type)
            {
                case ServerMsgType.GameStatusChanged:
                    HideStatusLabel();
                    // A new hand (WaitingPlayers) clears this seat's cards.
                    if (msg.Value == (long)GameStatus.WaitingPlayers)
                    {
                        SetCards(null);
                    }

                    break;

                case ServerMsgType.PotResult:
                    HideStatusLabel();
                    break;

                // When money is returned or the turn moves to someone else, this seat's turn
                // indicators are stopped.
                case ServerMsgType.ReturnBackMoney:
                case ServerMsgType.PlayerTurnChange:
                    BetPeriodOver();
                    break;
            }
        }

        /// <summary>
        /// The name is highlighted only when the local run-it-twice setting and the player's own
        /// flag are both on. Otherwise it is reset to the default colour.
        /// </summary>
        private void SetStatusRunItTwice()
        {
            if (SettingsProgram.RunItTwice && _currentPlayer.RunItTwice)
            {
                lblName.Foreground = Brushes.MediumAquamarine;
            }
            else
            {
                lblName.Foreground = Brushes.Gainsboro;
            }
        }

        /// <summary>
        /// Starts the timebank display. The sound plays only when unmuted and only for the local
        /// user's own seat. The empty status label, the countdown and the circle share the same
        /// length, and the deadline feeds the sound loop. For example, with 15 seconds the
        /// countdown runs 15 to 1, the label hides after 15 s, and the sound repeats until now + 15
        /// s.
        /// </summary>
        private void StartUsingTimebank(int nbSecond)
        {
            _isUsingTimebank = true;
            // A transparent background lets the countdown show through. BetPeriodOver restores the
            // dark background.
            divStatus.Background = Brushes.Transparent;
            if (SettingsUser.Current.Mute == false && _currentPlayer.Id == CPGE.Current.MyId)
            {
                _mpTimeBank.Position = TimeSpan.Zero;
                _mpTimeBank.Play();
            }

            if (!HandLogger.EnableHandLogging)
            {
                SetStatusLabel(string.Empty, false, nbSecond);
                StartCountdown(lblTimebank, nbSecond);
                ShowTimerBar(nbSecond);
            }

            _dateTimeBankOver = DateTime.Now.AddSeconds(nbSecond);
        }

        /// <summary>
        /// Replays the timebank sound each time it ends, as long as the deadline has not passed,
        /// the user is not muted, and the seat still belongs to the local user.
        /// </summary>
        private void MpTimeBankMediaEnded(object sender, EventArgs e)
        {
            if (SettingsUser.Current.Mute == false && _currentPlayer?.Id == CPGE.Current.MyId && _dateTimeBankOver > DateTime.Now)
            {
                _mpTimeBank.Position = TimeSpan.Zero;
                _mpTimeBank.Play();
            }
        }

        /// <summary>
        /// Ends this seat's turn display: it stops the timebank sound and the half-turn warning,
        /// hides the turn indicators and restores the semi-transparent black status background.
        /// </summary>
        private void BetPeriodOver()
        {
            _mpTimeBank.Stop();
            _timerPlaySoundAtYourTurn?.Stop();
            divActive.Visibility = Visibility.Collapsed;
            countdownCircle.Visibility = Visibility.Collapsed;
            lblTimebank.Visibility = Visibility.Collapsed;
            divStatus.Background = (Brush)new BrushConverter().ConvertFrom("#AA000000");
        }

        /// <summary>
        /// With keepUntilEndOfHand false the label is hidden after nbSecondKeep seconds, counted
        /// from the latest call.
        /// </summary>
        private void SetStatusLabel(string statusText, bool keepUntilEndOfHand = false, int nbSecondKeep = 3)
        {
            // The status text is always shown in upper case.
            lblStatus.Text = statusText.ToUpper();
            divStatus.Visibility = Visibility.Visible;

            // The hide timer is one-shot and reused. Stopping it before setting the interval
            // restarts the count, so a Call shown 2 s after a Check still stays a full 3 s.
            if (!keepUntilEndOfHand)
            {
                if (_timerSetBackCashText == null)
                {
                    _timerSetBackCashText = new System.Timers.Timer();
                    _timerSetBackCashText.AutoReset = false;
                    _timerSetBackCashText.Elapsed += _timerSetBackCashText_Elapsed;
                }

                _timerSetBackCashText.Stop();
                _timerSetBackCashText.Interval = nbSecondKeep * 1000;
                _timerSetBackCashText.Start();
            }
        }

        /// <summary>
        /// In tournaments the label is always hidden. Elsewhere it is hidden only for a seated
        /// player who is not on the timebank and whose status is not Sitout, Disconnected or
        /// Cashier, so those status labels stay on screen and an empty seat keeps its label.
        /// </summary>
        private void HideStatusLabel()
        {
            if (Context.IsTournament || (_currentPlayer != null && !_isUsingTimebank
                                                                && _currentPlayer.Status != PlayerStatus.Sitout
                                                                && _currentPlayer.Status != PlayerStatus.Disconnected
                                                                && _currentPlayer.Status != PlayerStatus.Cashier))
            {
                divStatus.Visibility = Visibility.Collapsed;
            }
        }

        private void _timerSetBackCashText_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the hide is posted to the dispatcher.
            Dispatcher.BeginInvoke(new Action(HideStatusLabel));
        }

        /// <summary>
        /// A timeToPlay of 0 means the table's default turn length is used. The timer bar is shown
        /// for every player, but the raised cards and the warning timer apply only when this seat
        /// is the local user's.
        /// </summary>
        private void SetCurrentPlayerTurn(int timeToPlay = 0)
        {
            if (timeToPlay == 0)
            {
                timeToPlay = Context.TimeToPlay;
            }

            ShowTimerBar(timeToPlay);
            ShowPlayer();

            if (_idCurrentPlayer == CPGE.Current.MyId)
            {
                if (!HandLogger.EnableHandLogging && SettingsProgram.YourTurnCardsDisplayMode == 1)
                {
                    // In display mode 1 the cards are lifted above the other elements during the
                    // local user's turn.
                    Panel.SetZIndex(gridCards, 1);
                }

                // The warning timer is created once, is one-shot, and is restarted on each turn.
                if (_timerPlaySoundAtYourTurn == null)
                {
                    _timerPlaySoundAtYourTurn = new System.Timers.Timer();
                    _timerPlaySoundAtYourTurn.AutoReset = false;
                    _timerPlaySoundAtYourTurn.Elapsed += timer_Elapsed;
                }

                // Interval is in milliseconds, so timeToPlay * 500 fires at half the turn: with 20
                // seconds the warning sounds after 10 000 ms.
                _timerPlaySoundAtYourTurn.Interval = timeToPlay * 500;
                _timerPlaySoundAtYourTurn.Start();
            }
        }

        /// <summary>
        /// In hand-logging mode the indicators stay hidden, but the circle is still given the
        /// length and its animation is started.
        /// </summary>
        private void ShowTimerBar(int nbSeconds)
        {
            if (!HandLogger.EnableHandLogging)
            {
                divActive.Visibility = Visibility.Visible;
                countdownCircle.Visibility = Visibility.Visible;
            }

            countdownCircle.Seconds = nbSeconds;
            countdownCircle.StartAnimation();
        }

        /// <summary>
        /// Runs on a thread-pool thread at half the turn. The warning sound is played from here,
        /// while activating the window goes through the dispatcher.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            SoundPlay.Play(SoundName.TimeRunning, true, this);
            Dispatcher.BeginInvoke(new Action(() => Util.ActivateWindow(Window.GetWindow(this))));
        }

        /// <summary>
        /// Counts the target text down once per second with discrete key frames. For seconds = 5 it
        /// shows "5" at 0 s, "4" at 1 s, "3" at 2 s, "2" at 3 s, "1" at 4 s and a blank at 5 s.
        /// </summary>
        private void StartCountdown(FrameworkElement target, int seconds)
        {
            target.Visibility = Visibility.Visible;
            StringAnimationUsingKeyFrames animation = new StringAnimationUsingKeyFrames();
            for (int i = seconds; i > 0; i--)
            {
                TimeSpan keyTime = TimeSpan.FromSeconds(seconds - i);
                DiscreteStringKeyFrame frame = new DiscreteStringKeyFrame(i.ToString(), KeyTime.FromTimeSpan(keyTime));
                animation.KeyFrames.Add(frame);
            }

            // A final blank frame at the full length clears the text when the countdown ends.
            animation.KeyFrames.Add(new DiscreteStringKeyFrame(" ", KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds))));
            // The animation targets the element by name, and Begin(this) resolves that name in
            // this control's namescope, so the target must be a named element of this control.
            Storyboard.SetTargetName(animation, target.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(TextBlock.TextProperty));
            Storyboard sb = new Storyboard { Children = { animation } };
            sb.Begin(this);
        }

        /// <summary>
        /// Jumps the displayed stack to player.Money with no animation. A null player is logged and
        /// ignored.
        /// </summary>
        private void SetMoneyText(Player player)
        {
            if (player == null)
            {
                HandLogger.LogError("Missing player ???", Context.Info);
                return;
            }

            string textAmount = Formatting.FormatNumberWithUnit(player.Money, Context.CurrencyPlay, FormatingMode.DisplayZero);
            // A zero-length animation sets Amount at once. OnAmountChange and the next line both
            // write the same formatted text to lblCash.
            SetAmountWithAnimation(player.Money, TimeSpan.Zero);
            lblCash.Text = textAmount;
        }

        /// <summary>
        /// Public entry for a one-second animated change of the displayed stack.
        /// </summary>
        public void SetAmountWithAnimation(long amount)
        {
            SetAmountWithAnimation(amount, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Animates this control's Amount to the new value. With only a To value, the animation
        /// starts from the current Amount, so 1000 to 1500 passes through intermediate values and
        /// OnAmountChange runs for each. The duration becomes zero when animated amounts are off or
        /// hand logging is on. A storyboard holds its end value, so a later Begin replaces the
        /// earlier animation, and direct sets of Amount are masked; this method is the way to
        /// change Amount.
        /// </summary>
        private void SetAmountWithAnimation(long amount, TimeSpan time)
        {
            Storyboard sb = new Storyboard();
            Storyboard.SetTargetProperty(sb, new PropertyPath("Amount"));

            if (!SettingsProgram.AnimatedAmount || HandLogger.EnableHandLogging)
            {
                time = TimeSpan.Zero;
            }

            Int64Animation moneyChanged = new Int64Animation(amount, new Duration(time));
            sb.Children.Add(moneyChanged);
            sb.Begin(this);
        }

        /// <summary>
        /// Reformats lblCash for each new Amount. When the amount becomes positive while the button
        /// still shows the "sitting" text set by ShowSitting, the seat switches to the full player
        /// display. The check compares against the dictionary text, so both must come from the same
        /// key.
        /// </summary>
        private static void OnAmountChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var value = (long)e.NewValue;

            var ctrl = d as ucPlayer;

            ctrl.lblCash.Text = Formatting.FormatNumberWithUnit(value, ctrl.Context.CurrencyPlay, FormatingMode.DisplayZero);

            if (value > 0 && ctrl.cmdTakeSeat.Content.Equals(Dic.Get("TableSitting")))
            {
                ctrl.ShowPlayer();
                ctrl.UpdateLayout();
            }
        }

        /// <summary>
        /// Each handled status shows a 3-second label. The timer then calls HideStatusLabel, which
        /// keeps Sitout, Disconnected and Cashier labels at cash tables, so only Ready's label
        /// actually disappears there. Ready and Sitout also reveal the seat's content, Cashier and
        /// Disconnected leave it as it is, and other statuses change nothing.
        /// </summary>
        private void PlayerStatusChanged(PlayerStatus playerStatus)
        {
            switch (playerStatus)
            {
                case PlayerStatus.Ready:
                    SetStatusLabel(Dic.Get("StatusSitDown"), false, 3);
                    lblStatus.Foreground = Brushes.White;
                    SetAvatarEffect(DefaultOpacity);
                    ShowPlayer();
                    break;

                case PlayerStatus.Cashier:
                    SetStatusLabel(Dic.Get("StatusCashier"), false, 3);
                    lblStatus.Foreground = Application.Current.Resources["DarkGoldBrush"] as Brush;
                    SetAvatarEffect(DefaultOpacity);
                    break;

                case PlayerStatus.Sitout:
                    SetStatusLabel(Dic.Get("StatusSitout"), false, 3);
                    lblStatus.Foreground = Application.Current.Resources["TournamentText"] as Brush;
                    SetAvatarEffect(SitoutOpacity);
                    ShowPlayer();
                    break;

                case PlayerStatus.Disconnected:
                    SetStatusLabel(Dic.Get("StatusDisconnected"), false, 3);
                    lblStatus.Foreground = Application.Current.Resources["RedTextBrush"] as Brush;
                    SetAvatarEffect(DisconnectOpacity);
                    break;
            }
        }

        /// <summary>
        /// Applies the opacity to the avatar image, or to the default avatar when no image is
        /// loaded. The default avatar stays at 0 whenever a real image is present.
        /// </summary>
        private void SetAvatarEffect(double opacity)
        {
            imgAvatar.Opacity = opacity;
            DefaultAvatarImage.Opacity = imgAvatar.Source != null ? 0 : opacity;
        }

        /// <summary>
        /// Tournaments and replays never show the button, and disabled seats always hide it. With
        /// display true (the local user is not seated) the button is clickable and visible only on
        /// an empty seat. With display false it is visible but not clickable, and only on empty
        /// seats when AlwaysShowEmptySeats is on. WinnerGrid is shown only in the second case.
        /// </summary>
        public void ShowTakeSeatButton(bool display)
        {
            if (Context.IsTournament || Context.IsReplay)
            {
                return;
            }
    
            if (Context.IsSeatDisable(Position))
            {
                Util.SetVisible(cmdTakeSeat, false);
                return;
            }
    
            if (display)
            {
                cmdTakeSeat.Content = Dic.Get("TableTakeSeat");
                cmdTakeSeat.IsHitTestVisible = true;
                Util.SetVisible(cmdTakeSeat, _currentPlayer == null);
            }
            else
            {
                var player = Context.GetPlayerAtPosition(Position);
                Util.SetVisible(cmdTakeSeat, SettingsProgram.AlwaysShowEmptySeats && player == null);
                cmdTakeSeat.IsHitTestVisible = false;
            }
    
            Util.SetVisible(WinnerGrid, !display);
        }

        /// <summary>
        /// Placeholder for a seated player without chips. It shows the "sitting" text on the button
        /// and disables clicks. OnAmountChange looks for this exact text.
        /// </summary>
        private void ShowSitting()
        {
            gContent.Visibility = Visibility.Hidden;
            cmdTakeSeat.Visibility = Visibility.Visible;
            cmdTakeSeat.Content = Dic.Get("TableSitting");
            cmdTakeSeat.IsHitTestVisible = false;
        }

        /// <summary>
        /// Shows the seat's content and resets the button text, so OnAmountChange stops treating
        /// the seat as "sitting".
        /// </summary>
        private void ShowPlayer()
        {
            gContent.Visibility = Visibility.Visible;
            cmdTakeSeat.Visibility = Visibility.Collapsed;
            cmdTakeSeat.Content = Dic.Get("TableTakeSeat");
            cmdTakeSeat.IsHitTestVisible = true;
        }

        /// <summary>
        /// Binds a player to the seat, or clears it when p is null. Re-binding the same object
        /// after the first call returns immediately. isNewPlayer is true whenever the id changes or
        /// either side is null, and it decides whether the note is reloaded.
        /// </summary>
        public void SetPlayer(Player p, bool isBounty = false)
        {
            if (p != null && p == _currentPlayer && _init)
            {
                return;
            }

            // The flip layout applies fixed margins and alignments, so repeating it on every
            // binding gives the same result.
            if (Flip)
            {
                FlipPlayerLayoutHorizontally();
            }

            _init = true;

            var isNewPlayer = _currentPlayer == null || p == null || _currentPlayer.Id != p.Id;
            _currentPlayer = p;

            // The bounty badge is only shown here, when requested and the player has a positive
            // bounty. This method never hides it.
            if (isBounty)
            {
                if (_currentPlayer?.Bounty > 0)
                {
                    borderBounty.Visibility = Visibility.Visible;
                    borderBounty.DataContext = _currentPlayer;
                }
            }

            // Clearing the seat hides the content and resets the id to 0, which stops per-player
            // message routing.
            if (p == null)
            {
                gContent.Visibility = Visibility.Hidden;
                _idCurrentPlayer = 0;
                imgAvatar.ImageUrl = null;
            }
            else
            {
                _idCurrentPlayer = p.Id;
                gContent.Visibility = Visibility.Visible;
                cmdTakeSeat.Visibility = Visibility.Collapsed;
                // If resolving the avatar URL fails, the exception is swallowed and the previous
                // image source stays.
                try
                {
                    imgAvatar.ImageUrl = ResourceManager.GetAvatarUrl(p);
                }
                catch (Exception)
                {
                }
                lblName.Text = p.Name;
                lblCash.Text = Formatting.FormatNumberWithUnit(p.Money, Context.CurrencyPlay);

                // Disconnected and sit-out players get their status label. A player at the cashier
                // gets the "sitting" placeholder. A folded player's cards are cleared unless it is
                // currently their turn. Any other player's cards are drawn.
                if (p.Status == PlayerStatus.Disconnected)
                {
                    PlayerStatusChanged(p.Status);
                }
                else if (p.Status == PlayerStatus.Sitout)
                {
                    PlayerStatusChanged(p.Status);
                }
                else if (p.Status == PlayerStatus.Cashier)
                {
                    ShowSitting();
                }
                else if (p.HasFold)
                {
                    if (p.Id != Context.Info.CurrentPlayerTurn)
                    {
                        SetCards(null);
                    }
                }
                else
                {
                    SetCards(p.Cards);
                }

                // If the player is already acting when bound, the turn timer starts with the
                // table's default length.
                if (Context.Info.CurrentPlayerTurn == p.Id)
                {
                    SetCurrentPlayerTurn();
                }

                // A Mark of 1 shows the pro badge, except in hand-logging mode.
                if (p.Mark == 1)
                {
                    if (!HandLogger.EnableHandLogging)
                    {
                        imgProPlayer.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    imgProPlayer.Visibility = Visibility.Collapsed;
                }

                SetStatusRunItTwice();

                UpdateLayout();
            }

            if (isNewPlayer)
            {
                SetNote();
            }
        }

        /// <summary>
        /// A null list clears all seven slots and then passes null to each slot in use. Otherwise
        /// the first NbCards indices are drawn into the slots mapped by GetucCard. For example,
        /// Omaha with 4 cards fills imgCard2 to imgCard5.
        /// </summary>
        private void SetCards(IList<Card> cards)
        {
            if (cards == null)
            {
                imgCard0.SetCard(null);
                imgCard1.SetCard(null);
                imgCard2.SetCard(null);
                imgCard3.SetCard(null);
                imgCard4.SetCard(null);
                imgCard5.SetCard(null);
                imgCard6.SetCard(null);
            }

            for (int i = 0; i < _context.NbCards; i++)
            {
                GetucCard(i).SetCard(cards, i);
            }
        }

        /// <summary>
        /// Checks that the available cash balance covers BB times TakeSeatMin before requesting the
        /// seat. For example, BB 2 and TakeSeatMin 50 require 100. The request sends the rank
        /// mapped from this seat's position.
        /// </summary>
        private void cmdTakeSeat_Click(object sender, RoutedEventArgs e)
        {
            var money = CPGE.Current.GetMoneyBalance(Context.Currency, AccountType.CashAvailable);
            if (money < Context.SummaryRing.BB * Context.SummaryRing.TakeSeatMin)
            {
                WPFMessageBox.Show(Window.GetWindow(this), Dic.Get("ReloadNotEnoughCredit"),
                    Dic.Get("TableTakeSeat"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            CPGE.Current.TakeSeat(Context.Id, Context.GetRankFromPosition(Position));
        }

        /// <summary>
        /// Highlights the winning cards in every slot in use. If the winner label is enabled, it
        /// then fades in over 2 s and back out over 2 s, with rendering limited to 10 frames per
        /// second.
        /// </summary>
        public void SetWinningCards(List<Card> winningCards)
        {
            for (int i = 0; i < _context.NbCards; i++)
            {
                GetucCard(i).SetWinningCards(winningCards);
            }

            if (SettingsProgram.ShowWinningLabel)
            {
                var storyboard = new Storyboard();

                Timeline.SetDesiredFrameRate(storyboard, 10);
                Storyboard.SetTarget(storyboard, WinnerGrid);
                Storyboard.SetTargetProperty(storyboard, new PropertyPath("(Opacity)"));

                var dblAnim = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(2)))
                {
                    AutoReverse = true
                };
                dblAnim.EasingFunction = new CircleEase { EasingMode = EasingMode.EaseOut };
                storyboard.Children.Add(dblAnim);
                storyboard.Begin();
            }
        }

        /// <summary>
        /// Once a deal animation lands on a slot, that slot shows the player's card at the same
        /// index. Empty seats are ignored.
        /// </summary>
        public void ReportAnimationComplete(int cardIndex)
        {
            if (_currentPlayer == null)
            {
                return;
            }

            var card = GetucCard(cardIndex);
            card.SetCard(_currentPlayer.Cards, cardIndex);
        }

        /// <summary>
        /// Maps a card index to a slot so each variant's hand is centred. Hold'em uses slots 2 and
        /// 4, the Omaha variants start at slot 2, and Seven Stud uses all seven slots. Any index
        /// past a variant's range falls to its last slot. Other variants use two slots: 2 and 3 on
        /// a racetrack layout, otherwise 3 and 4.
        /// </summary>
        private ucCard GetucCard(int index)
        {
            switch (_context.Variant)
            {
                case VariantType.TexasHoldEm:
                    return index == 0 ? imgCard2 : imgCard4;

                case VariantType.Omaha:
                case VariantType.TriOmaha:
                    switch (index)
                    {
                        case 0: return imgCard2;
                        case 1: return imgCard3;
                        case 2: return imgCard4;
                        default: return imgCard5;
                    }

                case VariantType.Omaha5:
                    switch (index)
                    {
                        case 0: return imgCard2;
                        case 1: return imgCard3;
                        case 2: return imgCard4;
                        case 3: return imgCard5;
                        default: return imgCard6;
                    }

                case VariantType.SevenStud:
                    switch (index)
                    {
                        case 0: return imgCard0;
                        case 1: return imgCard1;
                        case 2: return imgCard2;
                        case 3: return imgCard3;
                        case 4: return imgCard4;
                        case 5: return imgCard5;
                        default: return imgCard6;
                    }

                default:
                    if (RaceTrack)
                    {
                        return index == 0 ? imgCard2 : imgCard3;
                    }

                    return index == 0 ? imgCard3 : imgCard4;
            }
        }

        /// <summary>
        /// Opens the note editor. Its OK button saves through SaveAndClose.
        /// </summary>
        private void menuNote_Click(object sender, RoutedEventArgs e)
        {
            canvasNote.Visibility = Visibility.Visible;
            txtNote.Focus();
        }

        /// <summary>
        /// Toggles the preferred seat for tables of this size. An existing choice is cleared;
        /// otherwise this seat's rank is stored. The settings are saved immediately in both cases.
        /// </summary>
        private void menuPreferedSeat_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsUser.Current.GetPreferedSeat(Context.NbSeats) != null)
            {
                SettingsUser.Current.ClearPreferedSeat(Context.NbSeats);
            }
            else
            {
                int rank = Context.GetRankFromPosition(Position, false);
                SettingsUser.Current.SetPreferedSeat(Context.NbSeats, rank);
            }
            SettingsUser.Current.Save();
        }

        private void cmdCloseNote_Click(object sender, RoutedEventArgs e)
        {
            SaveAndClose();
        }

        /// <summary>
        /// Mirrors the seat for the other side of the table by swapping alignments and margins.
        /// This method has no reverse.
        /// </summary>
        private void FlipPlayerLayoutHorizontally()
        {
            gridCards.Margin = new Thickness(-40, 0, 40, 44);
            gridNameAndMoney.Margin = new Thickness(0, 0, 14, 0);
            gridPedastal.HorizontalAlignment = HorizontalAlignment.Left;
            imgProPlayer.HorizontalAlignment = HorizontalAlignment.Left;
            imgHasNote.HorizontalAlignment = HorizontalAlignment.Left;
            gridAvatar.HorizontalAlignment = HorizontalAlignment.Right;
            cmdTakeSeat.HorizontalAlignment = HorizontalAlignment.Right;
            borderBounty.HorizontalAlignment = HorizontalAlignment.Right;
            
            gridChat.Margin = new Thickness(0, 0, 25, 70);
            gridChat.HorizontalAlignment = HorizontalAlignment.Right;
            chatBubblePin.HorizontalAlignment = HorizontalAlignment.Right;
        }

        /// <summary>
        /// Loads this player's note from the profile's preferences by player id. A non-empty note
        /// fills the editor and the tooltips and shows the note icon. Otherwise everything is
        /// cleared and the icon hidden. A NullReferenceException is logged instead of propagating.
        /// </summary>
        private void SetNote()
        {
            try
            {
                if (_currentPlayer == null
                    || CPGE.Current.Profile == null
                    || CPGE.Current.Profile.Preferences == null)
                {
                    return;
                }

                Dictionary<int, string> playerNotes = CPGE.Current.Profile.Preferences.PlayerNotes;
                if (playerNotes == null)
                {
                    return;
                }

                playerNotes.TryGetValue(_currentPlayer.Id, out var text);
                if (!string.IsNullOrEmpty(text))
                {
                    gridStats.ToolTip = txtNote.Text = text;
                    imgHasNote.ToolTip = txtNote.Text;
                    imgHasNote.ContextMenu = gridStats.ContextMenu;
                    imgHasNote.Visibility = Visibility.Visible;
                }
                else
                {
                    txtNote.Clear();
                    gridStats.ToolTip = null;
                    imgHasNote.ToolTip = null;
                    imgHasNote.Visibility = Visibility.Collapsed;
                }
            }
            catch (NullReferenceException nre)
            {
                ExceptionLog.Log($"NullReferenceException in method SetNote().{Environment.NewLine}" +
                                 "Exception details:" +
                                 $"{Environment.NewLine}{nre}{Environment.NewLine}Inner Exception details:{Environment.NewLine}{nre.InnerException}");
            }
        }

        /// <summary>
        /// Sends the trimmed note for the seated player's id to the server. An empty seat sends
        /// nothing, but the editor still closes.
        /// </summary>
        private void SaveAndClose()
        {
            if (_idCurrentPlayer != 0)
            {
                CPGE.Current.Send(new ClientMsg { Type = ClientMsgType.SetPlayerNotes, Value = _idCurrentPlayer, Str1 = txtNote.Text.Trim() });
            }

            canvasNote.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Unsubscribes and disposes the timers and the table and connection subscriptions so
        /// pending callbacks and messages no longer reach this control after it leaves the tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_mpTimeBank != null)
            {
                _mpTimeBank.MediaEnded -= MpTimeBankMediaEnded;
            }

            if (_timerPlaySoundAtYourTurn != null)
            {
                _timerPlaySoundAtYourTurn.Elapsed -= timer_Elapsed;
                _timerPlaySoundAtYourTurn.Stop();
                _timerPlaySoundAtYourTurn.Dispose();
            }

            if (_context != null)
            {
                _context.OnTableMsg -= _Context_OnTableMsgDispatcher;
            }

            CPGE.Current.OnCustomMessage -= Current_OnCustomMessage;

            if (_timerSetBackCashText != null)
            {
                _timerSetBackCashText.Elapsed -= _timerSetBackCashText_Elapsed;
                _timerSetBackCashText.Dispose();
            }

            _closed = true;
        }

        /// <summary>
        /// The menu caption reflects whether a preferred seat is already stored for this table
        /// size, matching the toggle in menuPreferedSeat_Click.
        /// </summary>
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            menuSetPreferedSeat.Header = SettingsUser.Current.GetPreferedSeat(Context.NbSeats) != null 
                ? Dic.Get("TableRemoveAsPreferedSeat") 
                : Dic.Get("TableSetAsPreferedSeat");
        }

        /// <summary>
        /// Raises PropertyChanged for the given name, if anything is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

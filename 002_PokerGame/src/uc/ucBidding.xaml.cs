/*
 * Drives the local player's betting panel at a poker table, showing either live action buttons on
 * that player's turn or pre-play checkboxes while others act. Refresh is called for each server
 * message and does its work on the UI dispatcher; it hides the panel on hand and pot events and
 * otherwise picks CurrentPlayerTurn or OtherPlayerTurn from Context.Info.CurrentPlayerTurn. The
 * slider holds the raise amount: preset buttons, the mouse wheel, plus and minus, and the text box
 * all set its value, and its ValueChanged refreshes the raise caption. PrePlayAmount records the
 * minimum bid when a check or call box is ticked, so a queued choice is carried out on the
 * player's turn only if that amount is unchanged. Each action ends in Bid, which hides the panel,
 * sends the amount with the table id and hand number, and sets HasBetThisRound, with -1 standing
 * for fold. Context must be set before Refresh or any handler runs, because every amount property
 * reads through it.
 */
using PokerGameServer;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PokerGame.uc
{
    /// <summary>
    /// Interaction logic for ucBidding.xaml
    /// </summary>
    public partial class ucBidding : UserControl
    {
        #region fields
        const int MaxTextLenghtForCheckBox = 80;
        /// <summary>
        /// Table state read by every amount property and handler; assigned only through the Context
        /// setter.
        /// </summary>
        Table _context;
        #endregion

        public ucBidding()
        {
            InitializeComponent();

            // Localized captions are filled only at run time, not when the control is shown in the
            // designer.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                Translate();

            // Check fiat currency display
            if (SettingsProgram.FiatCurrency == Currency.PlayMoney)
            {
                // Play money has no fiat equivalent, so the four fiat sub-labels are collapsed;
                // this is decided once here, so a later change of SettingsProgram.FiatCurrency
                // does not show or hide them again.
                cmdFoldFiatValue.Visibility = System.Windows.Visibility.Collapsed;
                cmdCallFiatValue.Visibility = System.Windows.Visibility.Collapsed;
                cmdRaiseFiatValue.Visibility = System.Windows.Visibility.Collapsed;
                cmdAllInFiatValue.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills the fixed captions once; chkFold, chkCall, chkAllIn, lblRaise and the all-in label
        /// are rewritten per situation by the turn methods and UpdateBettinButtons.
        /// </summary>
        void Translate()
        {
            cmdBidFullPot.Content = Dic.Get("GlobalPot");
            cmdFoldLabel.Text = Dic.Get("BiddingFold");
            cmdCheckLabel.Text = Dic.Get("BiddingCheck");
            cmdCallLabel.Text = Dic.Get("BiddingCall");

            chkCheck.Content = Dic.Get("PreBiddingCheck");
            chkCall.Content = Dic.Get("PreBiddingCall");
            chkCallAny.Content = Dic.Get("PreBiddingCallAny");
            chkAllIn.Content = Dic.Get("PreBiddingAllIn");

            // All in
            tbConfirmationAllIn.Text = Dic.Get("OptionAllInConfirmation");
            btnConfirmAllIn.Content = Dic.Get("BiddingAllIn");
            btnCancelAllIn.Content = Dic.Get("GlobalCancel");
        }

        /// <summary>
        /// The setter queues SetSliderTickDistance with BeginInvoke, so the slider is retuned on
        /// the UI thread after the setter returns; the getter is private to this control.
        /// </summary>
        public Table Context
        {
            private get
            {
                return _context;
            }
            set
            {
                _context = value;
                this.Dispatcher.BeginInvoke(new Action(SetSliderTickDistance));
            }
        }

        /// <summary>
        /// Set by Bid; while true, OtherPlayerTurn keeps the check pre-play box hidden. Public so
        /// the owner can reset it.
        /// </summary>
        public bool HasBetThisRound { get; set; }

        /// <summary>
        /// Ties slider steps to the current blind: ticks and small change of one BlindCurrent,
        /// large change of two. With BlindCurrent 50, ticks fall every 50 and a large change moves
        /// 100. CurrentPlayerTurn calls it again so a blind change during play is picked up.
        /// </summary>
        private void SetSliderTickDistance()
        {
            sliderBid.TickFrequency = Context.BlindCurrent;
            sliderBid.LargeChange = (Context.BlindCurrent * 2);
            sliderBid.SmallChange = Context.BlindCurrent;
        }

        /// <summary>
        /// These properties read Context.Info on every access, so they always reflect the latest
        /// server state. MinimumBid is the level MoneyBid must reach: equal to MoneyBid means a
        /// check, a negative value forces all-in, and -1 makes the check and call handlers do
        /// nothing.
        /// </summary>
        private long MinimumBid
        {
            get { return Context.Info.MinimunBid; }
        }
        private long MinimumRaise
        {
            get { return Context.Info.MinimunRaise; }
        }
        
        private long MaximumBid
        {
            get { return Context.Info.MaximumBid; }
        }
        private long HighestBet
        {
            get { return Context.Info.HighestBet; }
        }
        /// <summary>
        /// Snapshot of MinimunBid taken when chkCheck or chkCall is ticked. Example: call ticked at
        /// 100, another player raises so MinimumBid becomes 300; 100 != 300, so the queued call is
        /// dropped instead of sent.
        /// </summary>
        private long PrePlayAmount
        {
            get;
            set;
        }


        /// <summary>
        /// Does nothing for replays; otherwise runs synchronously on the dispatcher, so it can be
        /// called from a network thread.
        /// </summary>
        public void Refresh(ServerMsg msg, Player me)
        {
            if (Context.IsReplay)
                return;

            this.Dispatcher.Invoke(new Action(() =>
            {
                // These messages end the betting step, so any queued pre-play is cleared and
                // cannot carry over into the next hand.
                if (msg.Type == ServerMsgType.MoveToPot 
                    || msg.Type == ServerMsgType.HandStart
                    || msg.Type == ServerMsgType.GameStatusChanged)
                {
                    ClearPrePlay();
                    this.Visibility = Visibility.Collapsed;
                    return;
                }

                this.Visibility = Visibility.Visible;

                // A changed minimum bid means someone bet since check was ticked, so the queued
                // check is withdrawn.
                if (PrePlayAmount != MinimumBid)
                {
                    if (chkCheck.IsChecked.Value)
                        chkCheck.IsChecked = false;
                }

                // My bidding
                if (Context.MyId == Context.Info.CurrentPlayerTurn)
                {
                    // Also executes any queued pre-play choice, since this is the first point
                    // where it can act.
                    CurrentPlayerTurn(me);
                }
                else // Other player bidding
                {
                    // Pre-play options are offered only to a seated, connected player still in the
                    // hand with chips and cards; the panel is also hidden when CurrentPlayerTurn
                    // is 0.
                    if (me == null || 
                        Context.Info.CurrentPlayerTurn == 0 ||
                        me.HasFold ||
                        me.Money == 0 ||
                        me.Status == PlayerStatus.Sitout ||
                        me.Status == PlayerStatus.Cashier ||
                        me.Status == PlayerStatus.Disconnected ||
                        me.Cards == null || me.Cards.Count == 0)
                    {
                        this.Visibility = Visibility.Collapsed;
                        ClearPrePlay();
                        return;
                    }
                        
                    OtherPlayerTurn(me);
                }

                this.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Everything is first collapsed and then revealed case by case, so no button survives from
        /// the previous turn. The slider range must be set before UpdateBettinButtons reads its
        /// value, and queued pre-play choices are handled last because they read the visibility
        /// computed above.
        /// </summary>
        void CurrentPlayerTurn(Player me)
        {
            SetSliderTickDistance();

            chkFoldContainer.Visibility = System.Windows.Visibility.Collapsed;
            chkCheckContainer.Visibility = System.Windows.Visibility.Collapsed;
            chkCallContainer.Visibility = System.Windows.Visibility.Collapsed;
            chkCallAnyContainer.Visibility = System.Windows.Visibility.Collapsed;
            chkAllInContainer.Visibility = System.Windows.Visibility.Collapsed;

            cmdFold.Visibility = System.Windows.Visibility.Visible;
            cmdCheck.Visibility = System.Windows.Visibility.Collapsed;
            cmdCall.Visibility = System.Windows.Visibility.Collapsed;
            cmdRaise.Visibility = System.Windows.Visibility.Collapsed;
            divSmallButtons.Visibility = System.Windows.Visibility.Collapsed;
            divSlider.Visibility = System.Windows.Visibility.Collapsed;

            // The all-in button may be collapsed again below for no-limit tables when MaximumBid
            // is not the whole stack.
            Util.SetVisible(cmdAllIn, MaximumBid != 0);

            // Check
            if (MinimumBid < 0)
            {
                // A negative minimum bid offers no call; only fold, all-in and possibly raise
                // remain, and a warning sound plays.
                cmdCall.Visibility = System.Windows.Visibility.Collapsed;
                SoundPlay.Play(SoundName.AllInForce, this);
            }
            else if (MinimumBid == me.MoneyBid)
            {
                // Already matching the minimum bid, so the player may check.
                cmdCheck.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // Call
                cmdCall.Visibility = System.Windows.Visibility.Visible;
                // The caption shows only the chips still to add, e.g. MinimumBid 200 with MoneyBid
                // 50 shows 150, while cmdCall_Click sends MinimumBid itself.
                cmdCallValue.Text = Formatting.FormatNumber(MinimumBid - me.MoneyBid, Context.CurrencyPlay, true); // no fraction
                var callIncrementFiat = CPGE.Current.ConvertToFiatCurrency(Context.CurrencyPlay, MinimumBid - me.MoneyBid);
                cmdCallFiatValue.Text = $"({Formatting.FormatNumberWithUnit(callIncrementFiat, SettingsProgram.FiatCurrency, FormatingMode.DoNotDisplayFraction)})";
            }

            // Set SLIDER
            sliderBid.Maximum = MaximumBid;
            // Clamped so a short stack still gets a valid range: MinimumRaise 400 with MaximumBid
            // 250 gives a slider fixed at 250.
            sliderBid.Minimum = Math.Min(MinimumRaise, MaximumBid);
            sliderBid.Value = sliderBid.Minimum;

            // Refreshes the raise caption and text box for the slider value just set.
            UpdateBettinButtons();

            // All IN      
            if (MaximumBid == (me.Money + me.MoneyBid))
            {
                // When MaximumBid is the whole stack plus chips already in, the button is an
                // all-in showing the extra chips; on other non-no-limit tables it becomes a pot
                // button showing the full MaximumBid.
                cmdAllInLabel.Text = Dic.Get("BiddingAllIn");
                cmdAllInValue.Text = Formatting.FormatNumber(MaximumBid - me.MoneyBid, Context.CurrencyPlay, true); // no fraction
                var callAllInFiat = CPGE.Current.ConvertToFiatCurrency(Context.CurrencyPlay, MaximumBid - me.MoneyBid);
                cmdAllInFiatValue.Text = $"({Formatting.FormatNumberWithUnit(callAllInFiat, SettingsProgram.FiatCurrency, FormatingMode.DoNotDisplayFraction)})";
            }               
            else if (Context.Limit == LimitType.NoLimit)
            {
                cmdAllIn.Visibility = System.Windows.Visibility.Collapsed;
            }                
            else
            {
                cmdAllInLabel.Text = Dic.Get("GlobalPot");
                cmdAllInValue.Text = Formatting.FormatNumber(MaximumBid, Context.CurrencyPlay, true); // no fraction
                var callPotFiat = CPGE.Current.ConvertToFiatCurrency(Context.CurrencyPlay, MaximumBid);
                cmdAllInFiatValue.Text = $"({Formatting.FormatNumberWithUnit(callPotFiat, SettingsProgram.FiatCurrency, FormatingMode.DoNotDisplayFraction)})";
            }

            // Bet/Raise
            var canRaise = (MinimumRaise > 0);
            // Raise controls appear only when the server allows a raise.
            if (canRaise)
            {
                cmdRaise.Visibility = System.Windows.Visibility.Visible;
                divSmallButtons.Visibility = System.Windows.Visibility.Visible;
                divSlider.Visibility = System.Windows.Visibility.Visible;
            }

            //========================
            // 3BB/4BB/5BB
            var show3_4_5 = canRaise && Context.Info.Status == GameStatus.PreFlop && Context.Info.MinimunBid < (Context.BlindCurrent * 4);

            // Blind-multiple presets are offered preflop while the minimum bid is below four times
            // BlindCurrent. Each unit is twice BlindCurrent: BlindCurrent 10 gives 60, 80 and 100,
            // each shown only if it lies between MinimumRaise and MaximumBid.
            var amount3 = AmountIfRaiseTo(3);
            Util.SetVisible(cmd3bb, show3_4_5 && (MinimumRaise <= amount3) && MaximumBid >= amount3);

            var amount4 = AmountIfRaiseTo(4);
            Util.SetVisible(cmd4bb, show3_4_5 && (MinimumRaise <= amount4) && MaximumBid >= amount4);

            var amount5 = AmountIfRaiseTo(5);
            Util.SetVisible(cmd5bb, show3_4_5 && (MinimumRaise <= amount5) && MaximumBid >= amount5);

            // When any blind-multiple preset is shown, the pot-fraction presets stay hidden so
            // only one set appears.
            var anyBigBlindButtonVisible = (cmd3bb.Visibility == System.Windows.Visibility.Visible)
                || (cmd4bb.Visibility == System.Windows.Visibility.Visible)
                || (cmd5bb.Visibility == System.Windows.Visibility.Visible);

            //========================
            // x/4 / 1/2 / 3/4 / Pot

            var pot = _context.PotBet;

            // x/4
            var quarterPot = (long)Math.Ceiling( pot / 4d);
            // Fractions round up. Pot 150 gives 38 for a quarter, 75 for a half and 113 for three
            // quarters, each shown only within MinimumRaise..MaximumBid.
            Util.SetVisible(cmdBidQuarterPot, !anyBigBlindButtonVisible && canRaise && (MinimumRaise <= quarterPot) && MaximumBid >= quarterPot);
            cmdBidQuarterPot.ToolTip = Dic.Get("BiddingRaiseQuarterPot") + ": " + Formatting.FormatNumberWithUnit(quarterPot, Context.CurrencyPlay);

            // 1/2
            var halfPot = (long)Math.Ceiling(pot / 2d);
            Util.SetVisible(cmdBidHalfPot, !anyBigBlindButtonVisible && canRaise && (MinimumRaise <= halfPot) && MaximumBid >= halfPot);
            cmdBidHalfPot.ToolTip = Dic.Get("BiddingRaiseHalfPot") + ": " + Formatting.FormatNumberWithUnit(halfPot, Context.CurrencyPlay);

            // 3/4 
            var threeQuarterPot = (long)Math.Ceiling((pot * 3) / 4d);
            Util.SetVisible(cmdBidThreeQuarterPot, !anyBigBlindButtonVisible && canRaise && (MinimumRaise <= threeQuarterPot) && MaximumBid >= threeQuarterPot);
            cmdBidThreeQuarterPot.ToolTip = Dic.Get("BiddingRaiseThreeQuarterPot") + ": " + Formatting.FormatNumberWithUnit(threeQuarterPot, Context.CurrencyPlay);

            // Pot
            Util.SetVisible(cmdBidFullPot, (MaximumBid > pot));
            // Unlike the fractions, the pot button depends only on MaximumBid exceeding the pot,
            // not on canRaise or the blind presets.
            cmdBidFullPot.ToolTip = Dic.Get("BiddingRaiseFullPot") + ": " + Formatting.FormatNumberWithUnit(pot, Context.CurrencyPlay);


            //========================
            // Pre-play
            //========================

            if (chkFold.IsChecked.Value)
            {
                // A queued fold becomes a check when checking is free; otherwise -1 is sent, which
                // Bid passes on as a fold.
                chkFold.IsChecked = false;

                // check free
                if (cmdCheck.Visibility == Visibility.Visible && MinimumBid == Context.Me.MoneyBid)
                {
                    Bid(MinimumBid);
                    return;
                }

                Bid(-1);
                return;
            }

            if (PrePlayAmount == MinimumBid)
            {
                // A queued check acts only if the minimum bid is unchanged. If checking is no
                // longer shown, the box is cleared and the method still returns, so no turn alert
                // sounds.
                if (chkCheck.IsChecked.Value)
                {
                    chkCheck.IsChecked = false;
                    if (cmdCheck.Visibility == Visibility.Visible)
                        cmdCheck_Click(null, null);
                    return;
                }
            }

            // Call needs an unchanged amount, call-any does not. cmdCall_Click sends MinimumBid
            // whichever button is shown, so in a check situation this checks.
            if ((PrePlayAmount == MinimumBid && chkCall.IsChecked.Value) || chkCallAny.IsChecked.Value)
            {
                chkCall.IsChecked = false;
                chkCallAny.IsChecked = false;
                cmdCall_Click(null, null);
                return;
            }

            // May open the all-in confirmation popup instead of bidding at once.
            if (chkAllIn.IsChecked.Value)
            {
                chkAllIn.IsChecked = false;
                cmdAllIn_Click(null, null);
                return;
            }

            // Reaching here mean there are not a pre playng mecanism triggered
            // => Your Turn
            var wnd = Window.GetWindow(this);
            // The turn alert sounds only when the window is not the active one and the user has
            // not muted it.
            if (!wnd.IsActive && !SettingsUser.Current.MuteYourTurnAlert)
                SoundPlay.Play(SoundName.YourTurn, true, this);

            // The window is brought forward only for a player in Ready status.
            if (me.Status == PlayerStatus.Ready)
                Util.ActivateWindow(wnd);
        }


        /// <summary>
        /// Raise target in units of twice BlindCurrent: nbBB 3 with BlindCurrent 25 gives 150.
        /// </summary>
        long AmountIfRaiseTo(int nbBB)
        {
            return (Context.BlindCurrent * 2) * nbBB;
        }

        /// <summary>
        /// Swaps the action buttons for pre-play boxes and tailors their captions. Checking is
        /// treated as free when nothing is in yet, or when the big blind posted exactly twice
        /// Context.Blind and MoneyBidTotal is 0; then fold reads Check/Fold.
        /// </summary>
        void OtherPlayerTurn(Player me)
        {
            popupAllInConfirmation.Visibility = Visibility.Collapsed;

            // Hide all Bids button
            cmdFold.Visibility = System.Windows.Visibility.Collapsed;
            cmdCheck.Visibility = System.Windows.Visibility.Collapsed;
            cmdCall.Visibility = System.Windows.Visibility.Collapsed;
            cmdRaise.Visibility = System.Windows.Visibility.Collapsed;
            cmdAllIn.Visibility = System.Windows.Visibility.Collapsed;
            divSmallButtons.Visibility = System.Windows.Visibility.Collapsed;
            divSlider.Visibility = System.Windows.Visibility.Collapsed;

            // Init options
            chkFoldContainer.Visibility = System.Windows.Visibility.Visible;
            chkCallAnyContainer.Visibility = System.Windows.Visibility.Visible;
            chkAllInContainer.Visibility = System.Windows.Visibility.Visible;

            // Check situation
            if (MinimumBid == me.MoneyBid)
            {
                // Free play?
                if (me.MoneyBid == 0 || (me.IsBigBlind && me.MoneyBid == (Context.Blind * 2) && me.MoneyBidTotal == 0))
                {
                    // The check box is hidden once the player has already bet this round.
                    chkFold.Content = Dic.Get("BiddingCheck") + "/" + Dic.Get("BiddingFold");
                    Util.SetVisible(chkCheckContainer, !HasBetThisRound);
                    chkCallContainer.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    chkFold.Content = Dic.Get("BiddingFold");
                    // Caption shows the chips to add, e.g. HighestBet 300 with MoneyBid 100 reads
                    // call 200; a call ticked at a different minimum is cleared.
                    chkCall.Content = Dic.Get("PreBiddingCall") + " " + Formatting.FormatNumber(HighestBet - me.MoneyBid, Context.CurrencyPlay, false);
                    if (chkCall.IsChecked.Value && MinimumBid != PrePlayAmount)
                        chkCall.IsChecked = false;
                    chkCheckContainer.Visibility = System.Windows.Visibility.Collapsed;
                    // Hidden again below when HighestBet exceeds the player's stack plus chips
                    // already in.
                    chkCallContainer.Visibility = System.Windows.Visibility.Visible;

                    // player don't have enough money
                    if (HighestBet > me.Money + me.MoneyBid)
                        chkCallContainer.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                chkFold.Content = Dic.Get("BiddingFold");
                chkCall.Content = Dic.Get("PreBiddingCall") + " " + Formatting.FormatNumber(HighestBet - me.MoneyBid, Context.CurrencyPlay, false);
                if (chkCall.IsChecked.Value && MinimumBid != PrePlayAmount)
                    chkCall.IsChecked = false;
                chkCheckContainer.Visibility = System.Windows.Visibility.Collapsed;
                chkCallContainer.Visibility = System.Windows.Visibility.Visible;

                // player don't have enough money
                if (HighestBet > me.Money + me.MoneyBid)
                    chkCallContainer.Visibility = System.Windows.Visibility.Collapsed;
            }

            // All in
            if (Context.Limit == LimitType.PotLimit)
                chkAllIn.Content = Dic.Get("GlobalPot");

            // Fixed-limit tables get no all-in box; pot-limit tables relabel it as pot.
            if (Context.Limit == LimitType.FixedLimit)
                chkAllInContainer.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Also closes the confirmation popup, so a pending all-in cannot be confirmed after the
        /// hand moves on.
        /// </summary>
        private void ClearPrePlay()
        {
            chkFold.IsChecked = false;
            chkCheck.IsChecked = false;
            chkCall.IsChecked = false;
            chkCallAny.IsChecked = false;
            chkAllIn.IsChecked = false;
            popupAllInConfirmation.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// When checking is free, folding asks first: Yes folds, No checks, and any other result
        /// does nothing.
        /// </summary>
        private void cmdFold_Click(object sender, RoutedEventArgs e)
        {
            if (MinimumBid == Context.Me.MoneyBid)
            {
                // check free to play
                var result = WPFMessageBox.Show(Window.GetWindow(this), Dic.Get("BiddingFreeCheck"), Dic.Get("BiddingFold"), new string[] { Dic.Get("BiddingFold"), Dic.Get("BiddingCheck") }, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        Bid(-1);
                        break;
                    case MessageBoxResult.No:
                        cmdCheck_Click(sender, e);
                        break;
                }
            }
            else
            {
                Bid(-1);
            }
        }
        /// <summary>
        /// Sends MinimumBid; called with null arguments by the pre-play logic.
        /// </summary>
        private void cmdCheck_Click(object sender, RoutedEventArgs e)
        {
            // Propagation of the previous action
            if (this.MinimumBid == -1)
                return;

            Bid(this.MinimumBid);
        }
        /// <summary>
        /// Identical to check: both send MinimumBid, the level the bid must reach.
        /// </summary>
        private void cmdCall_Click(object sender, RoutedEventArgs e)
        {
            // Propagation of the previous action
            if (this.MinimumBid == -1)
                return;

            Bid(this.MinimumBid);
        }

        /// <summary>
        /// The slider value is sent as is. If it is the whole stack and confirmation is on, where a
        /// null user setting falls back to the program default, the popup opens and the amount
        /// waits in btnConfirmAllIn.Tag.
        /// </summary>
        private void cmdRaise_Click(object sender, RoutedEventArgs e)
        {
            long bidAmount = (long)sliderBid.Value;

            // Check for AllIn
            if (
                (SettingsUser.Current.AskConfirmationBeforeAllIn ?? SettingsProgram.AskConfirmationBeforeAllIn)
                && bidAmount == (_context.Me.Money + _context.Me.MoneyBid))
            {
                // Show confirmation popup
                popupAllInConfirmation.Visibility = Visibility.Visible;

                // Store bid amount
                btnConfirmAllIn.Tag = bidAmount;
                return;
            }

            Bid(bidAmount);
        }

        /// <summary>
        /// On pot-limit tables MaximumBid can be less than the stack, so no confirmation is asked
        /// there.
        /// </summary>
        private void cmdAllIn_Click(object sender, RoutedEventArgs e)
        {

            // Check for AllIn
            if (
                (SettingsUser.Current.AskConfirmationBeforeAllIn ?? SettingsProgram.AskConfirmationBeforeAllIn)
                && MaximumBid == (_context.Me.Money + _context.Me.MoneyBid))
            {
                // Show confirmation popup
                popupAllInConfirmation.Visibility = Visibility.Visible;

                // Store bid amount
                btnConfirmAllIn.Tag = MaximumBid;
                return;
            }

            Bid(MaximumBid);

        }

        private void btnConfirmAllIn_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the boxed long stored by the raise or all-in handler.
            Bid((long)btnConfirmAllIn.Tag);

            // Hide popup
            popupAllInConfirmation.Visibility = Visibility.Collapsed;
        }

        private void btnCancelAllIn_Click(object sender, RoutedEventArgs e)
        {
            // Hide popup
            popupAllInConfirmation.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hiding first keeps a second click from sending another bid before the next Refresh shows
        /// the panel again. -1 means fold.
        /// </summary>
        private void Bid(long amount)
        {
            // Block UI until result is computed
            Util.SetVisibleDispatch(this, false);

            CPGE.Current.Bid(Context.Info.Id, Context.Info.HandNumber, amount);

            HasBetThisRound = true;
        }

        /// <summary>
        /// Toggles only when the container itself is clicked; a click on the checkbox toggles it
        /// natively and would otherwise toggle twice. The other container handlers follow the same
        /// rule.
        /// </summary>
        private void chkFoldContainer_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == sender)
                chkFold.IsChecked = !chkFold.IsChecked.Value;
        }

        /// <summary>
        /// Pre-play boxes are mutually exclusive; ticking one clears the other four, and the other
        /// Checked handlers do the same.
        /// </summary>
        private void chkFold_Checked(object sender, RoutedEventArgs e)
        {
            if (chkFold.IsChecked.Value)
            {
                chkCheck.IsChecked = false;
                chkCall.IsChecked = false;
                chkCallAny.IsChecked = false;
                chkAllIn.IsChecked = false;
            }
        }

        private void chkCheckContainer_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == sender)
                chkCheck.IsChecked = !chkCheck.IsChecked.Value;
        }

        private void chkCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (chkCheck.IsChecked.Value)
            {
                chkFold.IsChecked = false;
                chkCall.IsChecked = false;
                chkCallAny.IsChecked = false;
                chkAllIn.IsChecked = false;

                // Records the minimum bid the check was chosen at, for the unchanged-amount test.
                PrePlayAmount = Context.Info.MinimunBid;
            }
        }

        private void chkCallContainer_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == sender)
                chkCall.IsChecked = !chkCall.IsChecked.Value;
        }

        private void chkCall_Checked(object sender, RoutedEventArgs e)
        {
            if (chkCall.IsChecked.Value)
            {
                chkCheck.IsChecked = false;
                chkFold.IsChecked = false;
                chkCallAny.IsChecked = false;
                chkAllIn.IsChecked = false;

                // Same snapshot as check, so a later raise cancels the queued call.
                PrePlayAmount = Context.Info.MinimunBid;
            }
        }
        private void chkCallAnyContainer_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == sender)
                chkCallAny.IsChecked = !chkCallAny.IsChecked.Value;
        }

        private void chkCallAny_Checked(object sender, RoutedEventArgs e)
        {
            if (chkCallAny.IsChecked.Value)
            {
                // Call-any takes no snapshot because it acts at any amount.
                chkFold.IsChecked = false;
                chkCheck.IsChecked = false;
                chkCall.IsChecked = false;
                chkAllIn.IsChecked = false;
            }
        }
        private void chkAllInContainer_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == sender)
                chkAllIn.IsChecked = !chkAllIn.IsChecked.Value;
        }

        private void chkAllIn_Checked(object sender, RoutedEventArgs e)
        {
            if (chkAllIn.IsChecked.Value)
            {
                chkFold.IsChecked = false;
                chkCheck.IsChecked = false;
                chkCall.IsChecked = false;
                chkCallAny.IsChecked = false;
            }
        }

        private void sliderBid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // One wheel notch moves two BlindCurrent: value 100 with BlindCurrent 10 becomes 120
            // up or 80 down before Util.RoundBid with the slider bounds.
            var blindIncrement = Context.BlindCurrent * 2;

            // Move a little bit forward with the wheel
            double plusMinus = (e.Delta > 0) ? sliderBid.Value + blindIncrement : sliderBid.Value - blindIncrement;
            sliderBid.Value = Util.RoundBid(
                (long)plusMinus,
                (long)sliderBid.Minimum,
                (long)sliderBid.Maximum,
                blindIncrement);
        }

        private void sliderBid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // If previous focus was the bid amount textBox then we need to remove focus to still be able to fire text changed event
            txtBidValue.MoveFocus(new System.Windows.Input.TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// A middle click raises at the current slider value.
        /// </summary>
        private void sliderBid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Middle button bet round
            if (e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Pressed)
                cmdRaise_Click(sender, e);
        }


        /// <summary>
        /// double.TryParse only gates the input; Formatting.ParseNumber gives the amount. Above
        /// MaximumBid both slider and text snap to the maximum. Below MinimumBid the slider moves,
        /// and WPF clamps it to its own Minimum, but the text is left as typed so a partial number
        /// such as 5 on the way to 500 is not overwritten.
        /// </summary>
        private void txtBidValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            double d;
            if (double.TryParse(this.txtBidValue.Text, out d))
            {
                var value = Formatting.ParseNumber(this.txtBidValue.Text, Context.CurrencyPlay);
                if (value > MaximumBid)
                {
                    sliderBid.Value = this.MaximumBid;
                    this.txtBidValue.Text = Formatting.FormatNumber(MaximumBid, Context.CurrencyPlay);
                    this.txtBidValue.CaretIndex = this.txtBidValue.Text.Length;
                }
                else if (value < MinimumBid)
                {
                    sliderBid.Value = this.MinimumBid;
                    this.txtBidValue.CaretIndex = this.txtBidValue.Text.Length;
                }
                else
                {
                    sliderBid.Value = value;
                    this.txtBidValue.CaretIndex = this.txtBidValue.Text.Length;
                }
            }
        }

        private void txtBidValue_KeyDown(object sender, KeyEventArgs e)
        {
            decimal d;
            // Enter sends the parsed amount through the slider, which clamps it to its range, and
            // bids directly without the all-in confirmation of cmdRaise_Click.
            if ((e.Key == Key.Return || e.Key == Key.Enter) && decimal.TryParse(this.txtBidValue.Text, out d))
            {
                sliderBid.Value = Formatting.ParseNumber(this.txtBidValue.Text, Context.CurrencyPlay);
                Bid((long)sliderBid.Value);
            }
        }

        private void sliderBid_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateBettinButtons();
        }

        /// <summary>
        /// The caption reads bet when MinimumBid is 0, all-in when the amount is the whole stack,
        /// otherwise raise to. The text box is rewritten only without keyboard focus, so typing is
        /// not overwritten by the ValueChanged its own TextChanged causes.
        /// </summary>
        private void UpdateBettinButtons()
        {
            Player me = Context.Me;
            if (me == null) return;

            // bet button and textbox
            var amount = (long)sliderBid.Value;
            if (MinimumBid == 0)
            {
                this.lblRaise.Text = Dic.Get("BiddingBet");
                this.cmdRaiseValue.Text = Formatting.FormatNumber(amount, Context.CurrencyPlay, true); // no fraction
                var betFiat = CPGE.Current.ConvertToFiatCurrency(Context.CurrencyPlay, amount);
                this.cmdRaiseFiatValue.Text = $"({Formatting.FormatNumberWithUnit(betFiat, SettingsProgram.FiatCurrency, FormatingMode.DoNotDisplayFraction)})";
            }
            else
            {
                if (amount == me.Money + me.MoneyBid)
                    this.lblRaise.Text = Dic.Get("BiddingAllIn");
                else
                    this.lblRaise.Text = Dic.Get("BiddingRaiseTo");
                this.cmdRaiseValue.Text = Formatting.FormatNumber(amount, Context.CurrencyPlay, true); // no fraction
                var raiseFiat = CPGE.Current.ConvertToFiatCurrency(Context.CurrencyPlay, amount);
                this.cmdRaiseFiatValue.Text = $"({Formatting.FormatNumberWithUnit(raiseFiat, SettingsProgram.FiatCurrency, FormatingMode.DoNotDisplayFraction)})";
            }

            if (!txtBidValue.IsKeyboardFocused)
                txtBidValue.Text = Formatting.FormatNumber(amount, Context.CurrencyPlay);

        }

        private void cmd3bb_Click(object sender, RoutedEventArgs e)
        {
            // Presets only move the slider, which clamps to its range; the player still presses
            // raise.
            sliderBid.Value = AmountIfRaiseTo(3);
        }
        private void cmd4bb_Click(object sender, RoutedEventArgs e)
        {
            sliderBid.Value = AmountIfRaiseTo(4);
        }
        private void cmd5bb_Click(object sender, RoutedEventArgs e)
        {
            sliderBid.Value = AmountIfRaiseTo(5);
        }

        // The fractions round up, as the buttons' tooltips and visibility do.
        private void cmdBidQuarterPot_Click(object sender, RoutedEventArgs e)
        {
            sliderBid.Value = Math.Ceiling(_context.PotBet / 4d);
        }

        private void cmdBidHalfPot_Click(object sender, RoutedEventArgs e)
        {
            sliderBid.Value = Math.Ceiling(_context.PotBet / 2d);
        }
        private void cmdBidTreeQuarterPot_Click(object sender, RoutedEventArgs e)
        {
            sliderBid.Value = Math.Ceiling((_context.PotBet * 3) / 4d);
        }


        private void cmdBidFullPot_Click(object sender, RoutedEventArgs e)
        {
            sliderBid.Value = _context.PotBet;
        }

        /// <summary>
        /// Step for plus and minus: twice BlindCurrent times ceil(max(call amount, BlindCurrent) *
        /// 0.15 / BlindCurrent). BlindCurrent 10 and 400 to call: 60/10 = 6, step 120. Nothing to
        /// call: 1.5/10 rounds up to 1, step 20.
        /// </summary>
        public long BetIncreaseOrDecrease
        {
            get { return (Context.BlindCurrent * 2) * (long)Math.Ceiling(Math.Max(MinimumBid - Context.Me.MoneyBid, Context.BlindCurrent) * .15 / Context.BlindCurrent); }
        }

        private void cmdMin_Click(object sender, RoutedEventArgs e)
        {
            // The slider raises this to its own Minimum when MinimumBid is lower.
            sliderBid.Value = MinimumBid;
        }

        private void cmdMinus_Click(object sender, RoutedEventArgs e)
        {
            // The slider keeps the result within its range.
            sliderBid.Value -= BetIncreaseOrDecrease;
        }

        private void cmdMax_Click(object sender, RoutedEventArgs e)
        {
            sliderBid.Value = MaximumBid;
        }

        private void cmdPlus_Click(object sender, RoutedEventArgs e)
        {
            sliderBid.Value += BetIncreaseOrDecrease;
        }
    }
}

/*
 * Shows a bet or pot as up to four chip stacks with a text label, and animates both the counted
 * amount and the chips' flight to a winner. SetAmount runs on the UI thread and fills the stacks
 * in one of two chip modes. It then animates AmountDisplay and AmountDisplayExtra, whose change
 * callbacks call SetText to format the label. SetContext should come first, because Currency and
 * Blind drive both the chip breakdown and the formatting. MoveTo animates Canvas.Left and
 * Canvas.Top in one or two legs. When the animation completes, the control hides, resets to zero
 * and raises OnMove.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using PokerGameServer;

namespace PokerGame.uc
{
    /// <summary>
    /// Interaction logic for ucAmount.xaml
    /// </summary>
    public partial class ucAmount : UserControl
    {
        public delegate void OnMoveHandler(object sender, EventArgs e);

        private const string Pathbase = "pack://application:,,,/Theme;component/Images/Chips/";

        /// <summary>
        /// Static, so it is computed once from the settings when the type first loads: half of
        /// TimeWaitMoveChipsToPot seconds.
        /// </summary>
        public static TimeSpan TimeSpanAnimationMoveChips = TimeSpan.FromSeconds(SettingsLocal.Current.TimeWaitMoveChipsToPot / 2d);

        public static readonly DependencyProperty AmountDisplayProperty = DependencyProperty.Register(
            nameof(AmountDisplay), typeof(long), typeof(ucAmount), new PropertyMetadata(OnAmountDisplayChange));

        public static readonly DependencyProperty AmountDisplayExtraProperty = DependencyProperty.Register(
            nameof(AmountDisplayExtra), typeof(long), typeof(ucAmount), new PropertyMetadata(OnAmountDisplayExtraChange));

        /// <summary>
        /// The first leg of the move to the winner takes a third of TimeWaitWinnerOfPot and the
        /// second leg a quarter; for example, 6 s gives 2 s and 1.5 s, 3.5 s in all.
        /// </summary>
        public static TimeSpan TimeSpanAnimationMoveChipsToWinner = TimeSpan.FromSeconds(SettingsLocal.Current.TimeWaitWinnerOfPot / 3d);
        public static TimeSpan TimeSpanAnimationMoveChipsToWinner2ndHalf = TimeSpan.FromSeconds(SettingsLocal.Current.TimeWaitWinnerOfPot / 4d);

        private static readonly TimeSpan TimeSpanCountChips = TimeSpan.FromSeconds(0.1);
        /// <summary>
        /// Indexed by entry position in the reversed Stacks.GetStack result, counting zero entries
        /// too, so a color follows the stack slot from GetStack rather than the visual stack it
        /// lands on.
        /// </summary>
        private static readonly BitmapImage[] Colors =
        [
            new BitmapImage(new Uri(Pathbase + "white.png", UriKind.Absolute)),
            new BitmapImage(new Uri(Pathbase + "red.png", UriKind.Absolute)),
            new BitmapImage(new Uri(Pathbase + "yellow.png", UriKind.Absolute)),
            new BitmapImage(new Uri(Pathbase + "black.png", UriKind.Absolute)),
            new BitmapImage(new Uri(Pathbase + "purple.png", UriKind.Absolute)),

            new BitmapImage(new Uri(Pathbase + "blue.png", UriKind.Absolute)),
            new BitmapImage(new Uri(Pathbase + "marron.png", UriKind.Absolute)),
            new BitmapImage(new Uri(Pathbase + "steal.png", UriKind.Absolute)),
            new BitmapImage(new Uri(Pathbase + "teal.png", UriKind.Absolute)),
            new BitmapImage(new Uri(Pathbase + "pink.png", UriKind.Absolute)),
            new BitmapImage(new Uri(Pathbase + "green2.png", UriKind.Absolute)),

            new BitmapImage(new Uri(Pathbase + "brown.png", UriKind.Absolute)),
            new BitmapImage(new Uri(Pathbase + "brown2.png", UriKind.Absolute)),
            new BitmapImage(new Uri(Pathbase + "green.png", UriKind.Absolute))
        ];

        /// <summary>
        /// The order added in the constructor decides which visual stack receives which chips; the
        /// count of four limits how many denominations can be shown.
        /// </summary>
        private readonly List<ucStack> _stacks = [];
        private bool _displayTextForPot;
        private bool _flip;

        public ucAmount()
        {
            InitializeComponent();

            _stacks.Add(ucStack1);
            _stacks.Add(ucStack2);
            _stacks.Add(ucStack3);
            _stacks.Add(ucStack4);

            borderPot.Visibility = Visibility.Collapsed;

            // With hand logging on, the chips are hidden and only a high-contrast label remains;
            // the count animations also run with zero duration in that mode.
            if (HandLogger.EnableHandLogging)
            {
                canvasStacks.Visibility = Visibility.Hidden;
                borderPot.Background = Brushes.Black;
                lblAmount.Foreground = Brushes.Cyan;
                lblAmount.FontSize = 14;
            }
        }

        public event OnMoveHandler? OnMove;

        /// <summary>
        /// Canvas.GetLeft and GetTop return NaN until a position has been set, so this point can
        /// contain NaN.
        /// </summary>
        public Point OriginalPosition => new(Canvas.GetLeft(this), Canvas.GetTop(this));

        public PlayerHand? WinInfo { get; set; }

        private Currency Currency { get; set; }
        private long Blind { get; set; }

        /// <summary>
        /// Call this before SetAmount, because Blind feeds Stacks.GetStack and the decimal rule in
        /// SetText, and Currency feeds every conversion and format.
        /// </summary>
        public void SetContext(Currency currency, long blind, int seatIndex = -1)
        {
            Currency = currency;
            Blind = blind;
            SeatIndex = seatIndex;
        }

        public int SeatIndex { get; set; }

        [System.ComponentModel.Description("Display the text in white bellow the chipds")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(false)]
        public bool DisplayTextForPot
        {
            get => _displayTextForPot;
            set
            {
                _displayTextForPot = value;

                // Only hides lblAmount; setting false does not show it again here, because SetText
                // recomputes both label visibilities on the next amount change.
                if (value)
                {
                    lblAmount.Visibility = Visibility.Collapsed;
                }
            }
        }

        [Obsolete("Completly removed property, the label is now automatically place")]
        public int DisplayAmountTop { get; set; }

        [System.ComponentModel.Description("Display chip in a different angle")]
        [System.ComponentModel.Browsable(true)]
        public bool Flip
        {
            get => _flip;
            set
            {
                if (_flip == value)
                {
                    return;
                }

                _flip = value;

                // When flipped, the label box sits on the left of the chips instead of the right.
                borderPot.HorizontalAlignment = _flip ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            }
        }

        public long Amount { get; set; }

        public void SetAmount(long newAmount, long newExtraAmount = 0, bool instant = false)
        {
            // May be called from other threads; the call is queued asynchronously on the UI
            // dispatcher, so it returns before the update is applied.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.BeginInvoke(new Action(() => { SetAmount(newAmount, newExtraAmount, instant); }));
                return;
            }

            // The control stays visible while either the main amount or the extra amount is
            // nonzero.
            this.SetVisible(newAmount != 0 || newExtraAmount != 0);

            // The stacks are rebuilt only when the main amount changes; an extra-only change skips
            // this and just animates the label.
            if (newAmount != Amount)
            {
                if (SettingsUser.ChipMode == 2)
                {
                    // The raw amount is converted into currency units, then replaced by the
                    // converted value from CurrencyConversion's second out parameter.
                    decimal amountRemaining = newAmount.RawNumberToDecimalForCurrency(Currency);

                    Formatting.CurrencyConversion(Currency, amountRemaining, out _, out amountRemaining, false);

                    List<DenominationCount> counts = [];

                    // Greedy breakdown from the largest fixed chip value down. With hypothetical
                    // values 1, 5 and 25, an amount of 37 gives 25×1, 5×2 and 1×2. The loop stops
                    // once four denominations are collected, and any smaller remainder is not
                    // shown.
                    for (int i = Stacks.FixValueChips.Length - 1; i >= 0; i--)
                    {
                        decimal denom = Stacks.FixValueChips[i];

                        int denomCount = (int)(amountRemaining / denom);

                        if (denomCount > 0)
                        {
                            counts.Add(new DenominationCount(denom, denomCount));
                        }

                        amountRemaining -= denomCount * denom;

                        if (counts.Count >= _stacks.Count)
                        {
                            break;
                        }
                    }

                    // Reversed so the list runs from the smallest to the largest denomination.
                    counts.Reverse();

                    // Because we only have 4 stacks also adjust the position up to the highest denomination so the lower ones
                    // are not visible since we can't estimate the total amount they have.
                    int stackRingPosition = (_stacks.Count - counts.Count) / 2;

                    for (int i = 0; i < _stacks.Count; i++)
                    {
                        // Rotates which visual stack gets each denomination. With two counts the
                        // offset is (4−2)/2 = 1, so counts go to stacks 1 and 2, and stacks 3 and
                        // 0 are emptied. This centres the used stacks.
                        ucStack ucStackCurrent = _stacks[(i + stackRingPosition) % _stacks.Count];

                        if (counts.Count <= i)
                        {
                            // Unused stacks are always cleared instantly, whatever the instant
                            // argument says.
                            ucStackCurrent.SetAmount(0, true);
                        }
                        else
                        {
                            DenominationCount denominationCount = counts[i];

                            // Builds the chip image file name. Values below 1 use two invariant
                            // decimals, for example 0.25 becomes chip0.25.png, and larger values
                            // use the integer, for example 100 becomes chip100.png.
                            string coinPath = denominationCount.Denomination < 1 ? denominationCount.Denomination.ToString("N2", CultureInfo.InvariantCulture) : ((int)denominationCount.Denomination).ToString("D");

                            ucStackCurrent.SetChipImage(new BitmapImage(new Uri(Pathbase + $"chip{coinPath}.png", UriKind.Absolute)));
                            ucStackCurrent.SetAmount(denominationCount.Count, instant);
                        }
                    }
                }
                else
                {
                    // Other modes: each positive entry of the reversed GetStack result fills the
                    // next visual stack with the color at its own index.
                    List<int> stack = Stacks.GetStack(newAmount, Blind);
                    stack.Reverse();

                    int i = 0;
                    // Once MoveNext returns false, List's enumerator sets Current to null, and the
                    // later checks rely on that.
                    var ie = _stacks.GetEnumerator();
                    ie.MoveNext();

                    foreach (int amount in stack)
                    {
                        if (amount > 0)
                        {
                            if (ie.Current == null)
                            {
                                return;
                            }

                            ie.Current.SetChipImage(Colors[i]);
                            ie.Current.SetAmount(amount, instant);
                            // Once all four visual stacks are filled, any remaining denominations
                            // are dropped.
                            if (!ie.MoveNext())
                            {
                                break;
                            }
                        }

                        i++;
                        // Stops after the 14 color entries; later entries from GetStack are never
                        // drawn.
                        if (i >= Colors.Length)
                        {
                            break;
                        }
                    }

                    // Empties the stacks that were not filled; after the break above, Current is
                    // already null and nothing runs.
                    while (ie.Current != null)
                    {
                        ie.Current.SetAmount(0, instant);
                        ie.MoveNext();
                    }
                }
            }

            TimeSpan timeSpan = TimeSpanCountChips;
            // The label counts up over 0.1 s only when the amount grows. Decreases, drops to zero,
            // instant calls and hand logging jump straight to the new value.
            if (((newAmount == 0 || newAmount < Amount) || instant || HandLogger.EnableHandLogging))
            {
                timeSpan = TimeSpan.Zero;
            }

            var storyboard = new Storyboard();

            Storyboard.SetTarget(storyboard, this);
            Storyboard.SetTargetProperty(storyboard, new PropertyPath(nameof(AmountDisplay)));

            // Starts from the current animated value. Beginning a new storyboard on the same
            // property replaces the running one, so fast calls continue smoothly.
            var animation = new Int64Animation(AmountDisplay, newAmount, new Duration(timeSpan));
            storyboard.Children.Add(animation);

            storyboard.Begin();

            // Stored after the animation starts; the next call compares against it to decide
            // whether to rebuild the chips and whether to count up.
            Amount = newAmount;

            SetAmountExtra(newExtraAmount);
        }

        /// <summary>
        /// Unlike the main amount, this counts up or down over 0.1 s and is instant only for zero
        /// or hand logging. It is not dispatched itself and relies on being called on the UI
        /// thread.
        /// </summary>
        public void SetAmountExtra(long newExtraAmount)
        {
            TimeSpan timeSpan = TimeSpanCountChips;

            if (newExtraAmount == 0 || HandLogger.EnableHandLogging)
            {
                timeSpan = TimeSpan.Zero;
            }

            var storyboard = new Storyboard();

            Storyboard.SetTarget(storyboard, this);
            Storyboard.SetTargetProperty(storyboard, new PropertyPath(nameof(AmountDisplayExtra)));

            var animation = new Int64Animation(AmountDisplayExtra, newExtraAmount, new Duration(timeSpan));
            storyboard.Children.Add(animation);

            storyboard.Begin();
        }


        public long AmountDisplay
        {
            get => (long)GetValue(AmountDisplayProperty);
            set => SetValue(AmountDisplayProperty, value);
        }

        /// <summary>
        /// Runs on every animation frame, so the label shows the running count combined with the
        /// current extra value.
        /// </summary>
        public static void OnAmountDisplayChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (long)e.NewValue;

            var ctrl = d as ucAmount;
            ctrl.SetText(s, ctrl.AmountDisplayExtra);
        }

        public long AmountDisplayExtra
        {
            get => (long)GetValue(AmountDisplayExtraProperty);
            set => SetValue(AmountDisplayExtraProperty, value);
        }

        public static void OnAmountDisplayExtraChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (long)e.NewValue;

            var ctrl = d as ucAmount;
            ctrl.SetText(ctrl.AmountDisplay, s);
        }

        /// <summary>
        /// If both amounts are positive, it formats their sum without fractions. If only the main
        /// amount is positive, decimals are dropped when zero but only if the blind is at least 1
        /// currency unit; a 0.5 blind keeps them. Otherwise it formats the extra amount.
        /// </summary>
        private void SetText(long amount, long amountExtra)
        {
            // The constructor collapses borderPot, so the first value change reveals it.
            borderPot.Visibility = Visibility.Visible;

            string sum;
            FormatingMode formatingMode = FormatingMode.DoNotDisplayFraction;

            if ((amount > 0) && (amountExtra > 0))
            {
                sum = Formatting.FormatNumberWithUnit(amount + amountExtra, Currency, formatingMode);
            }
            else if (amount > 0)
            {
                bool skipDecimalIfZero = Blind.RawNumberToDecimalForCurrency(Currency) >= 1;
                if (skipDecimalIfZero)
                {
                    formatingMode |= FormatingMode.SkipDecimalIfZero;
                }
                sum = Formatting.FormatNumberWithUnit(amount, Currency, formatingMode);
            }
            else
            {
                sum = Formatting.FormatNumberWithUnit(amountExtra, Currency, formatingMode);
            }

            if (DisplayTextForPot)
            {
                lblPot.Text = sum;
            }
            else
            {
                lblAmount.Text = sum;
            }

            // The label shows only while the main amount is positive; an extra-only value sets the
            // text but leaves both labels hidden.
            lblPot.SetVisible(amount > 0 && AmountDisplay > 0 && DisplayTextForPot);
            lblAmount.SetVisible(amount > 0 && AmountDisplay > 0 && !DisplayTextForPot);
        }

        public void MoveTo(double left, double top, double left2, double top2)
        {
            // Gives the To-only animations of the first leg a numeric starting position instead of
            // NaN.
            if (double.IsNaN(Canvas.GetLeft(this)))
            {
                Canvas.SetLeft(this, 0);
            }

            if (double.IsNaN(Canvas.GetTop(this)))
            {
                Canvas.SetTop(this, 0);
            }

            Visibility = Visibility.Visible;

            // The easing power grows with the wait setting; for example, 6 s gives power 12, a
            // sharp ease-out that arrives early.
            int power = SettingsLocal.Current.TimeWaitWinnerOfPot * 2;

            var sbMaster = new Storyboard();
            // Completed fires once, after every child storyboard, including a delayed second leg,
            // has finished.
            sbMaster.Completed += sbMaster_Completed;

            var sb = new Storyboard();
            sbMaster.Children.Add(sb);
            Storyboard.SetTargetProperty(sb, new PropertyPath("(Canvas.Left)"));

            var da = new DoubleAnimation(left, new Duration(TimeSpanAnimationMoveChipsToWinner), FillBehavior.Stop)
            { EasingFunction = new PowerEase() { Power = power, EasingMode = EasingMode.EaseOut } };
            sb.Children.Add(da);

            var sb2 = new Storyboard();
            sbMaster.Children.Add(sb2);
            Storyboard.SetTargetProperty(sb2, new PropertyPath("(Canvas.Top)"));

            var da2 = new DoubleAnimation(top, new Duration(TimeSpanAnimationMoveChipsToWinner), FillBehavior.Stop)
            { EasingFunction = new PowerEase() { Power = power, EasingMode = EasingMode.EaseOut } };
            sb2.Children.Add(da2);

            // The second leg runs unless both target coordinates are 0 (no second target).
            if ((left2 != 0) || (top2 != 0))
            {
                var sb3 = new Storyboard();
                sbMaster.Children.Add(sb3);
                Storyboard.SetTargetProperty(sb3, new PropertyPath("(Canvas.Left)"));
                sb3.BeginTime = TimeSpanAnimationMoveChipsToWinner;
                // The second leg starts where the first ended and begins when the first leg's
                // duration has passed, easing in towards (left2, top2).
                var da3 = new DoubleAnimation(left, left2, new Duration(TimeSpanAnimationMoveChipsToWinner2ndHalf), FillBehavior.Stop)
                { EasingFunction = new PowerEase() { Power = power, EasingMode = EasingMode.EaseIn } };
                sb3.Children.Add(da3);

                var sb4 = new Storyboard();
                sbMaster.Children.Add(sb4);
                Storyboard.SetTargetProperty(sb4, new PropertyPath("(Canvas.Top)"));
                sb4.BeginTime = TimeSpanAnimationMoveChipsToWinner;
                var da4 = new DoubleAnimation(top, top2, new Duration(TimeSpanAnimationMoveChipsToWinner2ndHalf), FillBehavior.Stop)
                { EasingFunction = new PowerEase() { Power = power, EasingMode = EasingMode.EaseIn } };
                sb4.Children.Add(da4);
            }

            // The children set no target, so they animate this control.
            sbMaster.Begin(this);
        }

        /// <summary>
        /// Because of FillBehavior.Stop, the control snaps back to its original Canvas position,
        /// but it is collapsed here first. It is reset to zero before OnMove listeners run.
        /// </summary>
        private void sbMaster_Completed(object? sender, EventArgs e)
        {
            Visibility = Visibility.Collapsed;
            SetAmount(0, 0);
            OnMove?.Invoke(this, e);
        }

        /// <summary>
        /// Holds one fixed chip value and how many of it to draw, for chip mode 2.
        /// </summary>
        private class DenominationCount(decimal denomination, int count)
        {
            public decimal Denomination = denomination;
            public int Count = count;
        }
    }
}

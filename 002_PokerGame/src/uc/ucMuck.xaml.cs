/*
 * Shows the end-of-hand prompt asking whether to show or muck the player's cards, with a countdown
 * bar. Display records the table and hand, then either mucks at once when the AutoMuck preference
 * is on, or shows the control, starts the bar animation and a one-shot timer of the same length.
 * Either button sends ClientMsg.ShowCard for the stored table and hand and hides the control. If
 * the timer runs out first, the control is only hidden and nothing is sent.
 */
using PokerGameServer;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PokerGame.uc
{
    /// <summary>
    /// Logica di interazione per ucMuck.xaml
    /// </summary>
    public partial class ucMuck : UserControl
    {
        /// <summary>
        /// One timer is reused for every Display call, and its interval is reset each time.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer();

        public ucMuck()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Translate();
            }
        }

        void Translate()
        {
            lblMuckTitle.Text = Dic.Get("TableMuckText");
            // Gives the title a font size from 8 to 12 that fits a width of 310.
            Util.AppropriateFont(lblMuckTitle, 8, 12, 310);

            cmdHideCard.Content = Dic.Get("TableMuckMuck");
            cmdShowCard.Content = Dic.Get("TableMuckShow");
        }

        public int IdTable { get; set; }
        public long HandNumber { get; set; }

        /// <summary>
        /// IdTable and HandNumber are stored here for the later ShowCard messages sent by the
        /// buttons.
        /// </summary>
        public void Display(ServerMsg msg, long handNumber)
        {
            IdTable = msg.IdTable;
            HandNumber = handNumber;
            // niente muck se messo in preferenze
            if (CPGE.Current.Profile.Preferences.AutoMuck)
            {
                // Passing nulls runs the muck handler directly, so a "don't show" is sent and no
                // countdown appears.
                cmdHideCard_Click(null, null);
                return;
            }

            Util.SetVisibleDispatch(this, true);
            // msg.Value holds the seconds allowed, with a floor of 5: a value of 3 gives 5000 ms,
            // and a value of 12 gives 12000 ms.
            int sec = Math.Max(5, (int)msg.Value);
            int timeMs = sec * 1000;
            StartAnimation(timeMs);

            // AutoReset false makes the timer fire once per Display.
            timer.AutoReset = false;
            timer.Interval = timeMs;
            // Removed first, so the handler is hooked once however many times Display runs.
            timer.Elapsed -= timer_Elapsed;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            timer.Start();
        }

        void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Util.SetVisibleDispatch(this, false);
        }
        

        private void cmdShowCard_Click(object sender, RoutedEventArgs e)
        {
            CPGE.Current.Send(ClientMsg.ShowCard(IdTable, HandNumber, true));
            // Runs on the UI thread as a click handler, so it hides directly without the
            // dispatcher.
            Util.SetVisible(this, false);
        }

        private void cmdHideCard_Click(object sender, RoutedEventArgs e)
        {
            CPGE.Current.Send(ClientMsg.ShowCard(IdTable, HandNumber, false));
            // Uses the dispatch variant because Display also calls this handler.
            Util.SetVisibleDispatch(this, false);
        }

        /// <summary>
        /// Over timeMs the bar shrinks from 300 to 0 wide while its colour goes from green to
        /// yellow at half time and to red at the end.
        /// </summary>
        void StartAnimation(int timeMs)
        {
            TimeSpan t = TimeSpan.FromMilliseconds(timeMs);
            Duration duration = new Duration(t);
            divTimer.Dispatcher.BeginInvoke((Action)delegate
            {
                // applico animazione sul colore
                Storyboard storyboard = new Storyboard();
                ColorAnimationUsingKeyFrames colorAnimation = new ColorAnimationUsingKeyFrames();
                colorAnimation.Duration = duration;
                colorAnimation.KeyFrames.Add(new EasingColorKeyFrame(System.Windows.Media.Color.FromRgb(0x0, 0xFF, 0x0), KeyTime.FromPercent(0.0)));
                colorAnimation.KeyFrames.Add(new EasingColorKeyFrame(System.Windows.Media.Color.FromRgb(0xFF, 0xFF, 0x0), KeyTime.FromPercent(0.5)));
                colorAnimation.KeyFrames.Add(new EasingColorKeyFrame(System.Windows.Media.Color.FromRgb(0xFF, 0x0, 0x0), KeyTime.FromPercent(1.0)));
                // Animates the Color of the Border's SolidColorBrush background, so divTimer's
                // background needs to be a SolidColorBrush.
                Storyboard.SetTargetProperty(colorAnimation, new PropertyPath("(Border.Background).(SolidColorBrush.Color)"));
                storyboard.Children.Add(colorAnimation);

                DoubleAnimation doubleAnimation = new DoubleAnimation(300, 0, duration);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("Width"));
                storyboard.Children.Add(doubleAnimation);

                // With no target name set, both animations apply to divTimer itself.
                storyboard.Begin(divTimer);
            });
        }

    }
}

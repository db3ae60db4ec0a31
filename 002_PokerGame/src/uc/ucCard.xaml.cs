/*
 * Displays one playing card image and plays end-of-hand animations on it. SetCard stores the card
 * and loads its image, and sets the control's Name and automation id to the card's short notation;
 * a null card clears all three. SetWinningCards and SetNotInvolvingCards compare the stored card
 * with a list by number and suit, then queue the matching storyboard on the dispatcher. Both
 * animation paths do nothing while hand logging is enabled. While the control is loaded, saving
 * user settings reloads its image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Automation;

namespace PokerGame.uc
{
    /// <summary>
    /// Interaction logic for ucCard.xaml
    /// </summary>
    public partial class ucCard : UserControl
    {
        public ucCard()
        {
            InitializeComponent();
        }

        private void Current_SettingsSaving(object sender, CancelEventArgs e)
        {
            // The reload runs through the dispatcher instead of inside the event handler, and
            // GetImage is called again so the image reflects the saved settings.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                image.Source = CurrentCard.GetImage();
            }));
        }

        public PokerGameServer.Card CurrentCard { get; set; }

        public void SetCard(IList<PokerGameServer.Card> cards, int index)
        {
            // A null list or an index at or past the end shows an empty card; for example, a list
            // of 2 cards with index 2 clears the control.
            if (cards == null || cards.Count <= index)
            {
                SetCard(null);
            }
            else
            {
                SetCard(cards[index]);
            }
        }

        public void SetCard(PokerGameServer.Card c)
        {
            CurrentCard = c;
            if (c == null)
            {
                image.Source = null;
                // The name and automation id are cleared as well, so an empty slot keeps no
                // identifier from the previous card.
                this.Name = string.Empty;
                AutomationProperties.SetAutomationId(this, string.Empty);
                return;
            }

            image.Source = CurrentCard.GetImage();
            this.Name = CurrentCard.ToShortNotation();
            AutomationProperties.SetAutomationId(this, CurrentCard.ToShortNotation());
        }

        public void SetWinningCards(List<PokerGameServer.Card> winningCards)
        {
            // Locking on the instance keeps this check and the not-involving check from running at
            // the same time on one card.
            lock (this)
            {
                if (CurrentCard == null)
                    return;

                foreach (var c in winningCards)
                {
                    // Cards match on number and suit, not by reference, so equal cards held in
                    // another list still match.
                    if (CurrentCard.Number == c.Number && CurrentCard.Suit == c.Suit)
                    {
                        ShowAsWinner();
                        // Stops at the first match, so the animation starts only once even if the
                        // list contains the card twice.
                        break;
                    }
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SettingsUser.Current.SettingsSaving += Current_SettingsSaving;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SettingsUser.Current.SettingsSaving -= Current_SettingsSaving;
        }

        public void ShowAsWinner()
        {
            if (HandLogger.EnableHandLogging)
                return;

            // The delay is one second less than the winner display time, but at least 1: a setting
            // of 5 gives 4, and a setting of 1 or less gives 1.
            int seconds = SettingsLocal.Current.TimeWaitWinnerOfPot - 1;
            if (seconds <= 0)
                seconds = 1;

            card.Dispatcher.BeginInvoke(new Action(() =>
            {
                var animUp = (Storyboard)this.Resources["PopUpAnimation"];
                // The storyboard comes from the control's resources, and its second child's
                // BeginTime is overwritten before each Begin, so the latest setting applies.
                animUp.Children[1].BeginTime = new TimeSpan(0, 0, seconds);
                animUp.Begin(card);
                var animGlow = (Storyboard)this.Resources["GlowAnimation"];
                animGlow.Children[1].BeginTime = new TimeSpan(0, 0, seconds);
                // The glow storyboard gets the same delay and targets the glow element rather than
                // the card.
                animGlow.Begin(glow);
            }));
        }

        internal void SetNotInvolvingCards(List<PokerGameServer.Card> notInvolvingCards)
        {
            lock (this)
            {
                if (CurrentCard == null)
                    return;

                foreach (var c in notInvolvingCards)
                {
                    if (CurrentCard.Number == c.Number && CurrentCard.Suit == c.Suit)
                    {
                        ShowAsNotInvolving();
                        break;
                    }
                }
            }
        }

        public void ShowAsNotInvolving()
        {
            if (HandLogger.EnableHandLogging)
                return;

            card.Dispatcher.BeginInvoke(new Action(() =>
            {
                var anim = (Storyboard)this.Resources["NotInvolvingAnimation"];
                // Uses a fixed 3-second delay, unlike the winner animation, whose delay follows
                // the settings.
                anim.Children[1].BeginTime = new TimeSpan(0, 0, 3);
                anim.Begin(card);
            }));
        }
    }
}

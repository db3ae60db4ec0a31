/*
 * Shows one showdown winner: up to five hand cards, up to four breaker cards, the hand type, the
 * player's name and avatar, and any amount won. SetWinner records the player id at once. It queues
 * the visual updates on the control's Dispatcher, so they run later on the UI thread. MoneyWin is
 * assigned only inside that queued work.
 */
using PokerGameServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PokerGame.uc
{
    /// <summary>
    /// Logique d'interaction pour ucWinner.xaml
    /// </summary>
    public partial class ucWinner : UserControl
    {
        public ucWinner()
        {
            InitializeComponent();
        }
        public int IdPlayer { get; set; }
        public long MoneyWin { get; set; }
        public void SetWinner(PlayerHand winner, Table context)
        {
            // IdPlayer is set synchronously, so it is readable before the queued update runs,
            // unlike MoneyWin.
            IdPlayer = winner.IdPlayer;
            Dispatcher.BeginInvoke(new Action(() => 
                {
                    SetCard(imgCard1, winner.Cards, 0);
                    SetCard(imgCard2, winner.Cards, 1);
                    SetCard(imgCard3, winner.Cards, 2);
                    SetCard(imgCard4, winner.Cards, 3);
                    SetCard(imgCard5, winner.Cards, 4);
                    // The breaker label shows only when at least one breaker card exists.
                    Util.SetVisibleDispatch(lblplusbreaker, winner.Breakers != null && winner.Breakers.Count > 0);
                    SetCard(imgCardBreaker1, winner.Breakers, 0);
                    SetCard(imgCardBreaker2, winner.Breakers, 1);
                    SetCard(imgCardBreaker3, winner.Breakers, 2);
                    SetCard(imgCardBreaker4, winner.Breakers, 3);

                    lblType.Text = ResourceManager.HandTypeToString(winner.HandResult);
                    
                    Player p = context.FindPlayer(winner.IdPlayer);
                    // If the table no longer lists the player, the id is shown with no avatar.
                    if (p == null)
                    {
                        lblName.Content = "Player #" + winner.IdPlayer;
                        imgAvatar.Source = null;
                    }
                    else 
                    {
                        lblName.Content = p.Name;
                        imgAvatar.ImageUrl = ResourceManager.GetAvatarUrl(p);
                    }

                    MoneyWin = winner.MoneyWin;
                    // Within this method imgWin is only ever made visible; a zero win hides just
                    // the amount label.
                    if (winner.MoneyWin > 0)
                    {
                        lblAmount.Content = Formatting.FormatNumberWithUnit(winner.MoneyWin, context.CurrencyPlay);
                        lblAmount.Visibility = Visibility.Visible;
                        imgWin.Visibility = Visibility.Visible;
                    }
                    else
                        lblAmount.Visibility = Visibility.Hidden;

                }));
           
        }

        private void SetCard(Image img, List<Card> cards, int index)
        {
            // Missing slots collapse rather than hide, so absent cards take no layout space. With
            // three breaker cards, slot index 3 collapses.
            if (cards == null || cards.Count <= index)
            {
                img.Source = null;
                img.Visibility = Visibility.Collapsed;
            }
            else
            {
                img.Source = cards[index].GetImage();
                img.Visibility = Visibility.Visible;
            }
        }      
    }
}

using System.ComponentModel;
using System.Windows.Controls;
using PokerGameServer;

namespace PokerGame.uc
{
    public partial class ucFold : UserControl
    {
        public ucFold()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
                Translate();
        }

        private void Translate()
        {
            lblFold.Text = Dic.Get("TableYouFolded");
        }

        /// <summary>
        /// Overlay of our own cards shown after we fold; hidden again when a new hand starts.
        /// </summary>
        public void OnTableMsg(ServerMsg msg, Player me)
        {
            // WaitingPlayers is treated as the start of a new hand and hides the overlay.
            if (msg.Type == ServerMsgType.GameStatusChanged
                && msg.Value == (long)GameStatus.WaitingPlayers)
            {
                // reset folded state - only when we are player's context
                Util.SetVisible(this, false);
                return;
            }
            
            // Seven Stud up cards arrive as hidden-card messages, so both types refresh our hand.
            if (msg.Type == ServerMsgType.SendAllCardsToPlayer || msg.Type == ServerMsgType.SendCardHidden) // else we did not receive our cards (outside cards are in form of SendCardHiden)
            {
                if (msg.IdPlayer == CPGE.Current.MyId)
                {
                    // show our cards in this control
                    if (g.Children.Count > 1)
                        g.Children.RemoveRange(1, g.Children.Count - 1);
                    for (var i = 0; i < me.Cards.Count; i++)
                    {
                        var ucCard = new ucCard();
                        ucCard.SetCard(me.Cards, i);
                        ucCard.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        ucCard.Width = 54;
                        // Each card is shifted 20 pixels right of the previous one, so cards
                        // overlap in a fan.
                        ucCard.Margin = new System.Windows.Thickness(i * 20, 0, 0, 0);
                        g.Children.Add(ucCard);
                    }
                }
            }
            // when somebody folds, React only to our message
            else if (msg.Type == ServerMsgType.Fold && msg.IdPlayer==CPGE.Current.MyId)
            {
                Util.SetVisible(this,true);
            }
        }
    }
}

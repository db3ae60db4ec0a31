/*
 * Sets the player statistics panel's reset-button tooltip and five label captions from Dic.Get
 * lookups, once, at construction.
 */
using System.Windows;
using System.Windows.Controls;
using PokerGameServer;

namespace PokerGame.uc
{
    /// <summary>
    /// Interaction logic for ucPlayerStats.xaml
    /// </summary>
    public partial class ucPlayerStats : UserControl
    {
        #region Constructor
        public ucPlayerStats()
        {
            // InitializeComponent has to run first, because it creates the button and labels that
            // the following lines write to.
            InitializeComponent();
            btnResetStats.ToolTip = Dic.Get("ResetPlayerStats");
            lblHandsPlayed.Content = Dic.Get("HandsPlayed");
            lblHandsWon.Content = Dic.Get("HandsWon");
            lblTotalBet.Content = Dic.Get("TotalBet");
            lblTotalWon.Content = Dic.Get("TotalWon");
            lblProfit.Content = Dic.Get("Profit");
        }

        #endregion
    }
}

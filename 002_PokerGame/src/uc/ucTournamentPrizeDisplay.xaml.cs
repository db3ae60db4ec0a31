/*
 * Fills the tournament prize panel with three parts: a headline with the total of the payout rows,
 * a text showing how the pool is built from registrations, re-buys and add-ons, and a grid of
 * payout rows. Before any rows are added, the grid's MoneyPositionConverter resource receives the
 * tournament currency and satellite amount. Rows whose amount equals the satellite amount then
 * render as tokens.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using PokerGameServer;
using PokerGame.Converters;

namespace PokerGame.uc
{
    /// <summary>
    /// Logique d'interaction pour ucTournamentPrizeDisplay.xaml
    /// </summary>
    public partial class ucTournamentPrizeDisplay : UserControl
    {
        public ucTournamentPrizeDisplay()
        {
            InitializeComponent();
            colPrize.Header = Dic.Get("TournamentPrize");
            colPool.Header = Dic.Get("TournamentPool");
        }

        public void BindPrizePool(Tournament tour)
        {          
            // The count shown is at least the minimum player count: 3 registered with a minimum of
            // 10 shows 10.
            int nb = Math.Max(tour.Summary.NbPlayerRegistered, tour.Summary.MinPlayers);
            // The headline total is summed before the rounding below, and is 0 when Prizes is
            // null.
            long prizepool = tour.Prizes?.Sum(p => p.Amount) ?? 0L;
                                                                                   
            lblPrizePool.Content = string.Format("{0}: {1}", (tour.Summary.PrizeGuaranteed==0) ? Dic.Get("LobbyPrizePool") : Dic.Get("LobbyGuaranteedPrize"), Formatting.FormatNumberWithUnit(prizepool, tour.Summary.Currency));

            StringBuilder sbCalcul = new StringBuilder();
            sbCalcul.AppendFormat("{0} {1} @ ", nb, Dic.Get("TournamentRegistrations"));

            if (tour.Summary.Freeroll || tour.Summary.InitialBuyFree)
                sbCalcul.Append(Dic.Get("GlobalFree"));
            else
                sbCalcul.Append(Formatting.FormatNumberWithUnit(tour.Summary.EntryFee, tour.Summary.Currency));           

            if (tour.Summary.NbRebuyUsed > 0)
            {
                sbCalcul.Append(Environment.NewLine);
                // Re-buys and add-ons are both priced at EntryFee, the same as the initial entry.
                sbCalcul.AppendFormat("{0} Re-Buy @ {1}", tour.Summary.NbRebuyUsed, Formatting.FormatNumberWithUnit(tour.Summary.EntryFee, tour.Summary.Currency));
            }

            if (tour.Summary.NbAddonUsed > 0)
            {
                sbCalcul.Append(Environment.NewLine);
                sbCalcul.AppendFormat("{0} Add-On @ {1}", tour.Summary.NbAddonUsed, Formatting.FormatNumberWithUnit(tour.Summary.EntryFee, tour.Summary.Currency));
            }

            lblPrizePoolCalcul.Content = sbCalcul.ToString();
            lblPrizePoolCalcul.Visibility = Visibility.Visible;
            gPrize.Items.Clear();

            // The resource must resolve to a PrizeConverter, because the result is dereferenced
            // straight away.
            PrizeConverter pc = FindResource("MoneyPositionConverter") as PrizeConverter;
            pc.Currency = tour.Summary.Currency;
            pc.TokenValue = tour.Summary.SatelliteAmount;

            if (tour.Prizes != null)
            {
                //adjust (round) amount price amount
                foreach (PayoutStructure gp in tour.Prizes)
                {
                    // Rounds each amount down to a multiple of 100 in place, so the Prizes objects
                    // themselves change; 12345 becomes 12300. Later calls with the same objects
                    // leave them unchanged.
                    gp.Amount -= gp.Amount % 100;
                    gPrize.Items.Add(gp);
                }
            }          
        }       
    }
}

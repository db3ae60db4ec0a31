/*
 * Lists a tournament's players in a grid and keeps them sorted by position and then name. Init
 * binds the control to one tournament only, and later calls are ignored. It sets the currency on
 * both converter resources, hides the bounty column for non-bounty tournaments, subscribes to data
 * changes and, on the dispatcher, binds and sorts the grid. Every chip change re-sorts the grid,
 * and Unloaded drops the subscription.
 */
using PokerGame.Converters;
using PokerGameServer;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PokerGame.uc
{
    /// <summary>
    /// Logica di interazione per ucWinMTTDetails.xaml
    /// </summary>
    public partial class ucWinMTTDetails : UserControl
    {
        private Tournament _mtt;

        public ucWinMTTDetails()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Translate();
            }
        }

        void Translate()
        {
            colPosition.Header = Dic.Get("GlobalPosition");
            colPlayerName.Header = Dic.Get("LobbyPlayerName");
            colChips.Header = Dic.Get("GlobalChips");
            colBounty.Header = Dic.Get("TournamentBounty");
            colStatus.Header = Dic.Get("GlobalStatus");
        }

        public void Init(Tournament mtt)
        {
            // The first tournament passed stays bound; the control cannot be switched to another
            // one.
            if (_mtt != null)
                return;

            MttStatusConverter statusConverter = (MttStatusConverter)this.FindResource("MttStatusConverter");
            MoneyConverter mc = (MoneyConverter)this.FindResource("MoneyConverterPlayer");
            _mtt = mtt;
            // The converters are shared resources, so the currency has to be set before the grid
            // binds and formats cells.
            statusConverter.Currency = _mtt.Summary.Currency;
            mc.Currency = _mtt.Summary.Currency;
            if (!mtt.Summary.IsBounty)
                colBounty.Visibility = System.Windows.Visibility.Collapsed;

            _mtt.OnDataChange += _mtt_OnDataChange;
            this.Dispatcher.BeginInvoke((Action)delegate
                {
                    Bind();
                    ReSortGrid();
                });
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if(_mtt!=null)
                _mtt.OnDataChange -= _mtt_OnDataChange;
        }

        void Bind()
        {
            // The tournament itself is the item source, so its players are what the grid
            // enumerates.
            dataGrid.ItemsSource = _mtt;
            dataGrid.Items.Refresh();
        }

        void _mtt_OnDataChange(Tournament sender, TournamentChange change)
        {
            // Only chip changes trigger a re-sort; other change kinds leave the order as it is.
            if (change == TournamentChange.Chips)
                this.Dispatcher.BeginInvoke((Action)ReSortGrid);
        }

        private void ReSortGrid()
        {
           // Clearing first keeps the sort descriptions from piling up on repeated calls; Refresh
           // then applies the sort to the updated values.
           dataGrid.Items.SortDescriptions.Clear();
           dataGrid.Items.SortDescriptions.Add(new SortDescription("Position", ListSortDirection.Ascending));
           dataGrid.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
           dataGrid.Items.Refresh();
        }
    }
}

/*
 * Lists the user's tickets for one selected currency and shows a count header, or collapses when
 * none match. The constructor binds the view to itself, translates the column headers, takes the
 * MoneyConverter resource and subscribes to ticket updates. Each update stores the full list and
 * filters it again with the last selected currency.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PokerGame.Converters;
using PokerGameServer;
using PokerGameServer.Models;

namespace PokerGame.uc
{
    public partial class ucTickets : UserControl, INotifyPropertyChanged
    {
        public ucTickets()
        {
            InitializeComponent();

            DataContext = this;

            Translate();

            // The converter is shared with the bindings; SetTicketsForCurrency updates its
            // Currency so values are formatted in the selected currency.
            _moneyConverter = (MoneyConverter)Resources["MoneyConverter"];

            CPGE.Current.OnTicketsChanged += OnTicketsChanged;
        }

        private void Translate()
        {
            txtName.Text = Dic.Get("LobbyName");
            txtValue.Text = Dic.Get("LobbyValue");
            txtQuantity.Text = Dic.Get("LobbyQuantity");
        }

        public List<TicketInfo> Tickets { get; set; }

        private ObservableCollection<TicketInfo> _ticketsForCurrency;
        private Currency _currency;
        private MoneyConverter _moneyConverter;

        public ObservableCollection<TicketInfo> TicketsForCurrency
        {
            get => _ticketsForCurrency;
            set
            {
                if (_ticketsForCurrency == value) return;

                _ticketsForCurrency = value;

                OnPropertyChanged(nameof(TicketsForCurrency));
            }
        }

        public void SetTicketsForCurrency(Currency currency)
        {
            _moneyConverter.Currency = _currency = currency;

            // Before the first ticket update, Tickets is null, so only the currency is stored;
            // filtering happens when the tickets arrive.
            if (Tickets == null) return;

            // A new collection is assigned on each call so the setter raises PropertyChanged;
            // tickets added afterwards reach the bindings through the collection's own
            // notifications.
            TicketsForCurrency = new ObservableCollection<TicketInfo>();

            foreach (var ticket in Tickets)
            {
                if (ticket.Currency == currency)
                {
                    TicketsForCurrency.Add(ticket);
                }
            }

            // Visibility and the header are updated later at Render priority, reading whichever
            // collection is current when the callback runs.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
                {
                    if (_ticketsForCurrency.Count == 0)
                    {
                        Visibility = Visibility.Collapsed;
                        return;
                    }

                    Visibility = Visibility.Visible;
                    txtTickets.Text = $"{Dic.Get("LobbyToken")} [{_ticketsForCurrency.Count}]";
                }
            ));
        }
        private void OnTicketsChanged(List<TicketInfo> tickets)
        {
            Tickets = tickets;
            // Filters again with the last stored currency, which is default(Currency) until
            // SetTicketsForCurrency has been called.
            SetTicketsForCurrency(_currency);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

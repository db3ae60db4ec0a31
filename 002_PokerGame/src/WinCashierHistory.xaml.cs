/*
 * Shows the cashier transaction history for one currency in a bound grid. The constructor picks
 * the currency, translates labels, sets the money converter and hides columns according to global
 * switches. It then subscribes to server messages and sends the history request. The reply arrives
 * as a TransactionsHistory message and replaces the whole collection, whose setter notifies the
 * bindings. The cancel command sends a withdrawal cancel for the same currency.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using PokerGame.Common;
using PokerGameServer;
using PokerGameServer.Models;

namespace PokerGame
{
    public partial class WinCashierHistory : INotifyPropertyChanged
    {
        private ObservableCollection<TransactionsHistory> transactions;
        private RelayCommand cancelTransactionCommand;
        /// <summary>
        /// Default currency from local settings, replaced in the constructor when a currency
        /// argument is given.
        /// </summary>
        private readonly Currency _currency = SettingsLocal.Current.RealMoney;

        public WinCashierHistory(Currency? currency = null)
        {
            InitializeComponent();
            // The window is its own DataContext, so grid bindings read Transactions and
            // CancelTransactionCommand from it.
            DataContext = this;

            if (currency != null)
                _currency = currency.Value;

            // Must follow InitializeComponent, because it writes to the named controls that call
            // creates.
            Translate();
            // Starts empty, so the grid has a collection to bind to before the reply arrives.
            Transactions = new ObservableCollection<TransactionsHistory>();

            (FindResource("MoneyConverter") as PokerGame.Converters.MoneyConverter).Currency = _currency;

            if (Formatting.NoCurrencySymbol)
                colCurrency.Visibility = Visibility.Collapsed;

            if (SettingsProgram.DisableCancelWithdrawalAction)
                colAction.Visibility = Visibility.Collapsed;


            // Detached when the window closes.
            CPGE.Current.OnCustomMessage += Current_OnCustomMessage;

            // Sent after subscribing, so the reply cannot arrive before the handler is attached.
            CPGE.Current.Send(new ClientMsg
            {
                Type = ClientMsgType.RequestTransactionHistory,
                Currency = _currency
            });

        }

        private void Translate()
        {
            Title = Dic.Get("CashierHistory");

            lblPreviousTransactions.Text = Dic.Get("CashierPreviousTransactions");

            colDate.Header = Dic.Get("GlobalDate");
            colType.Header = Dic.Get("GlobalType");
            colAmount.Header = Dic.Get("GlobalAmount");
            colCurrency.Header = Dic.Get("GlobalCurrency");
            colAction.Header = Dic.Get("GlobalAction");

        }

        public ObservableCollection<TransactionsHistory> Transactions
        {
            get
            {
                return transactions;
            }

            set
            {
                // Reference comparison: each reply builds a new collection, so every reply raises
                // PropertyChanged.
                if (transactions != value)
                {
                    transactions = value;
                    OnPropertyChanged("Transactions");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public ICommand CancelTransactionCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                return cancelTransactionCommand ?? (cancelTransactionCommand = new RelayCommand(CancelTransactionCommandExecute));
            }
        }

        private void CancelTransactionCommandExecute(object param)
        {
            CPGE.Current.Send(new ClientMsg
            {
                Type = ClientMsgType.WithdrawalCancel,
                Currency = _currency                
            });
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            CPGE.Current.OnCustomMessage -= Current_OnCustomMessage;
        }

        private void Current_OnCustomMessage(CPGE sender, CustomMessageType type, object msg)
        {
            if (type == CustomMessageType.TransactionsHistory)
            {
                // Replaces rather than merges, so the grid shows only the latest reply.
                Transactions = new ObservableCollection<TransactionsHistory>(msg as System.Collections.Generic.List<TransactionsHistory>);
            }
       
        }
    }
}

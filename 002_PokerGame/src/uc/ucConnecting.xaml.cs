using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PokerGame.uc
{
    /// <summary>
    /// Interaction logic for ucConnecting.xaml
    /// </summary>
    public partial class ucConnecting : UserControl
    {
        /// <summary>
        /// Counts successful Connect calls only; the first call passes true as its third argument.
        /// </summary>
        int _nbRetryCount = 0;

        public ucConnecting()
        {
            InitializeComponent();
            Translate();
            // Hide the retry button
            cmdRetry.Visibility = Visibility.Collapsed;
            // Remove the potential error
            lblError.Text = null;
            // Hide the animation
            lblLoading.Visibility = Visibility.Collapsed;

            // Hides itself once the server sends Settings, which marks the connection as usable.
            CPGE.Current.OnCustomMessage += Current_OnCustomMessage;
            Unloaded += UcConnecting_Unloaded;
        }

        void Translate()
        {
            lblConnecting.Text = Dic.Get("LoginConnectingToServer") + "...";
        }

        private void UcConnecting_Unloaded(object sender, RoutedEventArgs e)
        {
            CPGE.Current.OnCustomMessage -= Current_OnCustomMessage;
        }

        private void Current_OnCustomMessage(CPGE sender, PokerGameServer.CustomMessageType type, object msg)
        {
            if (type == PokerGameServer.CustomMessageType.Settings)
            {
                Util.SetVisibleDispatch(this, false);
            }
        }

        bool _loaded = false;
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, so the first connection attempt is guarded to run
            // once.
            if (!_loaded)
            {
                _loaded = true;
                TryConnectAsync();
            }
        }

        private void TryConnectAsync()
        {
            // Remove the button retry
            cmdRetry.Visibility = Visibility.Collapsed;
            // Remove the potential error
            lblError.Text = null;
            // The UI is reset on the UI thread before the background work starts.
            lblLoading.Visibility = Visibility.Visible;


            // Run launching connection asynchronously
            Task.Factory.StartNew(TryConnect);
        }

        /// <summary>
        /// Try to connect to the server
        /// This method is called asynchronously
        /// </summary>
        private void TryConnect()
        {
            try
            {
                // Connect to the server, if no exception is sent, everything is OK
                CPGE.Current.Connect(SettingsProgram.ServerIP, SettingsProgram.Port, _nbRetryCount == 0);

                // Not incremented when Connect throws, so a failure on the first call shows #0 and
                // the next attempt still passes true.
                _nbRetryCount++;

                // Ok, we didn't get an exception, that means the socket seems to be connected
                // If the connection is not confirmed within 4 sec, consider we are not really connected
                System.Diagnostics.Stopwatch chrono = new System.Diagnostics.Stopwatch();
                chrono.Start();

                // Polls every 10 ms for up to about 4 seconds for the server to confirm the
                // connection.
                while (!CPGE.Current.IsConnected)
                {
                    Thread.Sleep(10);
                    if (chrono.Elapsed.TotalSeconds > 4)
                    {
                        // Timeout
                        break;
                    }
                }

                if (CPGE.Current.IsConnected)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        lblLoading.Content = "Connected!";
                    }));
                }
                else
                {
                    // Thrown so the timeout reaches the same error display and retry button as a
                    // connection failure.
                    throw new Exception("Delay too long to connect to the server");
                }
            }
            catch (Exception er)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lblError.Text = string.Format("#{0} {1}. {2}", _nbRetryCount, er.Message, CPGE.Current.LastError);
                    // The extra help text is added only from the second counted attempt on.
                    if (_nbRetryCount > 1)
                    {
                        lblError.Text += Environment.NewLine + Dic.Get("ErrorConnectionExtra");
                    }
                    cmdRetry.Visibility = System.Windows.Visibility.Visible;
                }));
            }
            finally
            {
                // Runs on success and failure, so the loading indicator is always hidden after an
                // attempt.
                Util.SetVisibleDispatch(lblLoading, false);
            }
        }

        private void cmdRetry_Click(object sender, RoutedEventArgs e)
        {
            TryConnectAsync();
        }
    }
}

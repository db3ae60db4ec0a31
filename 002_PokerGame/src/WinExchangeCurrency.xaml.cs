/*
 * Window that moves an Indian rupee balance between the rupee account and the TDS account, with
 * both balances read from TdsTransfer. Each direction first sends a TDSTransferPreview request and
 * fills the balance boxes from the server's preview reply; Apply then sends the matching
 * TDSTransfer request. Replies arrive through the CPGE server message handler, which is attached
 * when the window opens, detached when it closes, and runs on the window's dispatcher. The _isInit
 * and _isMovingToTds flags tell that handler which request a reply belongs to.
 */
using System;
using System.Windows;
using PokerGameServer;

namespace PokerGame
{
	/// <summary>
	/// Interaction logic for WinExchangeCurrency.xaml
	/// </summary>
	public partial class WinExchangeCurrency : Window
	{
		private const Currency Currency = PokerGameServer.Currency.IndianRupee;

		private bool _isMovingToTds = false; //If false : Moving to Rupees
		/// <summary>
		/// True only for the preview sent on opening, whose reply fills the transferable amount and
		/// tax boxes instead of the balances.
		/// </summary>
		private bool _isInit = false;
		/// <summary>
		/// Rupee balance captured when moving to TDS and reused by Apply, so the amount sent
		/// matches the one previewed.
		/// </summary>
		private long _amountTransfer;

		public WinExchangeCurrency()
		{
			InitializeComponent();

			Title = Dic.Get("ExchangeCurrency");

			tbRupees.Text = Formatting.FormatNumberWithUnit(TdsTransfer.GetBalanceRupees(), Currency.IndianRupee, FormatingMode.DisplayZero);
			tbRupeesTDS.Text = Formatting.FormatNumberWithUnit(TdsTransfer.GetBalanceTDS(), Currency.IndianRupee, FormatingMode.DisplayZero);

			CPGE.Current.OnServerMsg += Current_OnServerMsg;

			_isInit = true;
			// A Value of 1 asks for a preview of moving from TDS to rupees.
			CPGE.Current.Send(new ClientMsg { Type = ClientMsgType.TDSTransferPreview, Value = 1 });
		}
		
		/// <summary>
		/// Clears the rupee box until the preview reply refills it, and enables Apply for this
		/// direction.
		/// </summary>
		private void btnTransferToRupees_Click(object sender, RoutedEventArgs e)
		{
			_isInit = false;
			_isMovingToTds = false;

			tbRupees.Text = null;
			CPGE.Current.Send(new ClientMsg { Type = ClientMsgType.TDSTransferPreview, Value = 1 });
			
			btnTransferToRupees.IsEnabled = false;
			btnApply.IsEnabled = true;
		}

		private void btnTransferToTDS_Click(object sender, RoutedEventArgs e)
		{
			_isInit = false;
			_isMovingToTds = true;

			_amountTransfer = TdsTransfer.GetBalanceRupees();

			tbRupeesTDS.Text = null;
			// The whole rupee balance is sent negated, which marks a move into TDS; for example, a
			// balance of 2000 is sent as -2000.
			CPGE.Current.Send(new ClientMsg { Type = ClientMsgType.TDSTransferPreview, Value = -_amountTransfer });
		}

		
		private void Current_OnServerMsg(CPGE sender, ServerMsg msg)
		{
			// Server messages may arrive on another thread, so the work is moved onto the window's
			// dispatcher before touching controls.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				if (msg.Type == ServerMsgType.TDSTransferResponse)
				{
					Console.Write("Real Transfer result: ");

					if (msg.ErrorCode != Error.NoError)
					{
						DisplayErrorPopup(msg.ErrorCode);
						return;
					}

					Console.WriteLine("Success. Balances updated will follow...");

					// A successful real transfer closes the window without touching the balance
					// boxes.
					Close();
				}
				else if (msg.Type == ServerMsgType.TDSTransferPreviewResponse)
				{
					Console.Write("Previous Transfer result: ");

					if (msg.ErrorCode != Error.NoError)
					{
						DisplayErrorPopup(msg.ErrorCode);
						return;
					}

					// Value3 is the amount that can move and Value2 is the tax on it.
					long howMuchCanTransfer = msg.Value3;
					long tax = msg.Value2;

					if (_isMovingToTds)
					{
						tbRupees.Text = Formatting.FormatNumberWithUnit(0, Currency.IndianRupee, FormatingMode.DisplayZero);
						// When previewing a move to TDS, rupees drop to 0 and TDS becomes its
						// balance plus the moved amount minus tax, for example 1000 + 2000 - 50 =
						// 2950.
						tbRupeesTDS.Text = Formatting.FormatNumberWithUnit(TdsTransfer.GetBalanceTDS() + _amountTransfer - tax, Currency.IndianRupee, FormatingMode.DisplayZero);
					}
					else
					{
						if (_isInit)
						{
							tbInValue.Text = Formatting.FormatNumberWithUnit(howMuchCanTransfer, Currency.IndianRupee, FormatingMode.DisplayZero);

							if (TdsTransfer.GetBalanceTDS() > howMuchCanTransfer + 9999) //+9999 because 9999 rupees balance left or less will yield 0 tax
							{
								tbTaxValue.Text = Formatting.FormatNumberWithUnit(tax, Currency.IndianRupee, FormatingMode.DisplayZero);
							}
							else
							{
								tbTaxValue.Text = "0"; //No need to format 0 as a currency
							}
						}
						else
						{
							// When previewing a move of everything to rupees, rupees become the
							// sum of both balances minus tax and TDS shows 0.
							tbRupees.Text = Formatting.FormatNumberWithUnit(TdsTransfer.GetBalanceRupees() + TdsTransfer.GetBalanceTDS() - tax, Currency.IndianRupee, FormatingMode.DisplayZero);
							tbRupeesTDS.Text = Formatting.FormatNumberWithUnit(0, Currency.IndianRupee, FormatingMode.DisplayZero);
						}
					}
				}
			}));
		}

		private void DisplayErrorPopup(Error errorCode)
		{
			Console.WriteLine(" error: " + errorCode);
			string errorCodeString = errorCode.ToString();
			// Only this error has a translated text; other errors show the enum name.
			if (errorCode == Error.TdsWithdrawalRejectedBecauseMoneyInPlay)
			{
				errorCodeString = Dic.Get("TdsWithdrawalRejectedBecauseMoneyInPlay");
			}
			WPFMessageBox.Show(this, errorCodeString, Dic.Get("TdsTransferErrorTitle"));
		}

		private void btnApply_Click(object sender, RoutedEventArgs e)
		{
			// Sends the request for the previewed direction again, this time as a real transfer.
			if(_isMovingToTds)
				CPGE.Current.Send(new ClientMsg { Type = ClientMsgType.TDSTransfer, Value = -_amountTransfer });
			else
				CPGE.Current.Send(new ClientMsg { Type = ClientMsgType.TDSTransfer, Value = 1 });
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		
		private void Window_Closed(object sender, EventArgs e)
		{
			// Detaches the handler so a closed window no longer receives server messages.
			CPGE.Current.OnServerMsg -= Current_OnServerMsg;
		}
	}
}

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;
using PokerGameServer;
using Formatting = PokerGameServer.Formatting;

namespace PokerGame.uc
{
	/// <summary>
	/// Dialog to buy chips.
	/// </summary>
	public partial class ucReload : UserControl
	{
		public bool SitoutOnCancel { get; set; } = true;
		long _tableMin, _buyInMin;
		long _tableMax, _buyInMax;
		long _buyInDefault;
		readonly System.Windows.Media.Animation.Storyboard blinkAnimation = Application.Current.Resources["BlinkAnimationShort"] as System.Windows.Media.Animation.Storyboard;
		public ucReload()
		{
			InitializeComponent();
		}

		private	void Translate()
		{
			lblTitle.Text = Dic.Get("ReloadGetChips");
			lblTextAvailableMoney.Content = Dic.Get("GlobalAvailable");
			lblCurrentChipsText.Content = Dic.Get("ReloadCurrentChips");
			lblOtherTableText.Content = Dic.Get("ReloadOnOtherTables");
			lblTextEnterCredit.Content = Dic.Get("ReloadEnterCredit");
			lblTotalText.Content = Dic.Get("GlobalTotal");
			cmdCancel.Content = Dic.Get("GlobalCancel");
			cmdOk.Content = Dic.Get("GlobalOk");
			cmdOpenCashier.Content = Dic.Get("ReloadOpenCashier") + "...";
		}

		public Table	Context { private get; set; }

		public void	Display(long amountProposed)
		{
			// Runs through the dispatcher so callers on other threads can open the dialog; all
			// sizing happens inside the queued action, after Context is read.
			Dispatcher.BeginInvoke(new System.Action(() =>
				{
					if (SettingsProgram.DisableCashier)
						cmdOpenCashier.Visibility = System.Windows.Visibility.Collapsed;
					Translate();
					// A tournament that is not running has nothing to buy, so the dialog stays
					// hidden and none of the ring limits below are computed.
					if (Context.IsTournament && !Context.Tour.Summary.IsRunning())
					{
						Visibility = Visibility.Collapsed;
						return;	// Abort immediately.
					}
					long availableMoney = DisplayAvailableMoney();
					long currentChips = 0;
					if (Context.Me != null)
						currentChips = Context.Me.Money;
					// Table limits are stored in chips as big blinds times the seat multipliers,
					// e.g. BB 20 with TakeSeatMin 50 gives 1,000.
					_buyInMin = _tableMin = Context.SummaryRing.BB * Context.SummaryRing.TakeSeatMin;
					_buyInMax = _tableMax = Context.SummaryRing.BB * Context.SummaryRing.TakeSeatMax;
					_buyInDefault = Context.SummaryRing.BB * Context.SummaryRing.TakeSeatDefault;
					// Min and Max are turned into top-ups by subtracting the chips already seated;
					// a stack already at or above a limit gives 0 and disables that button.
					if (_buyInMin > currentChips)
						_buyInMin -= currentChips;
					else
						_buyInMin = 0;
					if (_buyInMax > currentChips)
						_buyInMax -= currentChips;
					else
						_buyInMax = 0;
					// If the wallet can't cover the minimum top-up, the Min button is disabled
					// rather than offering an amount that can't be paid.
					if (_buyInMin > availableMoney)
						_buyInMin = 0;
					if (_buyInMax > availableMoney)
						_buyInMax = availableMoney;
					btnMin.IsEnabled = _buyInMin != 0;
					btnMax.IsEnabled = _buyInMax != 0;
					btnMin.Content = $"{Dic.Get("GlobalMin")}: {Formatting.FormatNumberWithUnit(_buyInMin, Context.Currency, FormatingMode.SkipDecimalIfZero)}";
					btnMax.Content = $"{Dic.Get("GlobalMax")}: {Formatting.FormatNumberWithUnit(_buyInMax, Context.Currency, FormatingMode.SkipDecimalIfZero)}";
					// A proposal of 0 means the table default buy-in and -1 means the table
					// maximum; other values are taken as the total stack wanted.
					if (amountProposed == 0)
						amountProposed = _buyInDefault;
					else if (amountProposed == -1)
						amountProposed = _tableMax;
					// Ensure the amount we propose is not larger than what we have.
					amountProposed = Math.Min(availableMoney + currentChips, amountProposed);
					// Total can only be or larger than zero.
					Util.SetVisible(divCurrentChips, currentChips > 0);
					Util.SetVisible(divTotal, currentChips > 0);
					// With chips on the table the proposal is a total, so the seated chips are
					// subtracted to get the amount to add; it never goes below zero.
					if (currentChips > 0)
					{
						if ((amountProposed -= currentChips) < 0)
							amountProposed = 0;
						lblCurrentChips.Content = Formatting.FormatNumber(currentChips, Context.Currency, FormatingMode.SkipDecimalIfZero);
					}
					// The suggested amount must be a multiple of the BB, otherwise the first bet we make after the reload will screw up the round.
					if (amountProposed % Context.Blind != 0)
						amountProposed -= amountProposed % Context.Blind;
					SetAmount(amountProposed);
					Visibility = Visibility.Visible;
					UpdateOkButtonStatus();
				}));
		}

		public long DisplayAvailableMoney()
		{
			long currentMoney = CPGE.Current.GetMoneyBalance(Context.Currency, AccountType.CashAvailable);
			lblAvailable.Content = Formatting.FormatNumberWithUnit(currentMoney, Context.Currency, FormatingMode.SkipDecimalIfZero);
			// CashOnTable includes this table's stack, so it is subtracted to show only money
			// sitting at other tables.
			long remainingMoney = CPGE.Current.GetMoneyBalance(Context.Currency, AccountType.CashOnTable);
			if (Context.Me != null)
				remainingMoney -= Context.Me.Money;
			lblOtherTableValue.Content = Formatting.FormatNumberWithUnit(remainingMoney, Context.Currency, FormatingMode.SkipDecimalIfZero);
			Util.SetVisible(divOnTables, remainingMoney > 0);
			// Fill in the given amount only in case no value is entered yet. Might be zero.
			if (!cmdOk.IsEnabled)
				SetAmount(_buyInDefault);
			UpdateOkButtonStatus();
			return currentMoney;
		}

		private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
		{
			UpdateOkButtonStatus();
		}

		long	ParseNumber()
		{
			return Formatting.ParseNumber(txtAmount.Text, Context.Currency);
		}

		private void UpdateOkButtonStatus()
		{
			long currentChips = 0;
			Player self = Context.Me;
			if (self != null)
				currentChips = self.Money;
			if (self == null && !Context.IsTournament)
			{
				// The Me player does not exist anymore, something is wrong (TakeSeat failed probably).
				// Usually, we are disconnected if that's the case but this continues to happen.
				Visibility = Visibility.Collapsed;	// Make sure the user can't do anything.
				return;
			}
			long amount = ParseNumber();
			// The total shown is seated chips plus the typed amount, not the amount alone.
			lblTotal.Content = Formatting.FormatNumberWithUnit(currentChips + amount, Context.Currency, FormatingMode.SkipDecimalIfZero);
			long availableMoney = CPGE.Current.GetMoneyBalance(Context.Currency, AccountType.CashAvailable);
			lblAvailable.Foreground = availableMoney < amount ? Brushes.Red : Brushes.White;
			if (!Context.IsTournament)
			{
				bool totalIsOkMin = amount + currentChips >= _tableMin;
				bool totalIsOkMax = amount + currentChips <= _tableMax;
				// True when a positive amount puts the total outside the table range; it drives
				// the red warning.
				bool totalOutOfRange = amount > 0 && !(totalIsOkMin && totalIsOkMax);
				// True when even the full available balance can't lift the stack to the table
				// minimum, so the cashier link is offered.
				bool amountIsNok = availableMoney < _tableMin - currentChips;
				lblTotal.Foreground = totalOutOfRange ? Brushes.Red : Brushes.Gold;
				if (totalOutOfRange)
				{
					lblWarning.Visibility = Visibility.Visible;
					lblWarning.Text = Dic.Get("ReloadTotalExceeded") + $" [{Formatting.FormatNumberWithUnit(_tableMin, Context.Currency, FormatingMode.SkipDecimalIfZero)}, " +
						$"{Formatting.FormatNumberWithUnit(_tableMax, Context.Currency, FormatingMode.SkipDecimalIfZero)}]";
					blinkAnimation?.Begin(lblTotal);
				}
				else if (amountIsNok)
				{
					lblWarning.Visibility = Visibility.Visible;
					lblWarning.Text = Dic.Get("ReloadNotEnoughCredit");
					blinkAnimation?.Begin(lblTotal);
					cmdOpenCashier.Visibility = Visibility.Visible;
				}
				else
				{
					lblWarning.Visibility = Visibility.Hidden;
					cmdOpenCashier.Visibility = Visibility.Collapsed;
				}
				// OK needs a positive amount, enough available balance, and a resulting total
				// within [min, max] of the table.
				cmdOk.IsEnabled = availableMoney >= amount && totalIsOkMin && totalIsOkMax && amount > 0;
			}
			else
			{
				// At tournament tables the amount must equal the entry fee including house fee
				// exactly.
				cmdOk.IsEnabled = availableMoney >= amount && amount == Context.Tour.Summary.EntryFeeWithHouseFee;
			}
		}

		private void	cmdOk_Click(object sender, RoutedEventArgs e)
		{
			if (Context.Me == null && !Context.IsTournament)
				return;	// Should not happen
			// Hidden before the buy request is sent so the same amount can't be submitted twice.
			Visibility = Visibility.Collapsed;
			CPGE.Current.BuyChips(Context.Id, ParseNumber());
		}

		private void	cmdCancel_Click(object sender, RoutedEventArgs e)
		{
			// Cancelling leaves the seat only when the player has no chips here; the flag is then
			// reset so the next opening defaults to leaving.
			if (SitoutOnCancel && Context.Me != null && Context.Me.Money == 0)	// Don't leave if still some money on the table.
				CPGE.Current.ChangeStatus(Context.Id, PlayerStatus.LeaveSeat);
			SitoutOnCancel = true;
			// display nothing
			Visibility = Visibility.Collapsed;
		}

		private void cmdOpenCashier_Click(object sender, RoutedEventArgs e)
		{
			(Application.Current.MainWindow as Common.IWinLobby)?.ShowCashier(Context.Currency, true, false);
		}

		private void btnMin_Click(object sender, RoutedEventArgs e)
		{
			SetAmount(_buyInMin);
		}

		private void btnMax_Click(object sender, RoutedEventArgs e)
		{
			SetAmount(_buyInMax);
		}

		void	SetAmount(long amt)
		{
			txtAmount.Text = Formatting.FormatNumber(amt, Context.Currency, FormatingMode.SkipDecimalIfZero);
		}
	}
}

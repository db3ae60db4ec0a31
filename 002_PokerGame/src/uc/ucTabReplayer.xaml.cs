/*
 * Keeps a list of recently completed hands and a field to replay any hand by number. AddHand
 * builds a pending entry that is shown only when HandCompleted arrives with the same number; the
 * entry then goes to the top and the list is trimmed to 50.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PokerGameServer;

namespace PokerGame.uc
{
	/// <summary>
	/// Interaction logic for ucTabReplayer.xaml
	/// </summary>
	public partial class ucTabReplayer : UserControl
	{
		ucReplaySingleHand _ucCurrentHand;

		public ucTabReplayer()
		{
			InitializeComponent();
		}

		public void AddHand(long handNumber, IEnumerable<Card> cards)
		{
			// A new AddHand replaces any pending entry that was never completed, so that hand
			// never appears.
			_ucCurrentHand = new ucReplaySingleHand();
			_ucCurrentHand.SetCards(cards);
			_ucCurrentHand.HandNumber = handNumber;
		}

		public void	HandCompleted(long handNumber)
		{
			if (_ucCurrentHand == null)
				return;	// Already completed.
			if (_ucCurrentHand.HandNumber == handNumber)
			{
				panelHands.Children.Insert(0, _ucCurrentHand);
				_ucCurrentHand = null;
				// Remove if too much hands.
				if (panelHands.Children.Count > 50)
					panelHands.Children.RemoveAt(panelHands.Children.Count - 1);	// Remove last
			}
		}

		private void buttonReplay_Click(object sender, RoutedEventArgs e)
		{
			long	hid = Utility.StrToInt64(txtHandNumber.Text);
			if (hid != 0)
			{
				HandReplayer.View(hid, null);
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			tbHandInfo.Text = Dic.Get("HandReplaySpecificHandInfo");
			buttonReplay.Content = Dic.Get("ButtonReplayHand");
		}

		private void txtHandNumber_TextChanged(object sender, TextChangedEventArgs e)
		{
			buttonReplay.IsEnabled = Utility.StrToInt64(txtHandNumber.Text) != 0;
		}

		private void txtHandNumber_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Return runs the button's handler even while the button is disabled; a zero number
			// still does nothing there.
			if (e.Key != Key.Return)
				return;
			e.Handled = true;
			buttonReplay_Click(sender, e);
		}
	}
}

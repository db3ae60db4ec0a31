/*
 * Shows one finished hand as a button labelled with its hand number, followed by small card
 * images; clicking the button opens the hand replayer for that number.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PokerGameServer;

namespace PokerGame.uc
{
	/// <summary>
	/// Interaction logic for ucReplaySingleHand.xaml
	/// </summary>
	public partial class ucReplaySingleHand : UserControl
	{
		long _handNumber;

		public ucReplaySingleHand()
		{
			InitializeComponent();
		}

		public long HandNumber
		{
			get { return _handNumber; }
			set
			{
				_handNumber = value;
				cmdViewReplay.Content = "#" + value;
			}
		}

		public void	SetCards(IEnumerable<Card> cards)
		{
			// Images are appended, so calling this twice shows both sets of cards.
			foreach (Card card in cards)
			{
				Image img = new Image();
				img.Source = card.GetImageCropped();
				img.Margin = new Thickness(2);
				img.Height = 30;
				panelHand.Children.Add(img);
			}
		}

		private void cmdViewReplay_Click(object sender, RoutedEventArgs e)
		{
			HandReplayer.View(HandNumber, null);
		}
	}
}

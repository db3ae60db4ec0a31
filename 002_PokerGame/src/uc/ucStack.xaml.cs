/*
 * Draws a chip stack whose height follows the Amount dependency property. OnRender stacks up to
 * eleven copies of one chip image, each raised by a fixed step, and any change to Amount triggers
 * a redraw. SetAmount animates Amount toward a new value, so the stack grows chip by chip over
 * half a second or jumps at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using PokerGameServer;

namespace PokerGame.uc
{
	/// <summary>
	/// Interaction logic for ucStack.xaml
	/// </summary>
	public partial class ucStack : UserControl
	{
		ImageSource	_imgSource;

		public ucStack()
		{
			InitializeComponent();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			// Chip mode 2 spaces chips 4 pixels apart, otherwise 2; with spacing 2, the eleventh
			// chip (i = 10) is drawn at y = 7 instead of 27.
			int deltaY = SettingsUser.ChipMode == 2 ? 4 : 2;
			for (int i = 0; i <= 10; ++i)
			{
				if (i >= Amount)
					break;
				drawingContext.DrawImage(_imgSource, new Rect(0, 27 - deltaY * i, 20, 17));
			}
		}

		public void SetChipImage(ImageSource source)
		{
			if (source == _imgSource)
				return;
			_imgSource = source;
			foreach (Image img in s.Children)
				img.Source = source;
			InvalidateVisual();
		}

		public long Amount
		{
			get { return (long)GetValue(AmountProperty); }
			set { SetValue(AmountProperty, value); }
		}
		public static readonly DependencyProperty AmountProperty =
			DependencyProperty.Register("Amount",
			typeof(long),
			typeof(ucStack),
			new PropertyMetadata(new PropertyChangedCallback(OnAmountChange)));

		private static void OnAmountChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ucStack)?.SetChipVisibility();
		}

		void SetChipVisibility()
		{
			InvalidateVisual();
		}

		public void SetAmount(long newValue, bool instant)
		{
			TimeSpan timeSpan = TimeSpan.FromSeconds(0.5);	// Small transition to let the player realize recent money transfers.
			long oldValue = Amount;
			// Decreases, instant requests and hand logging skip the half-second growth; the
			// zero-length animation still ends with Amount set to newValue.
			if (newValue < oldValue || instant || HandLogger.EnableHandLogging)
				timeSpan = TimeSpan.Zero;	// Show when betting, or when the window was updated.
			System.Windows.Media.Animation.Storyboard sb = new System.Windows.Media.Animation.Storyboard();
			System.Windows.Media.Animation.Storyboard.SetTarget(sb, this);
			System.Windows.Media.Animation.Storyboard.SetTargetProperty(sb, new PropertyPath("Amount"));
			var m = new System.Windows.Media.Animation.Int64Animation(Amount, newValue, new Duration(timeSpan));
			sb.Children.Add(m);
			sb.Begin();
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Prevent memory leak: https://stackoverflow.com/a/996996
			foreach (Image img in s.Children)
				img.Source = null;
		}
	}
}

using System.Windows;
using System.Windows.Controls;

namespace PokerGame.uc
{
    /// <summary>
    /// The tip-the-dealer panel of a ring table: tip to change the dealer's look, or to replace
    /// the dealer, at the prices the server sent (DealerTipStatus).
    /// </summary>
    public partial class ucStripDealer : UserControl
    {
        public ucStripDealer()
        {
            InitializeComponent();
            lblTitle.Text = Dic.Get("Tip2Strip");
            cmdClose.Content = Dic.Get("GlobalClose");
        }

        /// <summary>
        /// Opens the panel. The tips go to the table of the window it sits in, whose prices and
        /// commands it binds to.
        /// </summary>
        public void Display(Table table)
        {
            Visibility = Visibility.Visible;
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
    }
}

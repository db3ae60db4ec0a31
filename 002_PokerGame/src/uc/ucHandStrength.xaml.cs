using System.Windows;
using System.Windows.Controls;

namespace PokerGame.uc
{
    /// <summary>
    /// Logica di interazione per ucHandStrength.xaml
    /// </summary>
    public partial class ucHandStrength : UserControl
    {
        /// <summary>
        /// The progress bar and hand label are public fields set from outside; the bar runs from 0
        /// to 100.
        /// </summary>
        public ucHandStrength()
        {
            InitializeComponent();
        }
    }
}

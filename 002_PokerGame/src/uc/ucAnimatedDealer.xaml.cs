using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PokerGame.uc
{
    /// <summary>
    /// The dealer above the table: deals cards while the hand's cards go out.
    /// </summary>
    public partial class ucAnimatedDealer : UserControl
    {
        public ucAnimatedDealer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Deals until Stop is called.
        /// </summary>
        public void Animate()
        {
            Begin(RepeatBehavior.Forever);
        }

        /// <summary>
        /// Deals once, for the board cards.
        /// </summary>
        public void AnimateShort()
        {
            Begin(new RepeatBehavior(1));
        }

        public void Stop()
        {
            ((Storyboard)Resources["DealAnimation"]).Stop(this);
        }

        private void Begin(RepeatBehavior repeat)
        {
            var sb = (Storyboard)Resources["DealAnimation"];
            sb.RepeatBehavior = repeat;
            sb.Begin(this, true);
        }
    }
}

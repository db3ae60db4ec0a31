using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace PokerGame.uc
{
    /// <summary>
    /// A ring around the player's avatar that empties over the time left to act.
    /// </summary>
    public partial class Countdown : UserControl
    {
        public Countdown()
        {
            InitializeComponent();
        }

        public int Seconds { get; set; }

        /// <summary>
        /// Starts again from a full ring, emptying it over Seconds.
        /// </summary>
        public void StartAnimation()
        {
            // The ring is one dash as long as its circumference (in stroke widths), followed by a
            // gap as long; sliding the dash away empties it.
            double length = Math.PI * (ring.Width - ring.StrokeThickness) / ring.StrokeThickness;
            ring.StrokeDashArray = new DoubleCollection { length, length };
            ring.BeginAnimation(Shape.StrokeDashOffsetProperty, new DoubleAnimation(0, length, TimeSpan.FromSeconds(Seconds)));
        }
    }
}

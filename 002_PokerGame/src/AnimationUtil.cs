using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PokerGame
{
    public static class AnimationUtil
    {
        /// <summary>
        /// Slides an element of a Canvas to the point (Canvas.Left / Canvas.Top) over the duration.
        /// With removeWhenDone the element then leaves its panel; completed runs at the end.
        /// </summary>
        public static void MoveTo(UIElement element, Point to, TimeSpan duration, bool removeWhenDone = false, EventHandler completed = null)
        {
            // An unset position is NaN, which cannot be animated from.
            if (double.IsNaN(Canvas.GetLeft(element)))
                Canvas.SetLeft(element, 0);
            if (double.IsNaN(Canvas.GetTop(element)))
                Canvas.SetTop(element, 0);

            var left = new DoubleAnimation(to.X, new Duration(duration));
            var top = new DoubleAnimation(to.Y, new Duration(duration));
            top.Completed += (sender, e) =>
            {
                if (removeWhenDone)
                    (VisualTreeHelper.GetParent(element) as Panel)?.Children.Remove(element);
                completed?.Invoke(sender, e);
            };
            element.BeginAnimation(Canvas.LeftProperty, left);
            element.BeginAnimation(Canvas.TopProperty, top);
        }
    }
}

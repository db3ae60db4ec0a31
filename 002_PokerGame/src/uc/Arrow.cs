using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PokerGame.uc
{
    /// <summary>
    /// A size by size arrow of the dealer log: drawn pointing up, then turned clockwise by angle
    /// (0 all-in, 45 bet or raise, 90 check or call, 180 fold).
    /// </summary>
    public class Arrow : Shape
    {
        private readonly Geometry _geometry;

        public Arrow(int size, double angle, Color color)
        {
            double s = size, h = size / 2d;
            _geometry = new PathGeometry(new[]
            {
                new PathFigure(new Point(h, 0), new[]
                {
                    new PolyLineSegment(new[] { new Point(s, h), new Point(s * 0.7, h), new Point(s * 0.7, s), new Point(s * 0.3, s), new Point(s * 0.3, h), new Point(0, h) }, true)
                }, true)
            });
            Width = Height = size;
            Fill = new SolidColorBrush(color);
            RenderTransform = new RotateTransform(angle, h, h);
        }

        protected override Geometry DefiningGeometry => _geometry;
    }
}

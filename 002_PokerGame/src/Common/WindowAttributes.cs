using PokerGameServer;
using System.Collections.Generic;
using System.Windows;

namespace PokerGame.Common
{
    /// <summary>
    /// Remembered placement and state of one window. TableWindows is static, keyed by an int, and
    /// shared by the whole process.
    /// </summary>
    public class WindowAttributes
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public WindowState State { get; set; }

        /// <summary>
        /// Save for which tables we should open the window maximize
        /// </summary>
        public static Dictionary<int, WindowAttributes> TableWindows { get; set; } = new Dictionary<int, WindowAttributes>();
    }
}

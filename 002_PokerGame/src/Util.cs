using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace PokerGame
{
    /// <summary>
    /// Client helpers: files, random numbers, bids, times, visibility and the Win32 calls of the
    /// table window.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The application folder, ending with a separator: settings, card images and sounds are
        /// found under it.
        /// </summary>
        public static readonly string FolderData = AppContext.BaseDirectory;

        /// <summary>
        /// Shared by every thread, so it is the thread-safe Random.Shared.
        /// </summary>
        public static readonly Random Rnd = Random.Shared;

        /// <summary>
        /// A random number from min to max, both included.
        /// </summary>
        public static long RndBetween(long min, long max)
        {
            return Rnd.NextInt64(min, max + 1);
        }

        /// <summary>
        /// Rounds value to the nearest multiple of step, then keeps it between min and max; max wins
        /// when it is below min (an all-in shorter than the minimum raise).
        /// </summary>
        public static long RoundBid(long value, long min, long max, long step)
        {
            if (step > 0)
                value = (value + step / 2) / step * step;
            return Math.Min(max, Math.Max(min, value));
        }

        /// <summary>
        /// Drops the characters a file name cannot hold.
        /// </summary>
        public static string CleanString(string text)
        {
            return string.Concat(text.Split(Path.GetInvalidFileNameChars()));
        }

        public static byte[] CompressToJpg(System.Drawing.Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// "/Theme;component/x.png" gives "pack://application:,,,/Theme;component/x.png".
        /// </summary>
        public static Uri PathToAppUri(string path)
        {
            return new Uri("pack://application:,,," + path, UriKind.Absolute);
        }

        /// <summary>
        /// Loads the image at once, so a missing image throws here.
        /// </summary>
        public static ImageSource LoadLocalImage(string path)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = PathToAppUri(path);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            return image;
        }

        public static bool IsDesignMode()
        {
            return DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        /// <summary>
        /// The Set* helpers do nothing for a control that was never created (null).
        /// </summary>
        public static void SetVisible(this UIElement element, bool visible)
        {
            if (element != null)
                element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public static void SetVisibleOrHidden(this UIElement element, bool visible)
        {
            if (element != null)
                element.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// SetVisible from any thread: it is queued on the element's dispatcher.
        /// </summary>
        public static void SetVisibleDispatch(this UIElement element, bool visible)
        {
            element?.Dispatcher.BeginInvoke(new Action(() => element.SetVisible(visible)));
        }

        public static void SetEnabled(this UIElement element, bool enabled)
        {
            if (element != null)
                element.IsEnabled = enabled;
        }

        /// <summary>
        /// The largest whole font size from maxSize down to minSize at which the text fits on one
        /// line of the given width.
        /// </summary>
        public static void AppropriateFont(TextBlock textBlock, double minSize, double maxSize, double width)
        {
            var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
            double size = maxSize;
            while (size > minSize && new FormattedText(textBlock.Text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                       typeface, size, Brushes.Black, VisualTreeHelper.GetDpi(textBlock).PixelsPerDip).Width > width)
            {
                size--;
            }
            textBlock.FontSize = size;
        }

        /// <summary>
        /// Types the text into the text block one character at a time over the duration.
        /// </summary>
        public static void TypewriteTextblock(this string text, TextBlock textBlock, TimeSpan duration)
        {
            var animation = new StringAnimationUsingKeyFrames { Duration = duration };
            for (int i = 1; i <= text.Length; i++)
            {
                animation.KeyFrames.Add(new DiscreteStringKeyFrame(text.Substring(0, i),
                    KeyTime.FromTimeSpan(TimeSpan.FromTicks(duration.Ticks * i / text.Length))));
            }
            textBlock.BeginAnimation(TextBlock.TextProperty, animation);
        }

        /// <summary>
        /// Hours, minutes and seconds, e.g. "0:05:00" or "49:00:00".
        /// </summary>
        public static string TimeSpanToString(this TimeSpan ts)
        {
            return (int)ts.TotalHours + ts.ToString(@"\:mm\:ss");
        }

        /// <summary>
        /// The time left until a UTC date, zero once it has passed.
        /// </summary>
        public static string TimeRemainingSinceDate(DateTime dateUtc)
        {
            TimeSpan remaining = dateUtc - DateTime.UtcNow;
            return (remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero).TimeSpanToString();
        }

        /// <summary>
        /// The index of the row holding the double-clicked element, -1 outside the rows (e.g. the
        /// header).
        /// </summary>
        public static int GetSelectedIndexFromDoubleClick(DataGrid grid, DependencyObject source)
        {
            while (source != null && !(source is DataGridRow))
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            return source == null ? -1 : grid.ItemContainerGenerator.IndexFromContainer(source);
        }

        public static void ActivateWindow(Window window)
        {
            if (window == null)
                return;
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
        }

        public static void SwitchWindowState(Window window)
        {
            window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        public static void FlashWindowStop(Window window)
        {
            var info = new FLASHWINFO { hwnd = new WindowInteropHelper(window).Handle }; // dwFlags 0: stop
            info.cbSize = (uint)Marshal.SizeOf(info);
            FlashWindowEx(ref info);
        }

        /// <summary>
        /// The mouse position in screen pixels.
        /// </summary>
        public static Point GetMousePosition()
        {
            GetCursorPos(out POINT p);
            return new Point(p.X, p.Y);
        }

        /// <summary>
        /// A maximized window fills the working area of its monitor, so it leaves the task bar
        /// uncovered.
        /// </summary>
        public static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            var mmi = Marshal.PtrToStructure<MINMAXINFO>(lParam);
            var screen = System.Windows.Forms.Screen.FromHandle(hwnd);
            mmi.ptMaxPosition.X = screen.WorkingArea.Left - screen.Bounds.Left;
            mmi.ptMaxPosition.Y = screen.WorkingArea.Top - screen.Bounds.Top;
            mmi.ptMaxSize.X = screen.WorkingArea.Width;
            mmi.ptMaxSize.Y = screen.WorkingArea.Height;
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        #region Win32

        public enum WM
        {
            GETMINMAXINFO = 0x0024,
            WINDOWPOSCHANGING = 0x0046,
            EXITSIZEMOVE = 0x0232,
        }

        [Flags]
        public enum SWP
        {
            NOSIZE = 0x0001,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public SWP flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        #endregion
    }
}

/*
 * Supplies card pictures for WPF and the path of each card's sound file. Face images come from a
 * per-theme folder under the local data folder, or else from the resource URL, and are kept in one
 * dictionary keyed by the card's short notation. Hidden cards get a back image that is built from
 * the app resources on first use and then frozen. PreLoadCardAsync runs once per process on a
 * background task and downloads every face image of every theme that is missing on disk, so later
 * GetImage calls find them locally. Two further methods draw a card face from text instead of
 * loading a file.
 */
using Newtonsoft.Json.Linq;
using PokerGameServer;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PokerGame
{
    /// <summary>
    /// Card helper class.
    /// </summary>
    public static class CardExt
    {
        #region Cache

        /// <summary>
        /// Card back
        /// </summary>
        public static BitmapImage ImageBack
        {
            // Built on first read from the user's back setting, or from the program default when
            // that setting is null, and frozen so any thread may use it. Setting null makes the
            // next read rebuild it, for example after the back setting changes.
            get
            {
                if (_imageBack == null)
                {
                    _imageBack = new BitmapImage(Util.PathToAppUri($"/Theme;component/Images/Cards/{Enum.GetName(typeof(CardBack), SettingsUser.Current.CardsBack ?? (CardBack)SettingsProgram.DefaultCardBack)}.png"));
                    _imageBack.Freeze();
                }

                return _imageBack;
            }
            set => _imageBack = value;
        }
        private static BitmapImage _imageBack = null;
        /// <summary>
        /// Keyed by short notation only, not by theme folder. After the theme setting changes, the
        /// old images stay in use until ClearCache runs.
        /// </summary>
        private static readonly ConcurrentDictionary<string, BitmapImage> CacheCard = new ConcurrentDictionary<string, BitmapImage>();
        #endregion Cache

        /// <summary>
        /// Get file path of card.
        /// </summary>
        public static string GetPath(this Card c)
        {
            // The file lives under Sound, not Images, and ends in .mp3: FolderData +
            // Sound\Cards\<short notation>.mp3.
            return Util.FolderData + $"Sound\\Cards\\{c.ToShortNotation()}.mp3";
        }

        public static void ClearCache()
        {
            CacheCard.Clear();
        }

        #region Cropped card

        //http://stackoverflow.com/questions/1223583/how-to-clip-draw-a-wpf-geometry

        public static System.Windows.Media.DrawingImage GetImageCropped(this Card c)
        {
            // Draws a 9 by 16 miniature: a white rounded rectangle, the number in bold Arial 8
            // centred on x = 4 (integer w / 2), and the suit symbol below it at y = 6.5. Both are
            // red for diamonds and hearts and Black otherwise. New brushes are made on each call.
            var dv = new DrawingVisual();
            Brush brush = c.Suit == CardSuit.Diamond || c.Suit == CardSuit.Heart ? new SolidColorBrush(Red) : new SolidColorBrush(Black);

            using (DrawingContext dc = dv.RenderOpen())
            {
                int w = 9;
                dc.DrawRoundedRectangle(System.Windows.Media.Brushes.White, new Pen(), new Rect(0, 0, w, 16), 1, 1);

                // Any "T" in the number text becomes "10". Ten is then drawn ultra-condensed so
                // that its two digits fit the 9-unit width.
                var ft = new FormattedText(c.NumberToString().Replace("T", "10"), System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 8, brush);
                if (c.Number == 10) { ft.SetFontStretch(FontStretches.UltraCondensed); }
                ft.SetFontWeight(FontWeights.Bold);
                ft.TextAlignment = TextAlignment.Center;
                dc.DrawText(ft, new Point(w / 2, 0));

                ft = new FormattedText(c.SuitToString(), System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Meiryo"), 7.5, brush);
                ft.TextAlignment = TextAlignment.Center;
                dc.DrawText(ft, new Point(w / 2, 6.5));
            }

            return new DrawingImage(dv.Drawing);
        }

        public static ImageSource GetImage(this Card card)
        {
            // A null card gives null and a hidden card gives the shared back image; neither case
            // touches the cache.
            if (card == null)
            {
                return null;
            }

            if (card.IsHidden)
            {
                return ImageBack;
            }

            string shortNot = card.ToShortNotation();

            bool isAvailable = CacheCard.TryGetValue(shortNot, out var result);
            if (!isAvailable)
            {
                // The theme is read only on a cache miss. For example, with theme BigCard the file
                // is Images\Cards\Big\<short notation>.png under the data folder.
                string folder = CardThemeToFolderName(SettingsUser.Current.CardsTheme);
                string localStoragePath = Util.FolderData + $"Images\\Cards\\{folder}\\{shortNot}.png";

                if (File.Exists(localStoragePath))
                {
                    // An unreadable local file leaves result null, so the URL below is used
                    // instead.
                    try
                    {
                        result = new BitmapImage(new Uri(localStoragePath));
                    }
                    catch (Exception)
                    {

                    }
                }

                if (result == null)
                {
                    // Uses the same relative path as the local file, but under the resource URL.
                    // This is the image shown whenever the preloader has not saved the file yet.
                    result = new BitmapImage(new Uri(SettingsLocal.Current.UrlResources + $"/Images/Cards/" + folder + $"/{shortNot}.png"));
                }

                // If another thread added the key first, its entry is kept and this call still
                // returns its own image.
                CacheCard.TryAdd(shortNot, result);
            }

            return result;
        }

        #region Card Preload

        /// <summary>
        /// Set by the first PreLoadCardAsync call, so every later call returns at once.
        /// </summary>
        private static bool _cardPreloadedChecked = false;

        private static string CardThemeToFolderName(CardsTheme? theme)
        {
            // Null, Classic and any value not listed all map to Old.
            string folderName = "Old";

            if (theme.HasValue)
            {
                switch (theme)
                {
                    case CardsTheme.Classic: folderName = "Old"; break;
                    case CardsTheme.ClassicBold: folderName = "Small"; break;
                    case CardsTheme.BigCard: folderName = "Big"; break;
                    case CardsTheme.FourColor: folderName = "4Color"; break;
                    case CardsTheme.Modern: folderName = "Modern"; break;
                    case CardsTheme.BlackRed: folderName = "BlackRed"; break;
                    case CardsTheme.Slick: folderName = "Slick"; break;
                    case CardsTheme.OldSchool: folderName = "OldSchool"; break;
                    default:
                        break;
                }
            }

            return folderName;
        }

        /// <summary>
        /// Preload all card image for all card theme
        /// </summary>
        public static void PreLoadCardAsync()
        {
            if (_cardPreloadedChecked == false)
            {
                _cardPreloadedChecked = true;
            }
            else
            {
                return;
            }

            // The task is not returned to the caller, so exceptions from it are only seen by the
            // catch below.
            Task.Factory.StartNew(() =>
            {
                string shortCard = null;
                string localStoragePath = null;

                // One try covers the whole loop, so the first exception ends this pass. Files
                // saved before it stay on disk, and shortCard and localStoragePath still name the
                // card in progress for the log.
                try
                {
                    foreach (CardsTheme cardTheme in Enum.GetValues(typeof(CardsTheme)))
                    {
                        string folderAssets = CardThemeToFolderName(cardTheme);

                        foreach (CardSuit cardSuit in Enum.GetValues(typeof(CardSuit)))
                        {
                            // Numbers 2 to 14 give 13 files per suit.
                            for (int cardNumber = 2; cardNumber <= 14; cardNumber++)
                            {
                                shortCard = new Card(cardNumber, cardSuit).ToShortNotation();
                                localStoragePath = Util.FolderData + $"Images\\Cards\\{folderAssets}\\{shortCard}.png";

                                // Existing files are skipped, so a later run only fetches what is
                                // still missing.
                                if (File.Exists(localStoragePath) == false)
                                {
                                    using (WebResponse response = HttpWebRequest.Create(
                                        SettingsLocal.Current.UrlResources + $"/Images/Cards/"
                                        + folderAssets + $"/{shortCard}.png").GetResponse())
                                    using (Stream stream = response.GetResponseStream())
                                    {
                                        // The response is copied to disk in 4096-byte chunks,
                                        // under a part name until it is whole.
                                        byte[] buffer = new byte[4096];
                                        // Writing to the .part name and renaming after the copy
                                        // means GetImage and the File.Exists check above never see
                                        // a half-written file under the final name. A .part file
                                        // left by an interrupted run is overwritten by
                                        // FileMode.Create.
                                        string partPath = localStoragePath + ".part";

                                        Utility.CreateFolderIfNeeded(localStoragePath);
                                        using (FileStream fileStream =
                                            new FileStream(partPath, FileMode.Create))
                                        {
                                            int bytesRead;

                                            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                                            {
                                                fileStream.Write(buffer, 0, bytesRead);
                                            }
                                        }

                                        File.Move(partPath, localStoragePath);
                                    }
                                }
                            }
                        }


                    }
                }
                catch (Exception ex)
                {
                    // Prevent crash, error will be possibly thrown on network error. Only one file failed is fine because they will be synchronized on next launch
                    ExceptionLog.Log($"Failed to download card {shortCard} to {localStoragePath}", ex);
                }
            });

        }
        #endregion Card Preload

        #region Utilities Drawing

        /// <summary>
        /// Red and Black feed the brushes GetImageCropped builds on each call. RedBrush and
        /// BlackBrush below are built once from them and shared by GetImageOwnerDraw.
        /// </summary>
        static Color Red = Color.FromRgb(217, 71, 60);
        static Color Black = Color.FromRgb(49, 48, 48);

        /// Pre-build brush are watchless
        static readonly Brush BlackBrush = new SolidColorBrush(Black);
        static readonly Brush RedBrush = new SolidColorBrush(Red);

        #endregion Utilities Drawing

        /// <summary>
        /// Build full size card and return ImageSource. This sort of image is used for sample card or lobby background
        /// </summary>
        public static ImageSource GetImageOwnerDraw(Card c)
        {
            // Draws a 200 by 278 card with a 2-unit black border and corner radius 10. Each text
            // is drawn twice: large at x = width * 0.6 = 120 (number at size 170 and y = -20, suit
            // at size 135 and y = 120), then at size 55 in the top-left corner at (25, 0) and (25,
            // 50).
            DrawingVisual dv = new DrawingVisual();

            Brush brush = c.Suit == CardSuit.Diamond || c.Suit == CardSuit.Heart ? RedBrush : BlackBrush;

            using (DrawingContext dc = dv.RenderOpen())
            {
                int width = 200, height = 278;

                dc.DrawRoundedRectangle(System.Windows.Media.Brushes.White, new Pen(System.Windows.Media.Brushes.Black, 2), new Rect(0, 0, width, height), 10, 10);

                var ft = new FormattedText(c.NumberToString().Replace("T", "10"), System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 170, brush);
                if (c.Number == 10) { ft.SetFontStretch(FontStretches.UltraCondensed); }
                ft.SetFontWeight(FontWeights.Bold);
                ft.TextAlignment = TextAlignment.Center;
                dc.DrawText(ft, new Point(width * 0.6, -20));
                // Changing the size on the same FormattedText keeps its text, weight and stretch
                // for the corner copy.
                ft.SetFontSize(55);
                dc.DrawText(ft, new Point(25, 0));

                ft = new FormattedText(c.SuitToString(), System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Meiryo"), 135, brush);
                ft.TextAlignment = TextAlignment.Center;
                dc.DrawText(ft, new Point(width * 0.6, 120));
                ft.SetFontSize(55);
                dc.DrawText(ft, new Point(25, 50));
            }

            return new DrawingImage(dv.Drawing);
        }
        #endregion
    }
}

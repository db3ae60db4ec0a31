/*
 * Turns game data into things the UI shows: avatar URLs, lists of avatar file names, localized
 * names for hand types and card numbers, and the colors of player actions. CachedImage is an Image
 * control whose ImageUrl setter downloads the picture on a pool thread and then sets Source
 * through the dispatcher, so the UI thread never waits on the network. A newer ImageUrl wins over
 * any download still running.
 */
using PokerGameServer;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PokerGame
{
    public static class ResourceManager
    {
        public static string GetAvatarUrl(Player p)
        {
            return GetAvatarUrl(p.Avatar);
        }

        public static string GetAvatarUrl(string avatar)
        {
            // Null, empty or blank names give null rather than a bare folder URL; any other name
            // becomes UrlResources + /avatar/ + name.
            if (string.IsNullOrWhiteSpace(avatar))
            {
                return null;
            }

            return SettingsLocal.Current.UrlResources + "/avatar/" + avatar;
        }

        /// <summary>
        /// Builds file names without checking that they exist. A group is added only when the
        /// filter holds both its gender flag and its age flag, and groups combine: Male | _18_30 |
        /// _45 gives 75 + 99 = 174 names, with the male 18 to 30 group first. A filter with only a
        /// gender flag or only an age flag gives an empty list.
        /// </summary>
        public static List<string> GetAvatars(AvatarClass filter)
        {
            List<string> imageSources = new List<string>();

            if ((filter & AvatarClass.Male) == AvatarClass.Male && (filter & AvatarClass._18_30) == AvatarClass._18_30)
            {
                for (int i = 1; i <= 75; i++)
                {
                    // The index is zero-padded to four digits; for example, i = 7 gives
                    // 1am1-0007.png.
                    imageSources.Add(string.Format("1am1-{0}.png", i.ToString().PadLeft(4, '0')));
                }
            }
            if ((filter & AvatarClass.Male) == AvatarClass.Male && (filter & AvatarClass._30_45) == AvatarClass._30_45)
            {
                for (int i = 1; i <= 87; i++)
                {
                    imageSources.Add(string.Format("2am1-{0}.png", i.ToString().PadLeft(4, '0')));
                }
            }
            if ((filter & AvatarClass.Male) == AvatarClass.Male && (filter & AvatarClass._45) == AvatarClass._45)
            {
                for (int i = 1; i <= 99; i++)
                {
                    imageSources.Add(string.Format("3am1-{0}.png", i.ToString().PadLeft(4, '0')));
                }
            }
            if ((filter & AvatarClass.Female) == AvatarClass.Female && (filter & AvatarClass._18_30) == AvatarClass._18_30)
            {
                for (int i = 1; i <= 40; i++)
                {
                    imageSources.Add(string.Format("1af1-{0}.png", i.ToString().PadLeft(4, '0')));
                }
            }
            if ((filter & AvatarClass.Female) == AvatarClass.Female && (filter & AvatarClass._30_45) == AvatarClass._30_45)
            {
                for (int i = 1; i <= 40; i++)
                {
                    imageSources.Add(string.Format("2af1_{0}.png", i.ToString().PadLeft(4, '0')));
                }
            }
            if ((filter & AvatarClass.Female) == AvatarClass.Female && (filter & AvatarClass._45) == AvatarClass._45)
            {
                for (int i = 1; i <= 30; i++)
                {
                    imageSources.Add(string.Format("3af1_{0}.png", i.ToString().PadLeft(4, '0')));
                }
            }

            return imageSources;
        }

        /// <summary>
        /// Convert a hand enum to a legible name.
        /// </summary>
        public static string HandTypeToString(HandType t)
        {
            // Names come from the Dic lookup. A value with no case falls back to the enum name.
            switch (t)
            {
                case HandType.High: return Dic.Get("HandHigh");
                case HandType.Pair: return Dic.Get("HandPair");
                case HandType.TwoPair: return Dic.Get("HandTwoPair");
                case HandType.Tripple: return Dic.Get("HandTripple");
                case HandType.Straight: return Dic.Get("HandStraight");
                case HandType.Flush: return Dic.Get("HandFlush");
                case HandType.FullHouse: return Dic.Get("HandFullHouse");
                case HandType.FourOfaKind: return Dic.Get("HandFourOfaKind");
                case HandType.StraightFlush: return Dic.Get("HandStraightFlush");
                case HandType.Hidden: return Dic.Get("HandHidden");
                default: return t.ToString();
            }
        }

        public static string HandCardToString(int cardNumber)
        {
            // Only 11 to 14 get names. Any other number, including ones outside the card range, is
            // written as digits; for example, 10 gives "10".
            switch (cardNumber)
            {
                case 11: return Dic.Get("CardJack");
                case 12: return Dic.Get("CardQueen");
                case 13: return Dic.Get("CardKing");
                case 14: return Dic.Get("CardAce");
                default: return cardNumber.ToString();
            }
        }

        // Color definition
        public static Color ColorFold = Color.FromRgb(164, 64, 64);
        public static Color ColorCheck = Color.FromRgb(35, 206, 1);
        /// <summary>
        /// Call and bet share one color.
        /// </summary>
        public static Color ColorCall = Color.FromRgb(206, 218, 0);
        public static Color ColorBet = Color.FromRgb(206, 218, 0);
        public static Color ColorRaise = Color.FromRgb(247, 126, 0);
        public static Color ColorAllIn = Color.FromRgb(227, 48, 0);
    }

    public class CachedImage : Image, IDisposable
    {
        private string _imageUrl;
        /// <summary>
        /// Points the default style key at CachedImage, so WPF looks up a style keyed by this type
        /// rather than by Image.
        /// </summary>
        static CachedImage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CachedImage), new FrameworkPropertyMetadata(typeof(CachedImage)));
        }

        public string ImageUrl
        {
            get => _imageUrl;

            set
            {
                // Setting the same URL again does nothing, so no second download starts.
                if (value != _imageUrl)
                {
                    _imageUrl = value;

                    // A null URL clears the image at once on the calling thread, so that thread
                    // must be the control's own.
                    if (value == null)
                    {
                        // Unload image.
                        Source = null;
                        return;
                    }

                    System.Threading.ThreadPool.QueueUserWorkItem(o =>
                    {
                        // A download or decode failure clears the image, so the previous address's
                        // picture is not shown for this one.
                        System.Windows.Media.Imaging.BitmapImage downloaded = null;
                        try
                        {
                            byte[] rawImageData;
                            using (var webClient = new System.Net.WebClient())
                            {
                                // Blocks this pool thread until the whole body arrives. The value
                                // used here is the URL captured for this request, not the field.
                                rawImageData = webClient.DownloadData(value);
                            }

                            var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                            using (var stream = new System.IO.MemoryStream(rawImageData))
                            {
                                bitmapImage.BeginInit();
                                // OnLoad makes EndInit read the whole stream, so the MemoryStream
                                // can be disposed right after. Freeze lets the bitmap be handed to
                                // the dispatcher thread.
                                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                                bitmapImage.StreamSource = stream;
                                bitmapImage.EndInit();
                                bitmapImage.Freeze();
                            }
                            downloaded = bitmapImage;
                        }
                        catch (Exception)
                        {
                        }

                        // Source is a dependency property and may only be set on the control's
                        // dispatcher thread. A download that ends after ImageUrl has moved on is
                        // dropped.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (_imageUrl == value)
                                this.Source = downloaded;
                        }));
                    });
                }
            }
        }

        /// <summary>
        /// Loads synchronously from the URI with OnLoad caching. Any load error is rethrown to the
        /// caller after the local is cleared.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage BitmapFromUri(Uri source)
        {
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();

            try
            {
                bitmap.BeginInit();
                bitmap.UriSource = source;
                bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmap.EndInit();
            }
            catch (Exception)
            {
                bitmap.UriSource = null;
                bitmap = null;

                throw;
            }

            return bitmap;
        }

        void IDisposable.Dispose()
        {
            // Only drops the shown image. ImageUrl keeps its value, so setting the same URL again
            // afterwards starts no download.
            this.Source = null;
        }
    }
}

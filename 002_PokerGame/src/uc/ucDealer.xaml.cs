/*
 * Turns each server table message into one row of a scrolling dealer log, made of an icon or
 * coloured arrow, a localized sentence naming the player, and any card images. OnTableMsg queues
 * all of its work on the control's dispatcher. There it resolves the player name from the message
 * or from the Context table, then picks the text, glyph and colour for the message type. Types
 * that are not logged return without adding a row. Betting actions also play a matching sound. The
 * log keeps at most MaxKeep rows, dropping the oldest first, and scrolls down only if the view was
 * already at the bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PokerGameServer;

namespace PokerGame.uc
{
    public partial class ucDealer : UserControl
    {
        /// <summary>
        /// Upper bound on rows kept in dealerPanel; once a new row pushes the count to 251, the
        /// oldest row is removed, so long sessions do not grow the panel without limit.
        /// </summary>
        private const int MaxKeep = 250;
        /// <summary>
        /// Width and height of both the icon images and the Arrow glyphs, so every row's leading
        /// glyph has the same size.
        /// </summary>
        private const int ImageSize = 12;

        /// <summary>
        /// Icons are read once from application resources when the class is initialised; a key that
        /// is missing or holds something other than a DrawingImage leaves the field null, and rows
        /// using it then show no icon, because OnTableMsg adds an Image only for a non-null image.
        /// </summary>
        private static readonly DrawingImage ImageEnter
            = Application.Current.Resources["imgEnter"] as DrawingImage;

        private static readonly DrawingImage ImageLeave
            = Application.Current.Resources["imgLeave"] as DrawingImage;

        private static readonly DrawingImage ImageWait
            = Application.Current.Resources["imgTime"] as DrawingImage;

        private static readonly DrawingImage ImageChip
            = Application.Current.Resources["imgChips"] as DrawingImage;

        private static readonly DrawingImage ImageBlind
            = Application.Current.Resources["imgChip"] as DrawingImage;

        private static readonly DrawingImage ImageCard
            = Application.Current.Resources["imgCards"] as DrawingImage;

        private static readonly DrawingImage ImageDealer
            = Application.Current.Resources["imgDealer"] as DrawingImage;

        private static readonly DrawingImage ImageStripDealer
            = Application.Current.Resources["imgStripDealer"] as DrawingImage;

        private static readonly DrawingImage ImageReturnBack
            = Application.Current.Resources["imgReload"] as DrawingImage;

        private static readonly DrawingImage ImageWinner
            = Application.Current.Resources["imgMoney"] as DrawingImage;

        private static readonly DrawingImage ImageSplitWinner
            = Application.Current.Resources["imgPrize"] as DrawingImage;

        private static readonly DrawingImage ImageAlert
            = Application.Current.Resources["imgWarning"] as DrawingImage;

        private static readonly DrawingImage ImageTournamenetEndResult
            = Application.Current.Resources["imgTournament"] as DrawingImage;

        private static readonly DrawingImage ImageRunItTwice
            = Application.Current.Resources["imgTwo"] as DrawingImage;

        public ucDealer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Table that supplies the player roster, variant, currencies and game status; only this
        /// control can read it. It must be assigned before messages arrive, or messages that reach
        /// those lookups throw a NullReferenceException inside the dispatched action.
        /// </summary>
        public Table Context
        {
            private get;
            set;
        }

        /// <summary>
        /// Safe to call from any thread because the whole body runs later on the UI thread, in the
        /// order calls were queued; cases that return inside the lambda leave the log unchanged.
        /// </summary>
        public void OnTableMsg(ServerMsg msg)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var panel = new StackPanel();
                panel.Orientation = Orientation.Horizontal;

                // PlayerData carried on the message takes precedence, and the roster lookup by id
                // covers messages that only carry IdPlayer.
                var player = msg.PlayerData ?? Context.FindPlayer(msg.IdPlayer);
                string name = null;
                // There are three outcomes: a known player gives its Name; an unknown non-zero id
                // gives a placeholder such as "Player #7" and logs an error; id 0 leaves name
                // null, which string.Format renders as empty for table-level messages.
                if (player != null)
                    name = player.Name;
                else if (msg.IdPlayer != 0)
                {
                    name = "Player #" + msg.IdPlayer;
                    HandLogger.LogError(
                        string.Format("Missing player '{0}' #{1}", msg.PlayerData?.Name ?? "???", msg.IdPlayer),
                        Context.Info);
                }

                // Each case sets at most one of image and vector, and image is checked first when
                // the row is built; the colour stays silver except for hand starts (yellow) and
                // tip responses (magenta).
                DrawingImage image = null;
                string text;
                UIElement vector = null;
                Color color = Colors.Silver;

                // Every case that breaks must assign text, since text has no initial value and is
                // used after the switch; a return abandons the row entirely.
                switch (msg.Type)
                {
                    case ServerMsgType.RunningTwice:
                        image = ImageRunItTwice;
                        text = Dic.Get("OptionRunItTwice");
                        break;
                    case ServerMsgType.SendCardHidden:
                        // Hidden deals are logged only in Seven Stud once play is past PreFlop and
                        // Cards is present, and then only when the card is ours or at least one
                        // dealt card is face up.
                        if (Context.Variant == VariantType.SevenStud && Context.Info.Status != GameStatus.PreFlop && msg.Cards != null)
                        {
                            // outside card
                            if (msg.IdPlayer == Context.MyId || msg.Cards.Any(c => !c.IsHidden))
                            {
                                // Our own id gets the first-person phrase, and any other player
                                // gets the phrase with their name.
                                text = msg.IdPlayer == Context.MyId ? Dic.Get("DealerReceive") : string.Format(Dic.Get("DealerReceiveByPlayer"), name);
                                image = ImageCard;
                            }
                            else
                                return;
                        }
                        else
                            return; // for all other games - outside card happens immediately (no alert)
                        break;
                    case ServerMsgType.TournamentEndResult:
                        // Value2 is the prize, where 0 selects the no-prize phrase; it is
                        // formatted with Context.Currency, while chip amounts elsewhere use
                        // CurrencyPlay. Value is the finishing place, passed through
                        // Formatting.Order and lowercased.
                        var prize = msg.Value2 == 0 ? Dic.Get("DealerFinishNoPrize") : "[" + Formatting.FormatNumberWithUnit(msg.Value2, Context.Currency, FormatingMode.None) + "]";
                        text = string.Format(Dic.Get("DealerFinish_2"), name, Formatting.Order((int)msg.Value).ToLower(), prize);
                        image = ImageTournamenetEndResult;
                        break;
                    case ServerMsgType.PlayerLeave:
                        text = string.Format(Dic.Get("DealerLeft"), name);
                        image = ImageLeave;
                        break;
                    case ServerMsgType.PlayerTakeSeat:
                        // Value is a zero-based seat index shown one-based, so seat 0 is announced
                        // as seat 1.
                        text = string.Format(Dic.Get("DealerTakeSeat"), name, msg.Value + 1);
                        image = ImageEnter;
                        break;
                    case ServerMsgType.PlayerStatus:
                        // Value is read as a PlayerStatus, and only sitting out and disconnection
                        // produce rows; cashier, next-hand and any other status return without
                        // logging.
                        switch ((PlayerStatus)msg.Value)
                        {
                            case PlayerStatus.Sitout:
                                text = string.Format(Dic.Get("DealerSitOut"), name);
                                image = ImageWait;
                                break;
                            case PlayerStatus.Disconnected:
                                text = string.Format(Dic.Get("DealerConnectionError"), name);
                                image = ImageAlert;
                                break;
                            case PlayerStatus.Cashier:
                            case PlayerStatus.SitoutNextHand:
                            case PlayerStatus.LeftNextHand:
                            default:
                                return;
                        }
                        break;
                    case ServerMsgType.PlayerBuyChips:
                        text = string.Format(Dic.Get("DealerBuyChips"), name);
                        text += string.Format(" [{0}]", 
                            Formatting.FormatNumberWithUnit(msg.Value, Context.CurrencyPlay, FormatingMode.None));

                        // Value2 marks the purchase kind: 1 appends the rebuy label, 2 the add-on
                        // label, and any other value appends nothing.
                        if (msg.Value2 == 1)
                            text += " " + Dic.Get("GlobalRebuy");
                        else if (msg.Value2 == 2)
                            text += " " + Dic.Get("GlobalAddon");
                        image = ImageChip;
                        break;
                    // Small blind, big blind and ante rows share the single-chip icon and the chip
                    // sound, and show the posted amount from Value in brackets.
                    case ServerMsgType.BidSmallBlind:
                        text = string.Format(Dic.Get("DealerBidSmallBlind"), name);
                        text += " [" + Formatting.FormatNumberWithUnit(msg.Value, Context.CurrencyPlay, FormatingMode.None) + "]";
                        image = ImageBlind;
                        SoundPlay.Play(SoundName.Chip, this);
                        break;
                    case ServerMsgType.BidBigBlind:
                        text = string.Format(Dic.Get("DealerBidBigBlind"), name);
                        text += " [" + Formatting.FormatNumberWithUnit(msg.Value, Context.CurrencyPlay, FormatingMode.None) + "]";
                        image = ImageBlind;
                        SoundPlay.Play(SoundName.Chip, this);
                        break;
                    case ServerMsgType.BidAnte:
                        text = string.Format(Dic.Get("DealerBidAnte"), name);
                        text += " [" + Formatting.FormatNumberWithUnit(msg.Value, Context.CurrencyPlay, FormatingMode.None) + "]";
                        image = ImageBlind;
                        SoundPlay.Play(SoundName.Chip, this);
                        break;
                    case ServerMsgType.Fold:
                        text = string.Format(Dic.Get("DealerFold"), name);
                        // A Text of exactly "timeout" marks an action taken automatically and
                        // appends the timeout note; checks use the same test.
                        if (msg.Text == "timeout")
                            text += " (" + Dic.Get("DealerTimeout") + ")";
                        // The second Arrow argument varies by action: 180 for fold, 90 for check
                        // and call, 45 for bet and raise, and 0 for all-in, each with its own
                        // colour.
                        vector = new Arrow(ImageSize, 180, ResourceManager.ColorFold);
                        SoundPlay.Play(SoundName.Fold, this);
                        break;
                    case ServerMsgType.BidCheck:
                        text = string.Format(Dic.Get("DealerCheck"), name);
                        if (msg.Text == "timeout")
                            text += " (" + Dic.Get("DealerTimeout") + ")";
                        vector = new Arrow(ImageSize, 90, ResourceManager.ColorCheck);
                        SoundPlay.Play(SoundName.Check, this);
                        break;
                    case ServerMsgType.BidBet:
                        text = string.Format(Dic.Get("DealerBet"), name);
                        text += string.Format(" [{0}]", 
                            Formatting.FormatNumberWithUnit(msg.Value, Context.CurrencyPlay, FormatingMode.None));
                        vector = new Arrow(ImageSize, 45, ResourceManager.ColorBet);
                        SoundPlay.Play(SoundName.Bet, this);
                        break;
                    case ServerMsgType.BidCall:
                        // Unlike bets, raises and all-ins, a call row carries no amount.
                        text = string.Format(Dic.Get("DealerCall"), name);
                        vector = new Arrow(ImageSize, 90, ResourceManager.ColorCall);
                        SoundPlay.Play(SoundName.Call, this);
                        break;
                    case ServerMsgType.BidRaise:
                        text = string.Format(Dic.Get("DealerRaise"), name);
                        text += string.Format(" [{0}]", 
                            Formatting.FormatNumberWithUnit(msg.Value, Context.CurrencyPlay, FormatingMode.None));
                        vector = new Arrow(ImageSize, 45, ResourceManager.ColorRaise);
                        SoundPlay.Play(SoundName.Raise, this);
                        break;
                    case ServerMsgType.BidAllIn:
                        text = string.Format(Dic.Get("DealerAllIn"), name);
                        text += string.Format(" [{0}]", 
                            Formatting.FormatNumberWithUnit(msg.Value, Context.CurrencyPlay, FormatingMode.None));
                        vector = new Arrow(ImageSize, 0, ResourceManager.ColorAllIn);
                        SoundPlay.Play(SoundName.AllIn, this);
                        break;
                    case ServerMsgType.TipUpgradeResponse:
                        color = Colors.Magenta;
                        // Tip responses put the name directly before the localized phrase instead
                        // of using a format string.
                        text = $"{name} {Dic.Get("DealerStripped")}";
                        image = ImageStripDealer;
                        break;
                    case ServerMsgType.TipChangeResponse:
                        color = Colors.Magenta;
                        text = $"{name} {Dic.Get("DealerReplaced")}";
                        image = ImageStripDealer;
                        break;
                    case ServerMsgType.HandStart:
                        text = string.Format(Dic.Get("DealerHandStart"), msg.Value);
                        image = ImageCard;
                        color = Colors.Yellow;
                        break;
                    case ServerMsgType.GameStatusChanged:
                        // Value is read as a GameStatus, and the Seven Stud street names are
                        // chosen from the same statuses the board games use; every other status
                        // returns without a row.
                        var status = (GameStatus)msg.Value;
                        if (status == GameStatus.Flop) // Fourth Street
                        {
                            text = Dic.Get(Context.Variant == VariantType.SevenStud ? "DealerFouthStreet" : "DealerFlop");
                            image = ImageCard;
                        }
                        else if (status == GameStatus.Turn) // Fifth Street
                        {
                            text = Dic.Get(Context.Variant == VariantType.SevenStud ? "DealerFifthStreet" : "DealerTurn");
                            image = ImageCard;
                        }
                        else if (status == GameStatus.River) // Seventh Street
                        {
                            text = Dic.Get(Context.Variant == VariantType.SevenStud ? "DealerSeventhStreet" : "DealerRiver");
                            image = ImageCard;
                        }
                        else if (status == GameStatus.SeventhStreet) // Sixth Street
                        {
                            text = Dic.Get("DealerSixthStreet");
                            image = ImageCard;
                        }
                        else
                            return;
                        break;
                    case ServerMsgType.WinnerByFold:
                        // The three winner cases share the won phrase and the bracketed amount.
                        // The fold case adds an everyone-folded note, and the split case adds a
                        // split-pot note and uses the prize icon.
                        text = string.Format(Dic.Get("DealerWon"), name);
                        text += string.Format(" [{0}]", 
                            Formatting.FormatNumberWithUnit(msg.Value, Context.CurrencyPlay, FormatingMode.None));
                        text += string.Format(" ({0})", Dic.Get("DealerWonEveryoneFolded"));
                        image = ImageWinner;
                        break;
                    case ServerMsgType.WinnerByStrongestHand:
                        text = string.Format(Dic.Get("DealerWon"), name);
                        text += string.Format(" [{0}]", 
                            Formatting.FormatNumberWithUnit(msg.Value, Context.CurrencyPlay, FormatingMode.None));
                        image = ImageWinner;
                        break;
                    case ServerMsgType.WinnerSplit:
                        text = string.Format(Dic.Get("DealerWon"), name);
                        text += string.Format(" [{0}] ", 
                            Formatting.FormatNumberWithUnit(msg.Value, Context.CurrencyPlay, FormatingMode.None));
                        text += Dic.Get("DealerWonSplitPot");
                        image = ImageSplitWinner;
                        break;
                    case ServerMsgType.RevealCard:
                        text = string.Format(Dic.Get("DealerShowCard"), name);
                        image = ImageCard;
                        break;
                    case ServerMsgType.SendAllCardsToPlayer:
                        text = string.Format(Dic.Get("DealerReceive"), name);
                        image = ImageCard;
                        break;
                    case ServerMsgType.Dealer:
                        text = string.Format(Dic.Get("DealerDealer"), name);
                        image = ImageDealer;
                        break;
                    case ServerMsgType.ReturnBackMoney:
                        text = string.Format(Dic.Get("DealerReturnMoney_2"), 
                            name, Formatting.FormatNumberWithUnit(msg.Value, Context.CurrencyPlay, FormatingMode.None));
                        image = ImageReturnBack;
                        break;
                    case ServerMsgType.CommunityCards:
                        // Community card rows have empty text; their cards and run label are added
                        // after the switch.
                        image = ImageRunItTwice;
                        text = string.Empty;
                        break;
                    default:
                        return;
                }

                // Icon rows get a fixed-size Image with high-quality scaling; otherwise the Arrow
                // is added if there is one, and rows with neither start directly with the text.
                if (image != null)
                {
                    var m = new Image();
                    RenderOptions.SetBitmapScalingMode(m, BitmapScalingMode.HighQuality);
                    m.Width = ImageSize;
                    m.Height = ImageSize;
                    panel.Children.Add(m);
                    m.Source = image;
                }
                else if (vector != null)
                    panel.Children.Add(vector);

                var txt = new TextBlock();
                txt.Margin = new Thickness(5, 1, 5, 0);
                txt.Foreground = new SolidColorBrush(color);
                panel.Children.Add(txt);
                txt.Text = text;

                // Cards from any message type follow the text, for example the face-up cards of a
                // Seven Stud hidden deal.
                if (msg.Cards != null)
                    AddCards(panel, msg.Cards);

                // A second label says which run the board belongs to: if CommunityCardsR2T2 has
                // cards, "2: " and that list are shown, otherwise "1: " and the first run, so one
                // row never shows both runs.
                if (msg.Type == ServerMsgType.CommunityCards)
                {
                    txt = new TextBlock();
                    txt.Margin = new Thickness(5, 1, 5, 0);
                    txt.Foreground = new SolidColorBrush(color);
                    panel.Children.Add(txt);

                    if (msg.CommunityCardsR2T2 != null && msg.CommunityCardsR2T2.Count > 0)
                    {
                        txt.Text = "2: ";
                        AddCards(panel, msg.CommunityCardsR2T2);
                    }
                    else
                    {
                        txt.Text = "1: ";
                        AddCards(panel, msg.CommunityCardsR2T1);
                    }
                }

                dealerPanel.Children.Add(panel);

                // Trims all excess from the front in one call; with 252 rows, RemoveRange(0, 2)
                // drops the two oldest.
                if (dealerPanel.Children.Count > MaxKeep)
                    dealerPanel.Children.RemoveRange(0, dealerPanel.Children.Count - MaxKeep);

                // The test runs before WPF lays out the new row, so it reflects the position
                // before the row was added; a user who scrolled up to read older rows keeps that
                // position.
                if (scroller.VerticalOffset == scroller.ScrollableHeight) // auto scroll down if scrollbar at end
                    scroller.ScrollToEnd();
            }));
        }

        /// <summary>
        /// Appends one cropped card image per card, in order, each with 1 unit of left spacing; an
        /// empty sequence adds nothing.
        /// </summary>
        private void AddCards(StackPanel container, IEnumerable<Card> cards)
        {
            foreach (Card card in cards)
            {
                var img1 = new Image();
                img1.Source = card.GetImageCropped();
                img1.Margin = new Thickness(1, 0, 0, 0);
                container.Children.Add(img1);
            }
        }
    }
}

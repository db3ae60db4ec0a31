/*
 * Plays user-interface sounds through WPF MediaPlayer objects. Effect sounds are resolved from
 * SoundName to relative URIs and played on round-robin pools: three players for the long sounds
 * and nine for the rest, so overlapping sounds can play at once. Card sounds instead go through a
 * queue and a single player that starts the next file when the previous one ends or fails. Until
 * Init runs, effect sounds are silently dropped. The global mute setting stops both paths, and
 * unless forced, a sound plays only while its control's window is active and not minimized.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PokerGameServer;

namespace PokerGame
{
    public static class SoundPlay
    {
        private static readonly Uri Chip = new Uri(@"Sounds/chip.wav", UriKind.Relative);
        private static readonly Uri AllInForce = new Uri(@"Sounds/allinforce.mp3", UriKind.Relative);
        private static readonly Uri AllIn = new Uri(@"Sounds/allin.mp3", UriKind.Relative);
        private static readonly Uri Fold = new Uri(@"Sounds/fold.wav", UriKind.Relative);
        private static readonly Uri Check = new Uri(@"Sounds/check.mp3", UriKind.Relative);
        private static readonly Uri Call = new Uri(@"Sounds/call.wav", UriKind.Relative);
        private static readonly Uri Bet = new Uri(@"Sounds/raise.mp3", UriKind.Relative);
        /// <summary>
        /// Bet and Raise share the same file.
        /// </summary>
        private static readonly Uri Raise = new Uri(@"Sounds/raise.mp3", UriKind.Relative);
        // Voice bidding
        private static readonly Uri AllInVoice = new Uri(@"Sounds/Voice/All-in.wav", UriKind.Relative);
        private static readonly Uri FoldVoice = new Uri(@"Sounds/Voice/Fold.wav", UriKind.Relative);
        private static readonly Uri CheckVoice = new Uri(@"Sounds/Voice/Check.wav", UriKind.Relative);
        private static readonly Uri CallVoice = new Uri(@"Sounds/Voice/Call.wav", UriKind.Relative);
        private static readonly Uri BetVoice = new Uri(@"Sounds/Voice/Bet.wav", UriKind.Relative);
        private static readonly Uri RaiseVoice = new Uri(@"Sounds/Voice/Raise.wav", UriKind.Relative);

        private static readonly Uri ShufflingCards1 = new Uri(@"Sounds/ShufflingCards1.mp3", UriKind.Relative);
        private static readonly Uri Congratulation = new Uri(@"Sounds/Congratulation.wav", UriKind.Relative);
        private static readonly Uri Showdown = new Uri(@"Sounds/Voice/Showdown.wav", UriKind.Relative);
        private static readonly Uri Dealcard = new Uri(@"Sounds/dealcard.mp3", UriKind.Relative);
        private static readonly Uri Yourturn = new Uri(@"Sounds/yourturn.mp3", UriKind.Relative);
        private static readonly Uri WaitingOver = new Uri(@"Sounds/WaitingOver.mp3", UriKind.Relative);
        private static readonly Uri Buzzer = new Uri(@"Sounds/Buzzer.mp3", UriKind.Relative);
        private static readonly Uri Timebank = new Uri(@"Sounds/Timebank.wav", UriKind.Relative);
        private static readonly Uri TimeRunning = new Uri(@"Sounds/TimeRunning.wav", UriKind.Relative);

        private static readonly Uri WinnerSound = new Uri(@"Sounds/WinnerSound1.mp3", UriKind.Relative);
        private static readonly Uri Notification = new Uri(@"Sounds/Signal.wav", UriKind.Relative);

        /// <summary>
        /// Card sound paths waiting for the single card player, drained in order by
        /// PlayAnotherCardIfAny.
        /// </summary>
        private static readonly ConcurrentQueue<string> CardsToPlay = new ConcurrentQueue<string>();

        private static MediaPlayer[] _playerSlow;
        private static MediaPlayer[] _playerFast;

        private static MediaPlayer _playerCards;

        /// <summary>
        /// Ever-increasing counters; the modulo in _Play turns them into pool slots.
        /// </summary>
        private static int _iSlow;
        private static int _iFast;

        public static void Init()
        {
            _playerSlow = new[] { new MediaPlayer(), new MediaPlayer(), new MediaPlayer() };
            _playerFast = new[] { new MediaPlayer(), new MediaPlayer(), new MediaPlayer(), new MediaPlayer(), new MediaPlayer(), new MediaPlayer(), new MediaPlayer(), new MediaPlayer(), new MediaPlayer() };

            // Both the end and the failure event advance the card queue, so a file that fails to
            // open does not stall the sounds queued behind it.
            _playerCards = new MediaPlayer();
            _playerCards.MediaEnded += playerCards_MediaEnded;
            _playerCards.MediaFailed += playerCards_MediaFailed;
        }

        private static void playerCards_MediaFailed(object sender, ExceptionEventArgs e)
        {
            PlayAnotherCardIfAny();
        }

        private static void playerCards_MediaEnded(object sender, EventArgs e)
        {
            PlayAnotherCardIfAny();
        }
        /// <summary>
        /// True while the card player is idle. Play(Card) starts the queue only in that state;
        /// otherwise the running playback's end event picks up the new path.
        /// </summary>
        private static bool _ready = true;
        /// <summary>
        /// Takes the next queued path and plays it, or marks the player idle when the queue is
        /// empty.
        /// </summary>
        private static void PlayAnotherCardIfAny()
        {
            if (CardsToPlay.TryDequeue(out string path))
            {
                _ready = false; 
                PlayCard(path);
            }
            else
                _ready = true;
        }

        private static void PlayCard(string path)
        {
            // When muted, the dequeued path is dropped and the queue moves on, so it ends ready.
            if (SettingsUser.Current.Mute == true)
            {
                PlayAnotherCardIfAny();
                return;
            }

            _playerCards.Dispatcher.Invoke(() =>
            {
                // new Uri(path) with no UriKind needs an absolute path, so Card.GetPath must
                // return one or this throws UriFormatException.
                _playerCards.Open(new Uri(path));
                _playerCards.Play();
            });
        }

        public static void Play(Card card, Control ctrl)
        {
            // Invoke is synchronous, so the enqueue and the _ready check finish on the control's
            // dispatcher before the caller continues.
            ctrl.Dispatcher.Invoke(() =>
            {
                var window = Window.GetWindow(ctrl);
                if (window != null && window.IsActive && window.WindowState != WindowState.Minimized)
                {
                    string path = card.GetPath();
                    CardsToPlay.Enqueue(path);
                    if (_ready)
                        PlayAnotherCardIfAny();
                }
            });
        }

        public static Uri GetSoundUrl(SoundName sound)
        {
            switch (sound)
            {
                case SoundName.Chip:
                    return Chip;
                case SoundName.AllInForce:
                    return AllInForce;
                case SoundName.AllIn:
                    // ?? binds tighter than ?:, so this reads (user setting ?? default) ? plain :
                    // voice. With no user setting and a default of true, the plain all-in sound
                    // plays.
                    return SettingsUser.Current.MuteBiddingVoice ?? SettingsProgram.MuteBiddingVoiceSoundDefault ? AllIn : AllInVoice;
                case SoundName.Fold:
                    return SettingsUser.Current.MuteBiddingVoice ?? SettingsProgram.MuteBiddingVoiceSoundDefault ? Fold : FoldVoice;
                case SoundName.Check:
                    return SettingsUser.Current.MuteBiddingVoice ?? SettingsProgram.MuteBiddingVoiceSoundDefault ? Check : CheckVoice;
                case SoundName.Call:
                    return SettingsUser.Current.MuteBiddingVoice ?? SettingsProgram.MuteBiddingVoiceSoundDefault ? Call : CallVoice;
                case SoundName.Bet:
                    return SettingsUser.Current.MuteBiddingVoice ?? SettingsProgram.MuteBiddingVoiceSoundDefault ? Bet : BetVoice;
                case SoundName.Raise:
                    return SettingsUser.Current.MuteBiddingVoice ?? SettingsProgram.MuteBiddingVoiceSoundDefault ? Raise : RaiseVoice;
                case SoundName.ShufflingCards:
                    return ShufflingCards1;
                case SoundName.Congratulation:
                    return Congratulation;
                case SoundName.Showdown:
                    return Showdown;
                case SoundName.DealCard:
                    return Dealcard;
                case SoundName.YourTurn:
                    return Yourturn;
                case SoundName.WaitingOver:
                    return WaitingOver;
                case SoundName.Buzzer:
                    return Buzzer;
                case SoundName.TimeRunning:
                    return TimeRunning;
                case SoundName.Timebank:
                    return Timebank;
                case SoundName.WinnerSound:
                    return WinnerSound;
                case SoundName.Notification:
                    return Notification;
            }

            // Fallback for any SoundName without a case above.
            return Buzzer;
        }

        public static void Play(SoundName sound, Control ctrl)
        {
            PlayInternal(sound, false, ctrl);
        }

        public static void Play(SoundName sound, bool alwaysPlay, Control ctrl)
        {
            PlayInternal(sound, alwaysPlay, ctrl);
        }

        private static void PlayInternal(SoundName sound, bool alwaysPlay, Control ctrl)
        {
            //User mute all sounds in options
            if (SettingsUser.Current.Mute == true)
            {
                return;
            }

            // If sounds that always want to be played in certain cases
            if (alwaysPlay || ctrl == null)
            {
                // Forced sounds and calls with no control skip the window-state check.
                _Play(sound);

                return;
            }

            // BeginInvoke queues the check asynchronously, so this call returns before the window
            // state is read.
            ctrl.Dispatcher.BeginInvoke(new Action(() =>
            {
                var window = Window.GetWindow(ctrl);
                // And if the window is active or in focus
                if (window != null && window.IsActive && window.WindowState != WindowState.Minimized)
                {
                    _Play(sound);
                }
            }));
        }

        private static void _Play(SoundName sound)
        {
            // Null until Init has run, so sounds requested earlier are dropped.
            if (_playerSlow == null || _playerFast == null)
                return;

            var soundUri = GetSoundUrl(sound);            

            MediaPlayer mp;

            // The lock keeps each counter increment and slot pick atomic across threads; both
            // pools share this one lock object.
            lock (_playerSlow)
            {
                // Example: the tenth fast sound arrives with _iFast at 9, and 9 % 9 picks slot 0
                // again, reopening that player even if its previous sound is still playing.
                if (sound == SoundName.Congratulation || sound == SoundName.ShufflingCards || sound == SoundName.TimeRunning)
                    mp = _playerSlow[_iSlow++ % _playerSlow.Length];
                else
                    mp = _playerFast[_iFast++ % _playerFast.Length];
            }

            // MediaPlayer is a DispatcherObject, so Open and Play are queued to the thread that
            // created it in Init.
            mp.Dispatcher.BeginInvoke(new Action(() =>
            {
                mp.Open(soundUri);
                mp.Play();
            }));
        }
    }
}

/*
 * Holds display data for one player at a table: identifiers, current and previous position and
 * chips, ending position and price, and bounties. It implements INotifyPropertyChanged by hand,
 * and the setters differ in when they notify. IdPlayer, Name, IdTable, PositionPrevious and
 * ChipsPrevious are plain auto-properties that never notify, so bindings to them do not refresh on
 * change.
 */
using System.ComponentModel;

namespace PokerGame
{
    public class PositionPlayerChips : INotifyPropertyChanged
    {
        private long _chips;

        private bool _chipsUp;

        private bool _chipsDown;

        private int _position;

        private bool _positionUp;

        private bool _positionDown;

        private string _positionText;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call means nothing is raised when nobody subscribes;
            // subscribers run synchronously on the setting thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged Members

        public int IdPlayer
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public int PositionPrevious
        {
            get;
            set;

        }

        public long ChipsPrevious
        {
            get;
            set;
        }

        public int IdTable
        {
            get;
            set;
        }

        private int _endingPosition;
        public int EndingPosition
        {
            get { return _endingPosition; }
            set
            {
                _endingPosition = value;
                OnPropertyChanged("EndingPosition");
            }
        }

        private long _endingPrice;
        public long EndingPrice
        {
            get { return _endingPrice; }
            set
            {
                _endingPrice = value;
                OnPropertyChanged("EndingPrice");
            }
        }

        /// <summary>
        /// Position, PositionText, EndingPosition and EndingPrice notify on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public int Position
        {
            get { return _position; }
            set
            {
                _position = value;
                OnPropertyChanged("Position");
            }
        }

        /// <summary>
        /// The Up and Down flags notify only when set to true, and then always, even if already
        /// true; setting false updates the field silently.
        /// </summary>
        public bool PositionUp
        {
            get { return _positionUp; }
            set
            {
                _positionUp = value;
                if (value)
                {
                    OnPropertyChanged("PositionUp");
                }
            }
        }

        public bool PositionDown
        {
            get { return _positionDown; }
            set
            {
                _positionDown = value;
                if (value)
                {
                    OnPropertyChanged("PositionDown");
                }
            }
        }

        public string PositionText
        {
            get { return _positionText; }
            set
            {
                _positionText = value;
                OnPropertyChanged("PositionText");
            }
        }

        /// <summary>
        /// Chips notifies only on an actual change; assigning the same value is ignored.
        /// </summary>
        public long Chips
        {
            get { return _chips; }
            set
            {
                if (_chips == value)
                {
                    return;
                }
                _chips = value;
                OnPropertyChanged("Chips");
            }
        }

        public bool ChipsUp
        {
            get { return _chipsUp; }
            set
            {
                _chipsUp = value;
                if (value)
                {
                    OnPropertyChanged("ChipsUp");
                }
            }
        }

        public bool ChipsDown
        {
            get { return _chipsDown; }
            set
            {
                _chipsDown = value;
                if (value)
                {
                    OnPropertyChanged("ChipsDown");
                }
            }
        }

        private long _bounty;
        /// <summary>
        /// Like Chips, Bounty and BountyEarned skip the event when the value is unchanged.
        /// </summary>
        public long Bounty
        {
            get { return _bounty; }
            set
            {
                if (_bounty != value)
                {
                    _bounty = value;
                    OnPropertyChanged("Bounty");
                }
            }
        }

        private long _bountyEarned;
        public long BountyEarned
        {
            get { return _bountyEarned; }
            set
            {
                if (_bountyEarned != value)
                {
                    _bountyEarned = value;
                    OnPropertyChanged("BountyEarned");
                }
            }
        }

        /// <summary>
        /// For example IdPlayer 5, IdTable 2 and 1500 chips give "Player #5 at table #2 with 1500
        /// chips".
        /// </summary>
        public override string ToString()
        {
            return $"Player #{IdPlayer} at table #{IdTable} with {Chips} chips";
        }
    }
}

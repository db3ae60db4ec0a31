/*
 * Holds one player's standing for a bound view: table, position, chip count, bounty and final
 * placing, with PropertyChanged raised by the setters through OnPropertyChanged. The ids, name and
 * previous position and chips are plain properties that raise nothing, so views bound to them
 * don't refresh when they change.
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

        private int _endingPosition;
        private long _endingPrice;

        private long _bounty;
        private long _bountyEarned;

        public int IdPlayer { get; set; }
        public string Name { get; set; }
        public int PositionPrevious { get; set; }
        public long ChipsPrevious { get; set; }
        public int IdTable { get; set; }
        public int EndingPosition { get { return _endingPosition; } set { _endingPosition = value; OnPropertyChanged("EndingPosition"); } }
        public long EndingPrice { get { return _endingPrice; } set { _endingPrice = value; OnPropertyChanged("EndingPrice"); } }

        public int Position { get { return _position; } set { _position = value; OnPropertyChanged("Position"); } }
        /// <summary>
        /// The Up and Down flags raise PropertyChanged only when set to true; setting one back to
        /// false stores the value silently, so a view is told only about the switch on.
        /// </summary>
        public bool PositionUp { get { return _positionUp; } set { _positionUp = value; if (value) OnPropertyChanged("PositionUp"); } }
        public bool PositionDown { get { return _positionDown; } set { _positionDown = value; if (value) OnPropertyChanged("PositionDown"); } }
        public string PositionText { get { return _positionText; } set { _positionText = value; OnPropertyChanged("PositionText"); } }

        /// <summary>
        /// Chips, Bounty and BountyEarned notify only on a real change, so assigning the same
        /// amount again raises nothing; Position, PositionText and the ending fields notify on
        /// every set.
        /// </summary>
        public long Chips { get { return _chips; } set { if (_chips != value) { _chips = value; OnPropertyChanged("Chips"); } } }
        public bool ChipsUp { get { return _chipsUp; } set { _chipsUp = value; if (value) OnPropertyChanged("ChipsUp"); } }
        public bool ChipsDown { get { return _chipsDown; } set { _chipsDown = value; if (value) OnPropertyChanged("ChipsDown"); } }

        public long Bounty { get { return _bounty; } set { if (_bounty != value) { _bounty = value; OnPropertyChanged("Bounty"); } } }
        public long BountyEarned { get { return _bountyEarned; } set { if (_bountyEarned != value) { _bountyEarned = value; OnPropertyChanged("BountyEarned"); } } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            // Gives text such as "Player #5 at table #2 with 1500 chips".
            return string.Format("Player #{0} at table #{1} with {2} chips", IdPlayer, IdTable, Chips);
        }
    }
}

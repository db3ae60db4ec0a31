/*
 * Shows one name at a time from a waiting list, with left and right commands stepping through it.
 * The control is its own DataContext and raises PropertyChanged itself. Setting WaitingList resets
 * the cursor to the first entry. Each move rewrites PlayerName as a one-based position followed by
 * the name.
 */
using PokerGame.Common;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace PokerGame.uc
{
    /// <summary>
    /// Logique d'interaction pour ucWaitingList.xaml
    /// </summary>
    public partial class ucWaitingList : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        List<string> _waitingList;
        string _playerName;
        private RelayCommand goLeftCommand;
        private RelayCommand goRightCommand;
        /// <summary>
        /// Zero-based index into WaitingList of the name currently in PlayerName.
        /// </summary>
        private int pointer;

        public ucWaitingList()
        {
            InitializeComponent();
            this.DataContext = this;
        }
        public List<string> WaitingList
        {
            get => _waitingList;
            set
            {
                // This is a reference comparison: assigning the same list instance again, even
                // after editing it, does nothing, so a new list is needed to refresh.
                if (_waitingList != value)
                {
                    _waitingList = value;
                    OnPropertyChanged("WaitingList");
                    // Makes WPF requery CanExecute, so the arrow buttons enable or disable for the
                    // new list length.
                    CommandManager.InvalidateRequerySuggested();
                    if (_waitingList != null && _waitingList.Count > 0)
                    {
                        pointer = 0;
                        // The display is one-based: a first entry X shows as "1. X".
                        PlayerName = "1. " + _waitingList[0];
                    }
                    else
                        PlayerName = string.Empty;
                }
            }
        }
        public string PlayerName
        {
            get { return _playerName; }
            set
            {
                if (_playerName != value)
                {
                    _playerName = value;
                    OnPropertyChanged("PlayerName");
                }
            }
        }

        #region Binding Right/Left commands

        /// <summary>
        /// Commands are created on first access and cached; their CanExecute delegates keep pointer
        /// within the list bounds.
        /// </summary>
        public ICommand GoLeftCommand => goLeftCommand ?? (goLeftCommand = new RelayCommand(param => GoLeftCommandExecute(), param => CanGoLeftCommandExecute()));
      
        public ICommand GoRightCommand => goRightCommand ?? (goRightCommand = new RelayCommand(param => GoRightCommandExecute(), param => CanGoRightCommandExecute()));

        void GoLeftCommandExecute()
        {
            // Relies on CanGoLeftCommandExecute being true. From pointer 2 this moves to 1 and
            // shows "2. " plus that name.
            --pointer;
            PlayerName = string.Format("{0}. {1}", pointer + 1, WaitingList[pointer]);
        }

        bool CanGoLeftCommandExecute()
        {
            if (WaitingList != null && WaitingList.Count > 1 && pointer > 0)
                return true;
            return false;
        }

        void GoRightCommandExecute()
        {
            ++pointer;
            PlayerName = string.Format("{0}. {1}", pointer + 1, WaitingList[pointer]);
        }

        bool CanGoRightCommandExecute()
        {
            // With 3 entries, moving right is allowed while pointer is 0 or 1; a one-entry list
            // disables both directions.
            if (WaitingList != null && WaitingList.Count > 1 && pointer < (WaitingList.Count - 1))
                return true;
            return false;
        }

        #endregion

        #region Binding implementation
        /// <summary>
        /// Event handler of the property change event.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Aware the XAML that a property value is changed.
        /// </summary>
        /// <param name="propertyName">the name of the changed property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this,
                    new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion


    }
}

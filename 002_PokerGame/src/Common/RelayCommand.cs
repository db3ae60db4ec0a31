using System;
using System.Windows.Input;


namespace PokerGame.Common
{
    /// <summary>
    /// Non-Generic RelayCommand. Use this for commands that don't require parameters.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        /// <summary>
        /// T is object here, so any parameter passes the cast.
        /// </summary>
        public RelayCommand(Action<object> execute) : base(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute) : base(execute, canExecute)
        {
        }
    }

    /// <summary>
    /// Generic Relay Command. Use this command for those requiring a parameter.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private Action<T> execute;

        private Predicate<T> canExecute;

        public RelayCommand(Action<T> execute) : this(execute, null) { }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            // The execute action is required. A null predicate means the command is always
            // enabled.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are always hooked to RequerySuggested, so a predicate that SetCanExecute
            // supplies later is re-queried too.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void SetCanExecute(Predicate<T> method)
        {
            this.canExecute = method;
        }

        public void SetExecute(Action<T> method)
        {
            this.execute = method;
        }
        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The parameter is cast to T. A wrong type throws InvalidCastException, and null
            // throws when T is a value type.
            return this.canExecute == null || this.canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            this.execute((T)parameter);
        }
    }
}

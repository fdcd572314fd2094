namespace LorvaNo.Tools.DataLogger.ToolSuite.Utilities
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// A command made from the delegates given to it. CanExecuteChanged follows
    /// CommandManager.RequerySuggested, so bound controls enable and disable as the state the
    /// predicate reads (such as IsDirty) changes.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _Execute;
        private readonly Predicate<object> _CanExecute;

        /// <summary>
        /// Without a predicate the command can always execute.
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _CanExecute == null || _CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _Execute(parameter);
        }
    }
}

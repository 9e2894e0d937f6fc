// Replacement of GalaSoft.MvvmLight.Command (not served by any registry).
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action _Execute;
        private readonly Func<bool> _CanExecute;

        /// <summary>
        /// A null execute is accepted here and fails only when the command runs, unlike MvvmLight,
        /// whose constructor throws ArgumentNullException.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _CanExecute == null || _CanExecute();

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _Execute();
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _Execute;
        private readonly Func<T, bool> _CanExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _CanExecute == null || _CanExecute((T)parameter);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _Execute((T)parameter);
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

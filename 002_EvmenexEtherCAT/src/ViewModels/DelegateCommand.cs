/*
 * ICommand implementations that forward CanExecute and Execute to delegates. The non-generic form
 * ignores the command parameter. The view re-queries CanExecute only when RaiseCanExecuteChanged
 * is called.
 */
using System;
using System.Windows.Input;

namespace Evmenex.EtherCAT.ViewModels
{
    public class DelegateCommand : ICommand
    {
        private Action execute;
        private Func<bool> canExecute;
        /// <summary>
        /// The single-argument form is always executable.
        /// </summary>
        public DelegateCommand(Action execute) : this(execute, () => true) { }
        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }
        public event EventHandler CanExecuteChanged;
        public Boolean CanExecute(Object parameter)
        {
            return canExecute();
        }
        public void Execute(Object parameter)
        {
            execute();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DelegateCommand<T> : ICommand
    {
        private Action<T> execute;
        private Func<T, bool> canExecute;
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }
        public event EventHandler CanExecuteChanged;
        public Boolean CanExecute(Object parameter)
        {
            // A parameter of any other type, including null, makes the command non-executable, and
            // Execute does nothing with it.
            if (parameter is T target)
                return canExecute(target);
            return false;
        }
        public void Execute(Object parameter)
        {
            if (parameter is T target)
                execute(target);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

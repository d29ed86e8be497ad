/*
 * ICommand over an action and an optional can-execute function. OnCanExecuteChanged raises the
 * command's own handlers; the handlers also follow CommandManager.RequerySuggested, so WPF
 * re-queries the command on user input.
 */
using System;
using System.Windows.Input;

namespace MobileNfcReader.Gui.ViewModels
{
    public class DelegateCommand : ICommand
    {
        private readonly Func<bool> CanExecuteFunction;
        private readonly Action ExecuteAction;
        private EventHandler BackingFieldCanExecuteChanged;

        /// <summary>
        /// With no can-execute function, CanExecute returns true, so the command is always enabled.
        /// </summary>
        public DelegateCommand(Action executeAction) : this(null, executeAction)
        {
        }

        public DelegateCommand(Func<bool> canExecuteFunction, Action executeAction)
        {
            // Only the action is required; a null can-execute function is allowed and means always
            // enabled.
            if (executeAction == null)
            {
                throw new ArgumentNullException(nameof(executeAction));
            }

            CanExecuteFunction = canExecuteFunction;
            ExecuteAction = executeAction;
        }

        /// <summary>
        /// Each handler goes into both lists, so it runs on OnCanExecuteChanged and on WPF's
        /// requery; remove mirrors add so a handler leaves both.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                BackingFieldCanExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                BackingFieldCanExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteFunction == null || CanExecuteFunction();
        }

        /// <summary>
        /// The command parameter is ignored.
        /// </summary>
        public void Execute(object parameter)
        {
            ExecuteAction();
        }

        /// <summary>
        /// Call this after state read by CanExecuteFunction changes, so bound controls refresh at
        /// once rather than on the next requery.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            BackingFieldCanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

using System;
using System.Windows.Input;

namespace CymeRa.WpfTools
{
    /// <summary>
    /// Implementation of <see cref="ICommand"/> delegating to supplied execute and can-execute functions
    /// </summary>
    public class CommandHandler : ICommand
    {
        /// <summary>
        /// CommandHandler constructor
        /// </summary>
        /// <param name="execute">function to invoke when command is issued</param>
        /// <param name="canExecute">function used to decide whether command can be executed (optional)</param>
        public CommandHandler(Action<object> execute, Func<object, bool?> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// This method should be called to ask framework to re-evaluate can execute.
        /// This method will fire CanExecuteChanged event.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Nothing else raises CanExecuteChanged, so call this whenever state read by the
            // can-execute function changes, or bound controls keep a stale enabled state.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoked when event is fired (see RaiseCanExecuteChanged method)
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Evaluates if command can be invoked
        /// </summary>
        /// <param name="parameter">parameter to be used as CanExecute parameter</param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            if (_canExecute == null) // ie no CanExecute logic was passed in
                return true;

            // A null result from the delegate counts as "cannot execute", because
            // GetValueOrDefault turns it into false.
            return _canExecute(parameter).GetValueOrDefault();
        }

        /// <summary>
        /// Invokes Command execution
        /// </summary>
        /// <param name="parameter">parameter to be used as parameter for command invocation</param>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        // Fields
        private Action<object> _execute;
        private Func<object, bool?> _canExecute;
    }
}

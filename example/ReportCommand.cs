/*
 * A minimal ICommand that ignores its parameter, can always execute, and on each run overwrites
 * the target TextBlock's text with the same message.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvmeVia.WpfTools.Example
{
    /// <summary>
    /// Writes its message into a TextBlock when it runs.
    /// </summary>
    public class ReportCommand : ICommand
    {
        readonly TextBlock _target;
        readonly string _message;

        public ReportCommand(TextBlock target, string message)
        {
            _target = target;
            _message = message;
        }

        /// <summary>
        /// CanExecute never changes, so this event keeps no handlers and never fires.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _target.Text = _message;
    }
}

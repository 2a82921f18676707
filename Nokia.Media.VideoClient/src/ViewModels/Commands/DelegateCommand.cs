/*
 * Adapts a pair of delegates to ICommand so view models can bind actions to buttons. The action is
 * required, and the optional predicate decides whether the command may run.
 */
using System;
using System.Windows.Input;

namespace Nokia.Media.VideoClient.ViewModels.Commands
{
  public class DelegateCommand : ICommand
  {
    /// <summary>
    /// Null means the command is always executable.
    /// </summary>
    private Func<object, bool> canExecute;
    private Action<object> executeAction;

    public DelegateCommand(Action<object> executeAction)
      : this(executeAction, null)
    {
    }

    public DelegateCommand(Action<object> executeAction, Func<object, bool> canExecute)
    {
      if (executeAction == null)
      {
        throw new ArgumentNullException("executeAction");
      }

      this.executeAction = executeAction;
      this.canExecute = canExecute;
    }

    public bool CanExecute(object parameter)
    {
      bool result = true;
      // Copied to a local before the null check and the call.
      Func<object, bool> theCanExecute = this.canExecute;
      if (theCanExecute != null)
      {
        result = theCanExecute(parameter);
      }

      return result;
    }

    public event EventHandler CanExecuteChanged;

    /// <summary>
    /// Nothing in this class raises CanExecuteChanged on its own; owners call this whenever the
    /// predicate's answer may have changed.
    /// </summary>
    public void RaiseCanExecuteChanged()
    {
      var handler = CanExecuteChanged;
      if (handler != null)
      {
        handler(this, new EventArgs());
      }
    }

    public void Execute(object parameter)
    {
      // The action runs without CanExecute being checked here.
      this.executeAction(parameter);
    }
  }
}

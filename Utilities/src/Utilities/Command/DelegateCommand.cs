/*
 * ICommand for view models: Execute runs the given action, CanExecute asks the optional
 * predicate (no predicate means always executable). WPF re-asks CanExecute whenever the
 * CommandManager suggests a requery.
 */
using System;
using System.Windows.Input;

namespace Utilities.Command
{
  public class DelegateCommand : ICommand
  {
    private readonly Action<object> _execute;
    private readonly Func<object, bool> _canExecute;

    public DelegateCommand(Action<object> execute)
      : this(execute, null)
    {
    }

    public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
    {
      _execute = execute;
      _canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged
    {
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    public bool CanExecute(object parameter)
    {
      return _canExecute == null || _canExecute(parameter);
    }

    public void Execute(object parameter)
    {
      _execute(parameter);
    }

    public void RaiseCanExecuteChanged()
    {
      CommandManager.InvalidateRequerySuggested();
    }
  }
}

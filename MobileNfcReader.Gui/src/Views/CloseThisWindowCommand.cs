/*
 * Stateless command shared through one static instance. Whether it can run depends only on its
 * parameter being a Window, which it then closes.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace MobileNfcReader.Gui.Views
{
/// <summary>
  /// This class implements a command "CloseWindow".
  /// 
  /// The command "CloseWindow" will close the window that is passed as command parameter.
  /// 
  /// It can be used like this:
  /// <Button Command="{x:Static local:CloseThisWindowCommand.Instance}" CommandParameter="{Binding RelativeSource={RelativeSource FindAncestor, AncestorType={x:Type Window}}}">Close</Button>
  /// </summary>
  class CloseThisWindowCommand : ICommand
  {
    public static readonly ICommand Instance = new CloseThisWindowCommand();

    private CloseThisWindowCommand()
    {
    }

    /// <summary>
    /// Any non-Window parameter, including null, disables controls bound to this command.
    /// </summary>
    public bool CanExecute(object parameter)
    {
      return parameter is Window;
    }

    /// <summary>
    /// Follows CommandManager.RequerySuggested, so WPF asks CanExecute again once the parameter is bound.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    public void Execute(object parameter)
    {
      // Rechecked because Execute can be called without CanExecute; a non-Window parameter then
      // does nothing.
      if (this.CanExecute(parameter))
      { 
        ((Window)parameter).Close();
      }
    }
  }
}

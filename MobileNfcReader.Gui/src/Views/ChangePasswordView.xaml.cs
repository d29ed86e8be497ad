/*
 * Admin password dialog that stores a new hash only after the old password validates against the
 * saved hash and both new entries match. The dialog result tells the caller whether a hash was
 * saved.
 */
using System.Windows;
using System.Windows.Controls;
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.Properties;
using MobileNfcReader.Gui.ViewModels;

namespace MobileNfcReader.Gui.Views
{
  /// <summary>
  /// ChangePasswordView.xaml.cs
  /// </summary>
  public partial class ChangePasswordView : Window
  {
    /// <summary>
    /// Stored whenever the saved hash is empty, so until the first change the old password is
    /// checked against this default.
    /// </summary>
    internal const string DefaultPasswordHash = "1000:vgYtFKbTR+LYa0UFl2GwfgQlcYiXJ7cM:VATC9mFSIJALAMlE1N825WFll4xBMrrb";

    public ChangePasswordView()
    {
      InitializeComponent();

      if (SettingsViewModel.Instance.ApplicationSettings.AdminPasswordHash == "")
      {
        SettingsViewModel.Instance.ApplicationSettings.AdminPasswordHash = DefaultPasswordHash;
      }

      OldPasswordBox.Focus();
    }

    /// <summary>
    /// Both failures return false in the same way, so OnSaveClick shows one message for a wrong old
    /// password and for mismatched new entries.
    /// </summary>
    private bool CheckPasswords()
    {
      if (!PasswordHash.ValidatePassword(OldPasswordBox.Password, SettingsViewModel.Instance.ApplicationSettings.AdminPasswordHash))
      {
        return false;
      }

      if (NewPasswordBox.Password != RepeatPasswordBox.Password)
      {
        return false;
      }

      return true;
    }

    private void OnSaveClick(object sender, RoutedEventArgs e)
    {
      if (!CheckPasswords())
      {
        MessageBox.Show(Properties.Resources.WrongPasswords, Properties.Resources.TitleShort, MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }

      // Setting DialogResult closes the dialog and reports success to the caller.
      SettingsViewModel.Instance.ApplicationSettings.AdminPasswordHash = PasswordHash.CreateHash(NewPasswordBox.Password);
      DialogResult = true;
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

  }

}

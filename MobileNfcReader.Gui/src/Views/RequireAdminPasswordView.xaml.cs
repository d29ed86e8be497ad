/*
 * Shows a modal admin password prompt with a message supplied by the caller. OK validates the
 * input against the stored admin hash. A match closes the dialog with DialogResult true, and a
 * mismatch shows an error and keeps the dialog open with the password selected. Cancel closes with
 * false.
 */
using System.Windows;
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.Properties;
using MobileNfcReader.Gui.ViewModels;

namespace MobileNfcReader.Gui.Views
{
    public partial class RequireAdminPasswordView : Window
    {
        public RequireAdminPasswordView(string message, Window owner)
        {
            Owner = owner;
            InitializeComponent();

            TextBlock.Text = message;
            PasswordBox.Focus();

            // With no owner there is nothing to position against, so the dialog is centered on the
            // screen instead.
            if (Owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        #region View Event Handling

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            var passwordInput = PasswordBox.Password;

            if (!PasswordHash.ValidatePassword(passwordInput, SettingsViewModel.Instance.ApplicationSettings.AdminPasswordHash))
            {
                MessageBox.Show(Properties.Resources.WrongPassword,
                    Properties.Resources.TitleShort, MessageBoxButton.OK, MessageBoxImage.Error);
                PasswordBox.Focus();
                PasswordBox.SelectAll();
                return;
            }

            DialogResult = true;
            Close();
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #endregion

    }
}

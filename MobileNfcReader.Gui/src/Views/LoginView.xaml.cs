/*
 * Runs the modal admin login dialog. OK checks the typed password against the admin hash held in
 * the shared settings instance. On a match it sets DialogResult true, and on a mismatch it shows
 * an error box and leaves the dialog open. Cancel sets DialogResult false.
 */
using System.Windows;
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.Properties;
using MobileNfcReader.Gui.ViewModels;

namespace MobileNfcReader.Gui.Views
{
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();

            PasswordBox.Focus();
        }

        #region View Event Handling

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            if (!HandleAdminLogin())
            {
                // After a failed login, focus returns to the box and the whole password is
                // selected, so the next keystroke replaces it.
                PasswordBox.Focus();
                PasswordBox.SelectAll();
                return;
            }

            // Setting DialogResult on a window shown with ShowDialog closes it and hands true back
            // to the caller.
            DialogResult = true;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion

        #region Private Methods

        // returns false if login processing was not successful
        private bool HandleAdminLogin()
        {
            if (!PasswordHash.ValidatePassword(PasswordBox.Password,
                SettingsViewModel.Instance.ApplicationSettings.AdminPasswordHash))
            {
                MessageBox.Show(Properties.Resources.WrongPassword,
                    Properties.Resources.TitleShort, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }


        #endregion
    }
}

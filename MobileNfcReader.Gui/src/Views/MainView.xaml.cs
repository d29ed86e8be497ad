/*
 * The main window. Its constructor picks the installation (the only one, else the user's choice),
 * loads it through StartView and shows the window; without an installation the program ends. The
 * menu opens the dialogs of the jobs; the device and file jobs are commands of MainViewModel.
 */
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace MobileNfcReader.Gui.Views
{
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
            // The same MainViewModel instance is used everywhere in this window: Start writes
            // InstallationPath to it and hands it to StartView, and the menu and selection
            // handlers read and write it.
            DataContext = MainViewModel.Instance;

            Installation.CheckPath();

            SelectInstallationView selectInstallationView = new SelectInstallationView();
            // A null result means no installation could be picked without asking, so the same view
            // object is then shown as a dialog.
            Installation installation = selectInstallationView.InitiallyCheckForInstallation();
            if (installation == null)
            {
                selectInstallationView.ShowDialog();
                // This stays null when the user closes the dialog without choosing, and that ends
                // the program below.
                installation = selectInstallationView.ChosenInstallation;
            }
            else
            {
                // Never shown, but listed in Application.Windows until closed, which would keep the program running.
                selectInstallationView.Close();
            }

            // The || short-circuits, so Start runs only with a non-null installation; the return
            // keeps Show from running after Shutdown has been requested.
            if (installation == null || !Start(installation))
            {
                Application.Current.Shutdown();
                return;
            }

            // The main window appears only after StartView has returned true, so it is never
            // visible before the database has loaded.
            Show();
        }

        /// <summary>
        /// Loads the installation's database while StartView shows; false when that failed.
        /// </summary>
        private bool Start(Installation installation)
        {
            // The path and title are set on the shared model before StartView opens with that same
            // instance.
            MainViewModel.Instance.InstallationPath = installation.InstallationPath;
            Title = App.ApplicationTitle + " - " + installation.Name;
            // ShowDialog returns bool?, and comparing with true treats both false and null as a
            // failed start.
            return new StartView(MainViewModel.Instance).ShowDialog() == true;
        }

        #region Menu

        private void OnSelectInstallationClick(object sender, RoutedEventArgs e)
        {
            SelectInstallationView selectInstallationView = new SelectInstallationView { Owner = this };
            selectInstallationView.ShowDialog();
            // If the user cancels, ChosenInstallation is null, Start is skipped and the current
            // installation stays loaded; a failed Start ends the whole program, because
            // InstallationPath already points at the new installation.
            if (selectInstallationView.ChosenInstallation != null && !Start(selectInstallationView.ChosenInstallation))
            {
                Application.Current.Shutdown();
            }
        }

        private void OnSettingsClick(object sender, RoutedEventArgs e)
        {
            // Initialize runs before SettingsView is built, and SettingsView binds to this same
            // singleton in its constructor.
            SettingsViewModel.Instance.Initialize();
            new SettingsView { Owner = this }.ShowDialog();
        }

        private void OnAttributesClick(object sender, RoutedEventArgs e)
        {
            ManageAttributesView view = new ManageAttributesView { Owner = this };
            view.Initialize();
            view.ShowDialog();
            // Dispose is called only after the modal dialog has closed.
            view.Dispose();
        }

        private void OnPredefinedNamesClick(object sender, RoutedEventArgs e)
        {
            ManagePredefinedNamesView view = new ManagePredefinedNamesView { Owner = this };
            view.ShowDialog();
            view.Dispose();
        }

        private void OnLoginClick(object sender, RoutedEventArgs e)
        {
            if (new LoginView { Owner = this }.ShowDialog() == true)
            {
                // Admin mode is set only on a true dialog result; nothing in this window turns it
                // off again.
                MainViewModel.Instance.IsAdminMode = true;
            }
        }

        private void OnChangePasswordClick(object sender, RoutedEventArgs e)
        {
            if (new ChangePasswordView { Owner = this }.ShowDialog() == true)
            {
                // Settings are saved only when the dialog reports success; a cancelled change
                // writes nothing.
                SettingsViewModel.Instance.ApplicationSettings.Save();
            }
        }

        private void OnDebugLogClick(object sender, RoutedEventArgs e)
        {
            // Show rather than ShowDialog, so the log window stays open beside the main window; as
            // an owned window it closes along with its owner.
            new DebugView { Owner = this }.Show();
        }

        private void OnAboutClick(object sender, RoutedEventArgs e)
        {
            new AboutView { Owner = this }.ShowDialog();
        }

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Selection

        private void OnGroupSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The as cast gives null when the selected tree item is not a GroupViewModel or
            // nothing is selected, which clears the group of interest.
            MainViewModel.Instance.CurrentGroupOfInterest = e.NewValue as GroupViewModel;
            InvalidatePermissionMarks();
        }

        private void OnLockSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting any lock clears the group of interest; clearing the lock selection leaves
            // the group as it was.
            if (LockListView.SelectedItems.Count > 0)
            {
                MainViewModel.Instance.CurrentGroupOfInterest = null;
            }
            InvalidatePermissionMarks();
        }

        private static void InvalidatePermissionMarks()
        {
            // Both marks are invalidated for every permission, because either kind of selection
            // change can affect either mark.
            foreach (PermissionViewModel permission in MainViewModel.Instance.Permissions)
            {
                permission.InvalidateIsLinkedLockSelected();
                permission.InvalidateIsLinkedGroupSelected();
            }
        }

        #endregion
    }
}

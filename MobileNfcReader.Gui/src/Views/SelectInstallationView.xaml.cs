/*
 * Shows the installation picker. The window creates its view model, subscribes to the model's
 * close and focus-list requests, binds it, then runs the refresh command if it is enabled so the
 * list is filled on opening. Callers read ChosenInstallation afterwards or call
 * InitiallyCheckForInstallation, both of which pass through to the model.
 */
using System.Windows;
using MobileNfcReader.Gui.ViewModels;

namespace MobileNfcReader.Gui.Views
{
    public partial class SelectInstallationView : Window
    {
        private SelectInstallationViewModel Model;

        public SelectInstallationView()
        {
            InitializeComponent();
            Model = new SelectInstallationViewModel();
            Model.CloseRequest += OnCloseRequest;
            Model.FocusListRequest += OnFocusListRequest;

            DataContext = Model;

            if (Model.RefreshInstallationList.CanExecute(null))
            {
                Model.RefreshInstallationList.Execute(null);
            }
        }

        private void OnFocusListRequest(SelectInstallationViewModel sender, System.EventArgs e)
        {
            // Selecting the first item before focusing means keyboard navigation starts at the top
            // of the list.
            InstallationListBox.SelectedIndex = 0;
            InstallationListBox.Focus();
        }

        private void OnCloseRequest(ViewModel sender, System.EventArgs e)
        {
            Close();
        }

        public Models.Installation ChosenInstallation => Model.ChosenInstallation;

        public Models.Installation InitiallyCheckForInstallation()
        {
            return Model.InitiallyCheckForInstallation();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Shows a lock-import window for a view model handed in by its caller, and closes the window
 * whenever that view model raises its close request.
 */
using MobileNfcReader.Gui.ViewModels;
using System.Windows;

namespace MobileNfcReader.Gui.Views
{
    public partial class ImportLocksView : Window
    {
        #region constructors

        public ImportLocksView(ImportLocksViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;

            viewModel.CloseRequest += OnCloseRequest;
        }

        #endregion //constructors

        #region methods

        private void OnCloseRequest()
        {
            Close();
        }

        #endregion //methods
    }
}

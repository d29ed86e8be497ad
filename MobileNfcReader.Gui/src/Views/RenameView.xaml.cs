/*
 * Runs the rename dialog. It builds its own RenameViewModel from the old name and the rename
 * option and binds it as DataContext. It closes when the model raises CloseRequest, and a caller
 * reads NewName after a true DialogResult.
 */
using System.Windows;

namespace MobileNfcReader.Gui.Views
{
    public partial class RenameView : Window
    {
        public RenameView(string oldName, ViewModels.RenameViewModel.RenameOptionType renameOption)
        {
            InitializeComponent();

            var model = new ViewModels.RenameViewModel(oldName, renameOption);
            DataContext = model;
            model.CloseRequest += OnCloseRequest;
        }

        private void OnCloseRequest(bool isCanceled)
        {
            DialogResult = !isCanceled;
            Close();
        }

        /// <summary>
        /// Yields null when DataContext is not a RenameViewModel.
        /// </summary>
        public string NewName => (DataContext as ViewModels.RenameViewModel)?.NewName;

        #region Window Event Handling

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbNewName.Focus();
            tbNewName.SelectAll();
        }

        #endregion

    }
}

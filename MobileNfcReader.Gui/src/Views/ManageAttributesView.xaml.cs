/*
 * Binds a window to the one shared attribute-management view model and reacts to its events. It
 * closes on request, opens a modal rename dialog and writes the trimmed result back, and re-fits
 * the category or attribute grid columns when their data changes. Dispose removes the four
 * handlers from the shared instance.
 */
using MobileNfcReader.Gui.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MobileNfcReader.Gui.Views
{
    public partial class ManageAttributesView : Window, IDisposable
    {
        public ManageAttributesView()
        {
            InitializeComponent();

            // Every window of this type gets the same static Instance, so the handlers attached
            // below stay on it until Dispose removes them.
            ManageAttributesViewModel viewModel = ManageAttributesViewModel.Instance;

            DataContext = viewModel;

            viewModel.CloseRequest += ManageAttributesView_CloseRequest;
            viewModel.ShowRenameDialog += viewModel_ShowRenameDialog;
            viewModel.CategoriesChanged += viewModel_CategoriesChanged;
            viewModel.AttributesChanged += viewModel_AttributesChanged;
        }

        private void viewModel_AttributesChanged()
        {
            foreach (var col in this.AttributeGridView.Columns)
            {
                // An auto-sized column reports NaN as its Width. Pinning it to ActualWidth first
                // makes the later reset to NaN a real change, so the layout measures it again and
                // it fits the new items.
                if (Double.IsNaN(col.Width))
                {
                    col.Width = col.ActualWidth;
                }
                col.Width = Double.NaN; // This line invalidates "Width", and a new size will be calculated by the layout system
            }
        }

        private void viewModel_CategoriesChanged()
        {
            foreach (var col in this.CategoryGridView.Columns)
            {
                // This is the same two-step width reset, applied to the category grid.
                if (Double.IsNaN(col.Width))
                {
                    col.Width = col.ActualWidth;
                }
                col.Width = Double.NaN; // This line invalidates "Width", and a new size will be calculated by the layout system
            }
        }

        public void Initialize()
        {
            (DataContext as ManageAttributesViewModel).Initialize();
        }

        private void viewModel_ShowRenameDialog(string oldName, RenameViewModel.RenameOptionType renameTarget)
        {
            var renameView = new RenameView(oldName, renameTarget);
            renameView.Owner = this;

            // ShowDialog returns false or null when the dialog is cancelled, so NewName is set to
            // null to tell the view model that no name was given.
            if (renameView.ShowDialog() != true)
            {
                (DataContext as ManageAttributesViewModel).NewName = null;
                return;
            }

            (DataContext as ManageAttributesViewModel).NewName = (renameView.DataContext as RenameViewModel).NewName.Trim();
        }

        private void ManageAttributesView_CloseRequest()
        {
            Close();
        }

        public void Dispose()
        {
            ManageAttributesViewModel viewModel = DataContext as ManageAttributesViewModel;

            viewModel.CloseRequest -= ManageAttributesView_CloseRequest;
            viewModel.ShowRenameDialog -= viewModel_ShowRenameDialog;
            viewModel.CategoriesChanged -= viewModel_CategoriesChanged;
            viewModel.AttributesChanged -= viewModel_AttributesChanged;
        }
    }
}

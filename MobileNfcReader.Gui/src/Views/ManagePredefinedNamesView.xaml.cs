/*
 * Window for managing predefined names, driven by the shared singleton
 * ManagePredefinedNamesViewModel. The view listens for the view model's requests to close, to ask
 * for a new name and to refit columns after the names change. It answers a rename request by
 * showing a modal RenameView and writing its result back to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.ViewModels;
using MobileNfcReader.Gui.Properties;

namespace MobileNfcReader.Gui.Views
{
  /// <summary>
  /// Interaktionslogik für ManagePredefinedNames.xaml
  /// </summary>
  public partial class ManagePredefinedNamesView : Window, IDisposable
  {
    public ManagePredefinedNamesView()
    {
      InitializeComponent();

      // The instance is shared, so each subscription below must be removed in Dispose, or the view
      // model keeps referencing this window after it closes.
      ManagePredefinedNamesViewModel viewModel = ManagePredefinedNamesViewModel.Instance;

      this.DataContext = viewModel;

      viewModel.CloseRequest += ManagePredefinedNamesViewModel_CloseRequest;
      viewModel.ShowRenameDialog += viewModel_ShowRenameDialog;
      viewModel.PredefinedNamesChanged += viewModel_PredefinedNamesChanged;            
    }

    private void viewModel_PredefinedNamesChanged()
    {
      // Scale each column to fit all text elements in each column (GridView does not do this automatically)
      // see: http://stackoverflow.com/questions/1208263/how-to-make-each-column-adjust-to-widest-element/1210673#1210673
      foreach (GridViewColumn column in PredefinedNameGridView.Columns)
      {
        // Auto-width columns have a Width of NaN, and assigning NaN again is no change. Setting a
        // concrete width first and then NaN makes the column re-measure to fit the current rows.
        if (Double.IsNaN(column.Width)) column.Width = column.ActualWidth;
        column.Width = Double.NaN;
      }
    }

    private void viewModel_ShowRenameDialog(String oldName, RenameViewModel.RenameOptionType renameTarget)
    {
      RenameView newWindow = new RenameView(oldName, renameTarget);
      newWindow.Owner = this;

      // ShowDialog blocks, so NewName is set before this handler returns. It gets the trimmed text
      // on OK, and null when the dialog is cancelled or closed, since a null result does not equal
      // true.
      if (newWindow.ShowDialog() == true)
        (this.DataContext as ManagePredefinedNamesViewModel).NewName = (newWindow.DataContext as RenameViewModel).NewName.Trim();
      else
        (this.DataContext as ManagePredefinedNamesViewModel).NewName = null;
    }

    private void ManagePredefinedNamesViewModel_CloseRequest()
    {
      this.Close();
    }

    public void Dispose()
    {
      ManagePredefinedNamesViewModel viewModel = this.DataContext as ManagePredefinedNamesViewModel;
      viewModel.CloseRequest -= ManagePredefinedNamesViewModel_CloseRequest;
      viewModel.ShowRenameDialog -= viewModel_ShowRenameDialog;
      viewModel.PredefinedNamesChanged -= viewModel_PredefinedNamesChanged;
    }
  }
}

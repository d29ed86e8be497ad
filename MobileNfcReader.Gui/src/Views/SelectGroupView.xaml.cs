/*
 * Modal group picker in which each window gets its own SelectGroupViewModel, seeded with the
 * initial group. Mouse releases on the tree copy the selected group into it, and its close request
 * ends the dialog with a result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MobileNfcReader.Gui.ViewModels;

namespace MobileNfcReader.Gui.Views
{
  /// <summary>
  /// Interaktionslogik für SelectGroupView.xaml
  /// </summary>
  public partial class SelectGroupView : Window
  {
    public SelectGroupView(GroupViewModel initiallySelectedGroup, string caller = null)
    {
      InitializeComponent();

      SelectGroupViewModel viewModel = new SelectGroupViewModel(initiallySelectedGroup);
      viewModel.CloseWindowRequest += viewModel_CloseWindowRequest;
      this.DataContext = viewModel;

      SelectGroupViewIntro.Text = Properties.Resources.SelectGroupViewIntro;

      // The intro text is shown only when caller is exactly "DownloadFirmware". Any other value,
      // including the default null, collapses it to zero height.
      if (caller != "DownloadFirmware")
        SelectGroupViewIntro.Height = 0;
    }

    private void viewModel_CloseWindowRequest()
    {
      // The result is true unless the view model reports a cancel.
      DialogResult = !(DataContext as SelectGroupViewModel).IsCanceled;
      this.Close();
    }

    private void SelectGroupTreeView_MouseUp(object sender, MouseButtonEventArgs e)
    {
      SelectGroupViewModel viewModel = this.DataContext as SelectGroupViewModel;
      if (viewModel == null)
        return;

      TreeView treeView = sender as TreeView;
      if (treeView == null || !treeView.HasItems)
        return;

      // A selection that is missing or is not a GroupViewModel leaves the view model's selection
      // unchanged.
      GroupViewModel selectedGroup = treeView.SelectedValue as GroupViewModel;
      if (selectedGroup == null)
        return;

      viewModel.SelectedGroup = selectedGroup;
    }


  }
}

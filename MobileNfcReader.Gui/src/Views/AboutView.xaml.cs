/*
 * Shows the about window, bound to a new AboutViewModel that is created for each window.
 */
using System.Windows;
using System.Windows.Controls;
using MobileNfcReader.Gui.Properties;
using MobileNfcReader.Gui.ViewModels;

namespace MobileNfcReader.Gui.Views
{
  /// <summary>
  /// Interaktionslogik für AboutView.xaml
  /// </summary>
  public partial class AboutView : Window
  {
    public AboutView()
    {
      InitializeComponent();
      this.DataContext = new AboutViewModel();
    }
  }


}

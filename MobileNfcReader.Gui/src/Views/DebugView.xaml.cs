/*
 * Debug log window whose static Log method appends lines to the list box of the most recently
 * constructed instance.
 */
using System.Windows.Controls;
using MobileNfcReader.Gui.ViewModels;
using System.Windows;

namespace MobileNfcReader.Gui.Views
{
  /// <summary>
  /// Interaktionslogik für DebugView.xaml
  /// </summary>
  public partial class DebugView : Window
  {
    /// <summary>
    /// Replaced by each new instance, so before the first window is constructed Log discards its
    /// lines.
    /// </summary>
    private static DebugView Instance = null;

    public DebugView()
    {
      InitializeComponent();

      Instance = this;
    }

    static DebugView()
    {
    }

    public static void Log(string line)
    {
      if (Instance != null)
      {
        Instance.lbDebugLog.Items.Add(line);
      }
    }
  }
}

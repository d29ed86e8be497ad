/*
 * The settings window, bound to the shared settings model; it closes when the model asks.
 */
using MobileNfcReader.Gui.ViewModels;
using System;
using System.Windows;

namespace MobileNfcReader.Gui.Views
{
    public partial class SettingsView : Window
    {
        public SettingsView()
        {
            InitializeComponent();

            DataContext = SettingsViewModel.Instance;
            SettingsViewModel.Instance.CloseRequest += OnCloseRequest;
            Closed += (sender, e) => SettingsViewModel.Instance.CloseRequest -= OnCloseRequest;
        }

        private void OnCloseRequest(object sender, EventArgs e)
        {
            Close();
        }
    }
}

/*
 * Shows a startup window that runs the main view model's async initialization when loaded, keeps
 * itself open for at least one second, and then closes with DialogResult true on success or false
 * after showing the error message.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using MobileNfcReader.Gui.ViewModels;
using Properties = MobileNfcReader.Gui.Properties;
namespace MobileNfcReader.Gui.Views
{
    /// <summary>
    /// Interaktionslogik für StartView.xaml
    /// </summary>
    public partial class StartView : Window
    {
        public StartView(object dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }

        /// <summary>
        /// The finally block closes the window on every path, including when DataContext is not a
        /// MainViewModel, in which case DialogResult is never set.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(DataContext is MainViewModel viewModel)) return;

                // The deadline is taken before initialization so that init time counts toward the
                // one second: a 300 ms init leaves a 700 ms delay.
                DateTime waitUntil = DateTime.Now.AddSeconds(1);

                try
                {
                    // ConfigureAwait(true) resumes on the UI thread, which MessageBox,
                    // DialogResult and Close need.
                    await viewModel.InitializeAsync().ConfigureAwait(true);
                }
                catch (Exception exc)
                {
                    MessageBox.Show(this, exc.Message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    DialogResult = false;
                    return;
                }

                TimeSpan delay = waitUntil - DateTime.Now;

                if (delay.Ticks > 0)
                {
                    await Task.Delay(delay);
                }

                DialogResult = true;

            }
            finally
            {
                Close();
            }

        }
    }
}

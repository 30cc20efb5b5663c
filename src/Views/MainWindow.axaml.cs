/*
 * Creates the view model, passing itself as the owner of the dialog, and keeps the log box
 * scrolled to the newest entry.
 */
using Avalonia.Controls;
using ZipSiphon.ViewModels;

namespace ZipSiphon.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var viewModel = new MainWindowViewModel(this);
            DataContext = viewModel;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainWindowViewModel.LogText))
            {
                // Deferred so that the caret moves once the box holds the new text, which keeps
                // the latest line in view.
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    LogTextBox.CaretIndex = LogTextBox.Text?.Length ?? 0;
                });
            }
        }

        private void OnAboutClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            var aboutWindow = new AboutWindow();
            // Not awaited; the modal About window opens while this handler returns.
            aboutWindow.ShowDialog(this);
        }
    }
}

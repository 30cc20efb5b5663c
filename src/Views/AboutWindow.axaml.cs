/*
 * Shows an Avalonia about window whose pointer-press handler opens a web page in the system's
 * default browser.
 */
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Input;

namespace ZipSiphon.Views
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void CheckForUpdates_Click(object sender, PointerPressedEventArgs e)
        {
            // UseShellExecute lets the operating system open the address; without it,
            // Process.Start would try to run the address as an executable.
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://apps.sydavan.example/apps/zipsiphon.htm",
                UseShellExecute = true
            });
        }
    }
}

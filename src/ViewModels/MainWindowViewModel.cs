/*
 * Recursively finds ZIP archives under a chosen root folder and extracts each into a folder beside
 * it that is named after the archive, optionally deleting the archive afterward. The folder picker
 * fills RootFolder, and the extract command reads RootFolder and DeleteZips. Every step is
 * reported through AppendLog, which grows the bound LogText. A failing archive is logged and
 * skipped, so the remaining archives still run.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace ZipSiphon.ViewModels
{
    public partial class MainWindowViewModel : ObservableObject
    {
        private readonly Window _window;

        public MainWindowViewModel(Window window)
        {
            _window = window;
            BrowseCommand = new RelayCommand(async () => await BrowseFolder());
            ExtractCommand = new AsyncRelayCommand(ExtractAllZips);
        }

        public IRelayCommand BrowseCommand { get; }
        public IRelayCommand ExtractCommand { get; }

        [ObservableProperty]
        private string rootFolder = string.Empty;

        [ObservableProperty]
        private bool deleteZips;

        [ObservableProperty]
        private string logText = "";

        private async Task BrowseFolder()
        {
            var dialog = new OpenFolderDialog
            {
                Title = "Select Root Folder"
            };

            // A cancelled or blank result leaves RootFolder and the log unchanged.
            var result = await dialog.ShowAsync(_window);
            if (!string.IsNullOrWhiteSpace(result))
            {
                RootFolder = result;
                AppendLog($"Selected folder: {RootFolder}");
            }
        }

        private async Task ExtractAllZips()
        {
            if (!Directory.Exists(RootFolder))
            {
                AppendLog("Root folder does not exist.");
                return;
            }

            AppendLog("Searching for ZIP files...");
            // Searches all subfolders, skipping those it cannot read, and the list is taken up
            // front, so folders created by extraction are not rescanned.
            var zipFiles = Directory.GetFiles(RootFolder, "*.zip", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 });
            AppendLog($"Found {zipFiles.Length} ZIP files.");

            foreach (var zipPath in zipFiles)
            {
                try
                {
                    // The target sits beside the archive: for example, /data/a/b.zip extracts into
                    // /data/a/b.
                    var extractPath = Path.Combine(Path.GetDirectoryName(zipPath)!, Path.GetFileNameWithoutExtension(zipPath));
                    AppendLog($"Extracting: {zipPath}");
                    // Overwrite is true, so files already in the target folder with the same names
                    // are replaced.
                    ZipFile.ExtractToDirectory(zipPath, extractPath, true);
                    AppendLog($"Extracted to: {extractPath}");

                    // Deletion only happens after extraction succeeds, because any exception above
                    // jumps straight to the catch and skips it.
                    if (DeleteZips)
                    {
                        File.Delete(zipPath);
                        AppendLog($"Deleted: {zipPath}");
                    }
                }
                catch (Exception ex)
                {
                    AppendLog($"Error with {zipPath}: {ex.Message}");
                }
                // Yields between archives so that queued UI work, such as log updates, can run.
                await Task.Yield();
            }
            AppendLog("Done.");
        }

        private void AppendLog(string message)
        {
            // Each append assigns LogText, which raises PropertyChanged; the window uses that
            // event to scroll to the end. The timestamp uses local time.
            LogText += $"[{DateTime.Now:HH:mm:ss}] {message}{Environment.NewLine}";
        }
    }
}

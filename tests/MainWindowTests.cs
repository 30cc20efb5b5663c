using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;
using ZipSiphon.ViewModels;
using ZipSiphon.Views;

[assembly: AvaloniaTestApplication(typeof(ZipSiphon.Tests.TestAppBuilder))]

namespace ZipSiphon.Tests
{
    /// <summary>
    /// The assembly attribute points at this builder, so tests run on the headless platform and
    /// need no display.
    /// </summary>
    public class TestAppBuilder
    {
        public static AppBuilder BuildAvaloniaApp() =>
            AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    public class MainWindowTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a fresh instance per test, so each test gets its own temp folder, deleted
        /// recursively in Dispose.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("zipsiphon-").FullName;

        public void Dispose() => Directory.Delete(_root, true);

        private string MakeZip(string relativePath)
        {
            var path = Path.Combine(_root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            using var writer = new StreamWriter(zip.CreateEntry("inner.txt").Open());
            writer.Write("content");
            return path;
        }

        private static (MainWindow, MainWindowViewModel) OpenWindow(string rootFolder)
        {
            var window = new MainWindow();
            // The window is shown so its controls load; the cast assumes the window sets a
            // MainWindowViewModel as DataContext.
            window.Show();
            var viewModel = (MainWindowViewModel)window.DataContext!;
            viewModel.RootFolder = rootFolder;
            return (window, viewModel);
        }

        private static string RunExtraction(MainWindowViewModel viewModel)
        {
            // Only log text after this offset is inspected, so a rerun sees just its own output.
            var start = viewModel.LogText.Length;
            viewModel.ExtractCommand.Execute(null);
            var deadline = DateTime.Now.AddSeconds(30);
            string log;
            // Log updates arrive through the dispatcher, so jobs are pumped until a terminal
            // message appears or 30 seconds pass; on timeout the partial log is returned and the
            // assertions fail.
            while (!(log = viewModel.LogText.Substring(start)).Contains("Done.") && !log.Contains("does not exist") && DateTime.Now < deadline)
            {
                Dispatcher.UIThread.RunJobs();
            }
            return log;
        }

        [AvaloniaFact]
        public void Extraction_unpacks_every_readable_zip_beside_itself_and_a_rerun_overwrites()
        {
            var top = MakeZip("top.zip");
            var nested = MakeZip(Path.Combine("a", "b.zip"));
            // This folder has no permissions, so the search must skip it without aborting; this
            // overload is Unix-only.
            var locked = Directory.CreateDirectory(Path.Combine(_root, "locked"), UnixFileMode.None).FullName;
            var (_, viewModel) = OpenWindow(_root);

            var log = RunExtraction(viewModel);
            // Permissions are restored before any assertion so that Dispose can still delete the
            // folder if an assertion fails.
            File.SetUnixFileMode(locked, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            Assert.Equal("content", File.ReadAllText(Path.Combine(_root, "top", "inner.txt")));
            Assert.Equal("content", File.ReadAllText(Path.Combine(_root, "a", "b", "inner.txt")));
            Assert.True(File.Exists(top) && File.Exists(nested));
            Assert.Contains("Found 2 ZIP files.", log);
            // Log lines carry an [hh:mm:ss] prefix, and "Done." must be the last line.
            Assert.Matches(@"\[\d\d:\d\d:\d\d\] Done\.\s*$", log);

            // The second run extracts over existing output and must log no error.
            var rerun = RunExtraction(viewModel);
            Assert.DoesNotContain("Error with", rerun);
            Assert.EndsWith("Done." + Environment.NewLine, rerun);
        }

        [AvaloniaFact]
        public void Delete_option_removes_extracted_zips_but_keeps_a_corrupt_one()
        {
            var first = MakeZip("first.zip");
            var last = MakeZip("last.zip");
            var corrupt = Path.Combine(_root, "middle.zip");
            // A file with a .zip name but invalid content must fail alone, without stopping later
            // files or being deleted.
            File.WriteAllText(corrupt, "not a zip");
            var (_, viewModel) = OpenWindow(_root);
            viewModel.DeleteZips = true;

            var log = RunExtraction(viewModel);

            Assert.False(File.Exists(first) || File.Exists(last));
            Assert.True(File.Exists(Path.Combine(_root, "first", "inner.txt")));
            Assert.True(File.Exists(Path.Combine(_root, "last", "inner.txt")));
            Assert.True(File.Exists(corrupt));
            Assert.Contains($"Error with {corrupt}:", log);
            Assert.DoesNotContain($"Deleted: {corrupt}", log);
        }

        [AvaloniaFact]
        public void Missing_root_folder_is_logged_and_nothing_is_extracted()
        {
            var (_, viewModel) = OpenWindow(Path.Combine(_root, "missing"));

            var log = RunExtraction(viewModel);

            Assert.Contains("Root folder does not exist.", log);
            Assert.DoesNotContain("Searching", log);
        }

        [AvaloniaFact]
        public void Log_box_caret_follows_the_newest_line()
        {
            var (window, viewModel) = OpenWindow(_root);
            var logBox = window.FindControl<TextBox>("LogTextBox")!;

            RunExtraction(viewModel);
            // One more pump lets the caret update queued after the final log line take effect.
            Dispatcher.UIThread.RunJobs();

            Assert.False(string.IsNullOrEmpty(logBox.Text));
            Assert.Equal(logBox.Text!.Length, logBox.CaretIndex);
        }

        [AvaloniaFact]
        public void About_button_opens_the_about_window_over_the_main_window()
        {
            var (window, _) = OpenWindow(_root);
            // The button is found by its glyph, so changing its content breaks this lookup.
            var aboutButton = window.GetLogicalDescendants().OfType<Button>().Single(b => (string?)b.Content == "ⓘ");

            aboutButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            // The about window must be the only owned window, which proves it was opened with the
            // main window as owner.
            var about = Assert.IsType<AboutWindow>(Assert.Single(window.OwnedWindows));
            Assert.True(about.IsVisible);
        }
    }
}

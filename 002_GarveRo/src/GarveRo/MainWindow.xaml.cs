/*
 * Drives the launcher window. On construction it reads the server address from a local JSON
 * settings file, points the embedded WebView2 at the site and logs once the page's DOM has loaded.
 * The download button fetches a game archive over HTTP into gtasa_files, unpacks it into that
 * folder with per-entry progress in the same bar and label used for the download, then deletes the
 * archive. The start button runs server.exe with the loaded IP and port, so it depends on
 * LoadSetting having run. Log messages are appended to a text file beside the executable.
 */
using System;
using System.Windows;
using System.Net.Http;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Runtime.Intrinsics.Arm;
using System.Windows.Interop;
using System.Text.Json;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Reflection.PortableExecutable;
using Microsoft.Web.WebView2.Core;

namespace GarveRo
{
    public partial class MainWindow : Window
    {
        public static string URL_SETTING_JSON = "gtasa_files/new_launcher_setting.json";
        public static string URL_CHECK_GAMES = "gtasa_files/launcher_data.json";
        public static string URL_GAMES = "http://203.0.113.10:2331/client_files/gta_games.zip";
        public static string URL_SITE = "https://launcher-site.example/index.php";
        public static string URL_FORUM;
        public static string URL_DONATE = "https://launcher-site.example/index.php?donate";
        public static string URL_LK;
        public static string URL_INST;
        public static string URL_DS;
        public static string URL_YT;
        public static string URL_TG;
        public static string URL_TT;
        public static string URL_SUPPORT;
        public static string LINK_IMG_News1;
        public static string LINK_IMG_News2;
        public static string LINK_IMG_News3;
        /// <summary>
        /// Filled by LoadSetting and passed to server.exe by Start; until then the IP is null and
        /// the port is 0.
        /// </summary>
        public string SERVER_IP;
        public int SERVER_PORT;

        public async Task LoadSetting(string paths)
        {
            // Throws if the file is missing or holds invalid JSON, and property names must match
            // Settings exactly because default System.Text.Json options are case-sensitive.
            var settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(paths));
            this.SERVER_IP = settings.Ip;
            this.SERVER_PORT = settings.Port;
        }

        public MainWindow()
        {
            InitializeComponent();
            // Not awaited, so the constructor returns before the settings and web view are ready,
            // and exceptions from this async void method go to the dispatcher.
            InitComponent();
        }

        public async void InitComponent()
        {
            // The settings load runs to completion first because LoadSetting contains no await, so
            // SERVER_IP and SERVER_PORT are set before the web view starts.
            await LoadSetting(URL_SETTING_JSON);
            WebView.Source = new Uri(URL_SITE);
            // CoreWebView2 exists only after this await completes, which is why the
            // DOMContentLoaded handler is attached afterwards.
            await WebView.EnsureCoreWebView2Async();
            WebView.CoreWebView2.DOMContentLoaded += WebView_DOMContentLoaded;
        }

        private void WebView_DOMContentLoaded(object s, CoreWebView2DOMContentLoadedEventArgs e)
        {
            LogsWriter($"Сайт загружен: {WebView.Source}");
        }

        private void ButtonMinimize(object s, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private async void ButtonDownloadClick(object s, RoutedEventArgs e)
        {
            await StartDownloadGame();
        }

        private void ButtonClose(object s, RoutedEventArgs e)
        {
            Close();
        }

        private async void OpenDirectory(object s, RoutedEventArgs e) => await FindGamesFile();

        private async void ButtonStartClick(object s, RoutedEventArgs e) => await Start();

        private void MinimizeSwith(object s, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseSwith(object s, RoutedEventArgs e)
        {
            // Ends the whole process at once, unlike ButtonClose, which only closes this window.
            Environment.Exit(0);
        }

        public async Task FindGamesFile()
        {
            // The selection only decides whether to continue; the folder opened is always the
            // application base directory.
            string gtapath = this.ListGamesBox.SelectedItem?.ToString();

            if (gtapath != null)
            {
                string path = System.AppDomain.CurrentDomain.BaseDirectory;
                Process.Start("explorer.exe", path);
            }
            else
            {
                MessageBox.Show("Ошибка определения диска, откройте папку игры вручную", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static void LogsWriter(string text)
        {
            string logsfile = System.AppDomain.CurrentDomain.BaseDirectory + @"\\gtasa_files\logs.txt";
            File.AppendAllText(logsfile, text + "\n\n");
        }

        public async Task StartDownloadGame()
        {
            try
            {
                ButtonDownload.Content = "Скачивание...";
                // The downloaded archive is saved under this .txt name, and any copy left from an
                // earlier run is deleted first.
                string path = System.AppDomain.CurrentDomain.BaseDirectory + @"gtasa_files\launcher_games_path.txt";

                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                WebClient webclient = new WebClient();
                // Updates go through Dispatcher.Invoke so the bar and label are touched on the UI
                // thread, whichever thread raises the event.
                webclient.DownloadProgressChanged += (s, e) => Dispatcher.Invoke(() => { ProgressDownloading.Value = e.ProgressPercentage; LoadProgress.Content = $"{e.ProgressPercentage}%"; });
                webclient.DownloadFileCompleted += async (s, e) =>
                {
                    if (e.Error != null || e.Cancelled) // скачивание не удалось: архива нет или он неполный
                    {
                        MessageBox.Show("Что-то пошло не так:(И задумайтесь работает ли у вас интернет!", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                        LogsWriter($"Что пошло не так:\n {e.Error?.Message}");
                        ButtonDownload.Content = "скачать";
                        return;
                    }
                    // The target is the folder that holds the archive, found by removing the file
                    // name from its path.
                    await UnzipArchive(path, path.Replace("launcher_games_path.txt", "")); // распаковка игры
                    File.Delete(path); // удаление временного файла zip архива
                    ButtonDownload.Content = "скачать";
                };
                // Returns at once, and results and errors arrive in DownloadFileCompleted, so the
                // catch below sees only failures raised while starting the request.
                webclient.DownloadFileAsync(new Uri(URL_GAMES), path);
            }
            catch (Exception e)
            {
                MessageBox.Show("Что-то пошло не так:(И задумайтесь работает ли у вас интернет!", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                LogsWriter($"Что пошло не так:\n {e.Message}");
            }
        }

        public async Task UnzipArchive(string archiveFilePath, string outputDirectory, bool IsFileTtf = false)
        {
            int progressbarValue = 0;
            int extractedEntries = 0;

            this.ProgressDownloading.Value = progressbarValue;

            using ZipArchive zipArchive = ZipFile.Open(archiveFilePath, ZipArchiveMode.Read); // archiveFilePath ---> path
            foreach (var entry in zipArchive.Entries) // перебор элементов в архиве
            {
                // Integer percent of entries processed, counting skipped ones: with 4 entries it
                // reads 25, 50, 75, 100.
                this.ProgressDownloading.Value = progressbarValue = ++extractedEntries * 100 / zipArchive.Entries.Count;
                LoadProgress.Content = $"{progressbarValue}%";

                string entryPath = ResolveEntryPath(outputDirectory, entry.FullName);
                if (entryPath == null) // путь за пределами папки игры
                {
                    continue;
                }

                // Entries ending in a slash are directories and are only created; with IsFileTtf
                // true, no files are written and only the folder tree appears.
                if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith(@"\")) // если директория
                {
                    Directory.CreateDirectory(entryPath); // создание папки с именем директории
                }
                else if (IsFileTtf == false)
                {
                    // The parent folder is created first because an archive may list a file
                    // without its directory entry; ExtractToFile overwrites existing files.
                    Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                    entry.ExtractToFile(entryPath, true); // распаковка в данную директорию( в нашей папке мы создали папку с именем директории и распаковали в неё файлы)
                }
            }

            zipArchive.Dispose(); // обязательно
        }

        private static string ResolveEntryPath(string outputDirectory, string entryName)
        {
            // The trailing separator stops a sibling such as gtasa_files2 from passing the prefix
            // check for gtasa_files.
            string basePath = Path.GetFullPath(outputDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            // Example: base C:\Game\gtasa_files\ with entry ../x.dll resolves to C:\Game\x.dll,
            // which fails the check and returns null, so the entry is skipped.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        public async Task Start()
        {
            ButtonStart.Content = "запуск";
            // server.exe is resolved relative to the working directory, and the arguments take the
            // values set by LoadSetting.
            Process.Start("server.exe", $"-h {SERVER_IP} -p {SERVER_PORT}");
            this.WindowState = WindowState.Minimized;
        }
    }
}

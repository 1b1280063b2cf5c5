/*
 * Builds the launcher window, loads remote settings, checks and installs the game files, then
 * polls the server's player count. The constructor's async start first awaits LoadSetting, which
 * fetches settings JSON into the static links and the server fields and then awaits Start. Start
 * fills the MTA path box, sizes widgets, loads the news images and begins a polling loop. After
 * that, FindGamesFile compares the Games folder in the current directory against a remote name
 * list and SHA-256 list, and in state 2 downloads two zip archives and extracts them. LogsWriter
 * appends to the Logs box through the dispatcher, so every step, including background ones,
 * reports there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MTA_SDK;
using System.Text.Json;



namespace LORRELIN_GTA_Launcher
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Defaults shared by all instances; LoadSetting replaces every one except the first three
        /// with the values read from the settings JSON, including null for any key that file lacks.
        /// </summary>
        public static string URL_SETTING_JSON = "https://launcher.example/config/setting.json";
        public static string URL_CHECK_GAMES= "https://launcher.example/config/games_info.txt";
        public static string URL_GAMES = "https://launcher.example/config/games.txt";
        public static string URL_SITE = "https://server.example/";
        public static string URL_FORUM = "https://server.example/forum/";
        public static string URL_DONATE = "https://server.example/donate";
        public static string URL_LK = "https://account.server.example";
        public static string URL_INST = "https://www.instagram.com/sample_server/";
        public static string URL_DS = "https://discord.gg/sampleinvite";
        public static string URL_YT = "https://youtube.com/channel/SAMPLE_CHANNEL_ID";
        public static string URL_TG = "https://t.me/sample_server";
        public static string URL_TT = "https://www.tiktok.com/@sample_server";
        public static string URL_SUPPORT = "https://t.me/sample_server_support";
        public static string LINK_IMG_News1 = "https://launcher.example/images/news_1.jpg";
        public static string LINK_IMG_News2 = "https://launcher.example/images/news_2.jpg";
        public static string LINK_IMG_News3 = "https://launcher.example/images/news_3.jpg";

        // undefined connect server from setting json file!
        public string SERVER_IP = "undefined";
        /// <summary>
        /// Stays "undefined"/0 until LoadSetting runs; both are sent to the player-count query and
        /// to the game as launch arguments.
        /// </summary>
        public int SERVER_PORT = 0;

        public MainWindow()
        {
            // InitComponent is async void, so the constructor returns at its first await and the
            // rest continues later on the UI thread.
            InitComponent();
        }

        public async void InitComponent()
        {
            InitializeComponent();   
            // loading setting file
            // start loading etc.
            await LoadSetting("");
            // Must follow LoadSetting, because Start (awaited inside it) fills MTA_PATCH_TXT from
            // the saved path file, and FindGamesFile reads that box.
            await FindGamesFile();
        }

        /// <summary>
        /// JSON keys must match the Settings property names exactly, since the default serializer
        /// options are case-sensitive.
        /// </summary>
        public async Task LoadSetting(string paths)
        {
            using (var httpClient = new HttpClient())
            {
                var settingsJson = await httpClient.GetStringAsync(URL_SETTING_JSON);

                var settings = JsonSerializer.Deserialize<Settings>(settingsJson);

                URL_SITE = settings.LinkSite;
                URL_FORUM = settings.LinkForum;
                URL_DONATE = settings.LinkDonate;

                URL_LK = settings.LinkLk;

                URL_DS = settings.LinkDs;
                URL_INST = settings.LinkInst;
                URL_YT = settings.LinkYt;
                URL_TG = settings.LinkTg;
                URL_TT = settings.LinkTt;
                URL_SUPPORT = settings.LinkSup;

                LINK_IMG_News1 = settings.LinkImgNews1;
                LINK_IMG_News2 = settings.LinkImgNews2;
                LINK_IMG_News3 = settings.LinkImgNews3;

                SERVER_IP = settings.Ip;
                SERVER_PORT = settings.Port;

                // Awaited here, so widgets, images and the polling loop are set up before
                // LoadSetting returns.
                await Start();
            }
        }

        public async Task FindGamesFile()
        {
            // local
            string path_folder_launcher_files = Directory.GetCurrentDirectory(); // default

            // Holds bare file names, not paths, so they can be compared with the names in the
            // remote lists.
            List<string> localGamesNameList = new List<string>();

            // 0 - by default not need update;
            // 1 - is need update old games;
            // 2 - is new games need download;
            int stateLauncherFile = 0; 

            // default load setting path
            // find games
            Path_BTN.Text = path_folder_launcher_files;

            // show settings from json file
            Logs.Text = string.Empty;

            // Path_BTN.Text was just set to the current directory, so this points at the same
            // Games folder tested below.
            DirectoryInfo directoryInfo = new DirectoryInfo(Path_BTN.Text + "/Games");

            // find games on local path 
            if (Directory.Exists(path_folder_launcher_files + "/Games"))
            {
                LogsWriter($"[Global> Server directory finded...OK]");

                // Only the top level of Games is listed; files inside subfolders such as Games/MTA
                // are never added.
                foreach (var file in directoryInfo.GetFiles("*.*"))
                {
                    // The extension test is case-sensitive, so a file named "GAME.EXE" is not
                    // counted.
                    if ( file.Extension == ".exe" || file.Extension == ".ttf" )
                    localGamesNameList.Add(file.Name);
                }

                // Set to true when the MTA path box is empty or has no multitheftauto.exe under
                // it, which forces the download state even if every listed file exists.
                bool IsCheckLocalFile = false;

                // loading MTA game scipet
                if (MTA_PATCH_TXT.Text != String.Empty)
                {
                    // path to MTA SA game files
                    string mtaPath = MTA_PATCH_TXT.Text;
                    if (File.Exists(mtaPath + "/Games/MTA/multitheftauto.exe") && Directory.Exists(mtaPath + "/Games/MTA"))
                    {
                        LogsWriter($"[MTAia game state > + script MTA RolePlay - Launcher files...OK]");
                    }
                    else
                    {
                        IsCheckLocalFile = true;
                    }
                }
                else
                {
                    IsCheckLocalFile = true;
                }

                using (var httpClient = new HttpClient())
                {
                    // The list is one line of names split on ';'. For example,
                    // "GTA_LORRELIN_GAME.exe;PinkPaint.ttf" requires both files; names are not
                    // trimmed, so a trailing ';' yields an empty name that is never found locally.
                    var gamesInfo = await httpClient.GetStringAsync(URL_CHECK_GAMES); // get file with names
                    var gamesNames = gamesInfo.Split(';');

                    // games need create
                    List<string> gameNeedDownload = new List<string>();

                    for(int i = 0; i < gamesNames.Length; i++)
                    {
                        if (!localGamesNameList.Contains(gamesNames[i]))
                        {
                            gameNeedDownload.Add(gamesNames[i]);
                        }
                    }
                    // Any missing name or a failed MTA check chooses state 2, and the hash check
                    // is skipped entirely.
                    if (gameNeedDownload.Count > 0 || IsCheckLocalFile == true)
                    {
                        // [need download new games!]
                        LogsWriter("[Loader state: You have not all game files! Need files!]\n" + String.Join(Environment.NewLine, gameNeedDownload) + "\n");

                        stateLauncherFile = 2;
                    }
                    else
                    {
                        // [we have all game files!]
                        // [Loader state: We have all game files...OK]
                        // check hash at files game
                        LogsWriter("[Loader state: You have all needed game files...\n[Checking]\n");

                        // dicts for sha256 hash
                        Dictionary<string, string> hashListLocal = new Dictionary<string, string>();
                        Dictionary<string, string> hashListOnline = new Dictionary<string, string>();


                        var gamesHashList = await httpClient.GetStringAsync(URL_GAMES); // load data games state
                        // Each line is "name|hash"; the comparison below is exact string equality,
                        // so the hash must be lowercase hex with no trailing '\r' or spaces.
                        var onlineLines = gamesHashList.Split('\n');

                        // local -
                        // online + 
                        for (int i = 0; i < localGamesNameList.Count; i++)
                        {
                            // Takes the first line whose text before '|' equals the local name;
                            // later duplicates are ignored.
                            var onlineLine = onlineLines.FirstOrDefault(x => x.Split('|')[0] == localGamesNameList[i]);
                            // Local files absent from the hash list are neither hashed nor counted
                            // as outdated.
                            if (onlineLine == null) continue; // not a file from the online hash list
                            using (var sha256 = System.Security.Cryptography.SHA256.Create())
                            using (var gameFileStream = File.OpenRead(Path_BTN.Text + "/Games/" + localGamesNameList[i]))
                            {
                                // Lowercase hex of the SHA-256, 64 characters, matching the format
                                // expected in games.txt.
                                hashListLocal[localGamesNameList[i]] = Convert.ToHexString(sha256.ComputeHash(gameFileStream)).ToLowerInvariant();
                            }
                            hashListOnline[localGamesNameList[i]] = onlineLine.Split('|')[1];

                            LogsWriter($"[Local : {hashListLocal[localGamesNameList[i]]}]");
                            LogsWriter($"[Online: {hashListOnline[localGamesNameList[i]]}]");

                            if (hashListLocal[localGamesNameList[i]] != hashListOnline[localGamesNameList[i]])
                            {
                                LogsWriter($"[[Sha256 error!]...[{localGamesNameList[i]}]");
                                // A single mismatch is enough; later matching files never reset
                                // the state back to 0.
                                stateLauncherFile = 1;
                            }
                            else
                            {
                                LogsWriter($"[[Sha256 equals files]...[{localGamesNameList[i]}]");
                            }
                        }

                        if (stateLauncherFile == 1)
                        {
                            // [Need update old game files]
                            LogsWriter("[Loader state: Need update old game files!");
                        }
                        else
                        {
                            // [Game files is OK]
                            LogsWriter("[Loader state: Game files is OK]");
                        }
                    }
                }
            }
            else
            {
                // Without a Games folder no check is done and the full download path is taken.
                LogsWriter($"[Global> [Server directory not finded...FAIL]");
                LogsWriter($"[Need download Game]");

                stateLauncherFile = 2; // need download new games!
            }
           
            // Only state 2 performs downloads and extraction; state 0 leaves the files as they
            // are.
            switch(stateLauncherFile)
            {
                case 1:
                    {
                        // patch update
                        break;
                    }
                // The game archive is extracted without replacing existing files, then the font
                // archive; any extraction error is only logged.
                case 2:
                    {
                        // patch download new created games

                        // and files params
                        // file 1: GTA_LORRELIN_GAME.exe
                        // file 2: PinkPaint.ttf - if MTA RP exist

                        await StartDownloadGame(); // download files

                        // unzip if archive with download files
                        await UnzipArchive(
                            Directory.GetCurrentDirectory() + "/GTA_LORRELIN_GAME.zip",
                            Directory.GetCurrentDirectory() + "/Games/",
                            false
                            );


                        // The target is built from the current directory, not from MTA_PATCH_TXT.
                        // With a path set, fonts go to Games/MTA/MTA/resources/fonts/ and
                        // overwrite existing ones; otherwise they go to Games/ and existing files
                        // are kept.
                        if (MTA_PATCH_TXT.Text != String.Empty)
                        {

                            // add font file if we have folder MTA SA in game parh
                            await UnzipArchive(
                                Directory.GetCurrentDirectory() + "/MTA_RolePlayPinkFont.zip",
                                Directory.GetCurrentDirectory() + "/Games/MTA/MTA/resources/fonts/",
                                true
                                );
                        }
                        else
                        {
                            LogsWriter($"[Global [Find games] last download no MTA folder]");
                            LogsWriter($"[Gloabal [Find games] real path to MTA RP findet]]"); // else print path to file

                            await UnzipArchive(
                                Directory.GetCurrentDirectory() + "/MTA_RolePlayPinkFont.zip",
                                Directory.GetCurrentDirectory() + "/Games/",
                                false
                                );
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Reads both archives fully into memory and writes them beside the launcher; WriteAllBytes
        /// replaces zips left over from earlier runs.
        /// </summary>
        public async Task StartDownloadGame()
        {
            using var httpClient = new HttpClient();
            using var response = await httpClient.GetAsync("https://launcher.example/downloads/game.zip");

            // A non-success status on the game archive throws here, before either file is written.
            response.EnsureSuccessStatusCode();

            var bytes = await response.Content.ReadAsByteArrayAsync();
            var documentsPath = Directory.GetCurrentDirectory();

            File.WriteAllBytes(Path.Combine(documentsPath, "GTA_LORRELIN_GAME.zip"), bytes);

            using var response2 = await httpClient.GetAsync("https://launcher.example/downloads/fonts.zip");

            var bytes2 = await response2.Content.ReadAsByteArrayAsync();
            File.WriteAllBytes(Path.Combine(documentsPath, "MTA_RolePlayPinkFont.zip"), bytes2);

            LogsWriter($"[Global [Autoloader]: Game and Fonts download completed]");
        }

        /// <summary>
        /// IsFileTtf chooses the overwrite policy: true replaces files, false keeps files already
        /// on disk. Exceptions are caught and logged, never rethrown, so a missing zip does not
        /// stop the caller.
        /// </summary>
        public async Task UnzipArchive(string archiveFilePath, string outputDirectory, bool IsFileTtf) // true - if ttf false - if exe
        {
            try
            {
                using (var archive = ZipFile.OpenRead(archiveFilePath))
                {
                    LogsWriter($"[Global [Unzip Archive] archive opened]");

                    // The trailing separator keeps the prefix test below from matching a sibling
                    // such as "Games2".
                    var outputRoot = Path.GetFullPath(outputDirectory);
                    if (!outputRoot.EndsWith(Path.DirectorySeparatorChar))
                    {
                        outputRoot += Path.DirectorySeparatorChar;
                    }

                    foreach (var entry in archive.Entries)
                    {
                        var extractedFileName = Path.GetFullPath(Path.Combine(outputRoot, entry.FullName));

                        // Entries that resolve outside the root are dropped. For example, with
                        // root "C:\L\Games\" the entry "../x.exe" resolves to "C:\L\x.exe" and is
                        // skipped.
                        if (!extractedFileName.StartsWith(outputRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            LogsWriter($"[Global [Unzip Archive] Skipped entry outside output folder: {entry.FullName}]");
                            continue;
                        }

                        // Creates the parent folder for files; for a "sub/" entry the full path
                        // ends in a separator, so this creates "sub" itself before the next check
                        // skips the entry.
                        Directory.CreateDirectory(Path.GetDirectoryName(extractedFileName)!);
                        if (entry.FullName.EndsWith("/")) continue; // directory entry: folder created

                        if (IsFileTtf)
                        {
                            entry.ExtractToFile(extractedFileName, overwrite: true);
                        }
                        else if (!File.Exists(extractedFileName)) // keep game files that are already there
                        {
                            entry.ExtractToFile(extractedFileName, overwrite: false);
                        }
                       
                        // Logged even when an existing file was kept and nothing was written.
                        LogsWriter($"[Global [Unzip Archive] Extracted: {entry.FullName}]");
                    }
                    LogsWriter($"[Global [Unzip Archive] Extracted completed]");
                }
            }
            catch (Exception e)
            {
                // Errors are told apart only by message text; a message containing "overwrite"
                // gets the short log line.
                if (e.Message.Contains("overwrite"))
                {
                    LogsWriter($"[Global [Unzip Archive exception! File exist!] Checking state]");
                }
                else
                {
                    LogsWriter($"[Global [Unzip Archive exception! {e.Message}]");
                }
            }
        }

        /// <summary>
        /// Path_BTN.Text is first assigned in FindGamesFile, which runs after this method, so here
        /// it still holds its initial value.
        /// </summary>
        public async Task Start()
        {
            // update all widgets on launcher
            // and timer plasment

            if (File.Exists(Path_BTN.Text + "/MTA_SA_PATH_INFO.txt"))
            {
                Stream pathInfoFile = File.Open(Path_BTN.Text + "/MTA_SA_PATH_INFO.txt", FileMode.Open);
                // The reader owns the stream and closes it when disposed.
                using var reader = new StreamReader(pathInfoFile);
                {
                    string path_mta_sa = await reader.ReadToEndAsync();

                    // The stored text, including any trailing newline, is appended to
                    // Path_BTN.Text by plain concatenation; MTA_PATCH_TXT changes only when that
                    // folder exists.
                    if (Directory.Exists(Path_BTN.Text + path_mta_sa + "/Games/MTA/MTA"))
                    {
                        MTA_PATCH_TXT.Text = path_mta_sa;
                    }
                }
            }

            var window = Application.Current.MainWindow;
            window.Top = 100;
            window.Left = 300;
            window.Width = 1000;
            window.Height = 620;

            Play_BTN.Width = 90;
            Play_BTN.Height = 30;

            Minimize_Btn.Width = 30;
            Minimize_Btn.Height = 30;

            Close_BTN.Width = 30;
            Close_BTN.Height = 30;

            Site_Btn.Width = 100;
            Site_Btn.Height = 40;

            Forum_Btn.Width = 100;
            Forum_Btn.Height = 40;

            Donate_BTn.Width = 100;
            Donate_BTn.Height = 40;

            Lk_Btn.Width = 100;
            Lk_Btn.Height = 40;


            Detailed_INFO_IMG1.Width = 950;
            Detailed_INFO_IMG1.Height = 350;

            Detailed_INFO_IMG2.Width = 950;
            Detailed_INFO_IMG2.Height = 350;

            Detailed_INFO_IMG3.Width = 950;
            Detailed_INFO_IMG3.Height = 330;
         

            // Each image is requested from its URL, which LoadSetting has replaced by this point.
            Detailed_INFO_IMG1.Source = new BitmapImage(new Uri(LINK_IMG_News1));
            Detailed_INFO_IMG2.Source = new BitmapImage(new Uri(LINK_IMG_News2));
            Detailed_INFO_IMG3.Source = new BitmapImage(new Uri(LINK_IMG_News3));

            // timer: refresh player count on server
            int timerRefreshOnlineSec = 5;
            // The delegate is async, so DoWork returns at its first await and the loop continues
            // on thread-pool continuations. Each pass waits 5 seconds after its request finishes,
            // so the period is request time plus 5 seconds.
            BackgroundWorker backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.DoWork += async delegate (object? s, DoWorkEventArgs args)
            {
                while (true)
                {
                    try
                    {
                        using (HttpClient client = new HttpClient())
                        {
                            var content = await client.GetStringAsync($"https://api.cherrymta.com/Client/Cherries?IP={SERVER_IP}&Port={SERVER_PORT}");
                            using var responseDocument = JsonDocument.Parse(content);
                            // The count is the length of the "Players" array. If the key is
                            // missing or not an array it is null, and the text reads "•Онлайн:
                            // игроков".
                            int? playersCount = responseDocument.RootElement.TryGetProperty("Players", out var players) && players.ValueKind == JsonValueKind.Array ? players.GetArrayLength() : null;

                            // The loop is not on the UI thread, so both labels are set through the
                            // dispatcher.
                            Dispatcher.Invoke(() =>
                            {
                                OnlineServer_Txt.Text = $"•Онлайн: {playersCount} игроков";

                                OBSERVER_ONLINE_TXT.Text = $"•Онлайн: {playersCount} игроков";
                            });

                            LogsWriter($"[Launcher observer online]: {playersCount}");
                        }
                    }
                    catch (Exception e)
                    {
                        // Network or parse failures are logged, and the loop keeps running.
                        LogsWriter($"[Launcher observer online]: {e.Message}");
                    }
                    await Task.Delay(timerRefreshOnlineSec * 1000);
                }
            };


            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// Shell execution opens the URL with the system's default handler.
        /// </summary>
        private static void OpenLink(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

        private void Site_Btn_Click(object s, RoutedEventArgs e) => OpenLink(URL_SITE);

        private void Forum_Btn_Click(object s, RoutedEventArgs e) => OpenLink(URL_FORUM);

        private void Donate_BTn_Click(object s, RoutedEventArgs e) => OpenLink(URL_DONATE);

        private void Lk_Btn_Click(object s, RoutedEventArgs e) => OpenLink(URL_LK);

        private void Minimize_Btn_Click(object s, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Close_BTN_Click(object s, RoutedEventArgs e)
        {
            Close();
        }

        private void Play_BTN_Click(object s, RoutedEventArgs e)
        {
            // Runs the game from Path_BTN.Text/Games with "-h <ip> -p <port>"; before settings
            // load, that is "-h undefined -p 0".
            Process.Start(Path_BTN.Text + "/Games/GTA_LORRELIN_GAME.exe", $"-h {SERVER_IP} -p {SERVER_PORT}");
            WindowState = WindowState.Minimized;
        }

        public static void LogsWriter(string text)
        {
            // Assumes the application's main window is a MainWindow; Invoke is synchronous, so
            // lines from different threads keep their call order.
            Application.Current.Dispatcher.Invoke(() =>
                ((MainWindow)Application.Current.MainWindow).Logs.Text += ($"{text}\n"));
        }
    }
}

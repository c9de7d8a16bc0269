/*
 * Handles the home banner cache, the periodic server status line, the client file sync, the
 * launcher self-update check, an embedded WebView2 pane, and the login and saved-credential
 * handlers of the main window. Client sync fetches a JSON file list and validates each entry's
 * name, SHA-256 hash and URL. It then maps each name under localDirectory and downloads any file
 * that is missing or has a mismatched hash, checking the hash again afterwards. Every update URL
 * first goes through NormalizeTrustedUpdateUrl, which moves plain HTTP on the update host to HTTPS
 * and then checks the scheme, host and path. The three login buttons share LoginLauncherAccount
 * and copy their status text to each login surface, while navigation switches the visibility of
 * the home, account, watch and web grids.
 */
using CalvoTia.Methods;
using CalvoTia.Models;
using System;
using System.Buffers;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using System.Runtime.Versioning;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.PixelFormats;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Windows.Media.Effects;
using System.Windows.Interop;


namespace CalvoTia
{
// ============================
// 🎮 MainWindow — Launcher Unificado TorteLix
// ============================
public partial class MainWindow : System.Windows.Window
{


// =========================================================
// 📜 BANNER DE NOTÍCIAS DE ATUALIZAÇÃO
// =========================================================
private async Task<string> GetHomeBannerImagePathAsync(string imageUrl)
{
    // The absolute Uri constructor throws on relative or malformed input. A file URI returns its
    // local path unchanged; any other URL must pass NormalizeTrustedUpdateUrl, which throws unless
    // it is HTTPS on the update host under an allowed prefix, so nothing else is downloaded or
    // cached.
    var uri = new Uri(imageUrl, UriKind.Absolute);

    // Se por algum motivo vier um caminho local, mantém compatibilidade.
    if (uri.IsFile)
        return uri.LocalPath;

    // O banner deve vir exclusivamente do update remoto.
    string trustedUrl = NormalizeTrustedUpdateUrl(imageUrl);

    // The banner cache lives under LocalApplicationData; CreateDirectory does nothing when the
    // folder already exists.
    string cacheDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "CalvoTia",
        "BannerCache");

    Directory.CreateDirectory(cacheDir);

    // Nome estável pela URL. Isso evita baixar toda vez.
    string extension = Path.GetExtension(uri.AbsolutePath);
    // The extension comes from the URL path without the query, so a path ending in banner.jpg?v=2
    // yields ".jpg"; a path with no extension falls back to ".png".
    if (string.IsNullOrWhiteSpace(extension))
        extension = ".png";

    // The name is the 64-character uppercase hex SHA-256 of the normalized URL. Because hashing
    // happens after normalization, the HTTP and HTTPS forms of the same address share one cached
    // file.
    string fileName = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(trustedUrl))) + extension;
    string cachePath = Path.Combine(cacheDir, fileName);

    // A cached file under 1024 bytes is treated as incomplete and fetched again. Otherwise the
    // file is reused for as long as the URL stays the same, and is never refreshed.
    if (!File.Exists(cachePath) || new FileInfo(cachePath).Length < 1024)
    {
        // GetByteArrayAsync throws on a non-success status, so no file is written in that case.
        byte[] bytes = await UpdateHttpClient.GetByteArrayAsync(trustedUrl);
        // Writing to a .tmp file first means a failed write never leaves partial bytes under the
        // final name. File.Move does not overwrite by default, which is why any old file is
        // deleted before the move.
        string tempPath = cachePath + ".tmp";
        await File.WriteAllBytesAsync(tempPath, bytes);
        if (File.Exists(cachePath))
            File.Delete(cachePath);
        File.Move(tempPath, cachePath);
        Log($"Home banner baixado: {trustedUrl} -> {cachePath}");
    }

    return cachePath;
}

/// <summary>
/// The marker file sits under LocalApplicationData\TorteLix and holds the last version whose banner
/// was shown.
/// </summary>
private string GetBannerSeenFile()
{
    string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TorteLix");
    Directory.CreateDirectory(dir);
    return Path.Combine(dir, "launcher_banner_seen.txt");
}

/// <summary>
/// The stored text is trimmed and compared without case, so " 1.2 " matches "1.2". Any read error
/// returns false, which means the banner is shown again rather than failing.
/// </summary>
private bool BannerJaFoiVisto(string version)
{
    try
    {
        string file = GetBannerSeenFile();
        return File.Exists(file) && File.ReadAllText(file).Trim().Equals(version, StringComparison.OrdinalIgnoreCase);
    }
    catch
    {
        return false;
    }
}

private void SalvarBannerVisto(string version)
{
    // The marker is overwritten with the new version, and write errors are ignored.
    try { File.WriteAllText(GetBannerSeenFile(), version); } catch { }
}

// =========================================================
// 📡 STATUS DO SERVIDOR
// =========================================================
private void IniciarTimerStatus()
{
    // The status is refreshed once right away and then every 30 seconds; DispatcherTimer raises
    // Tick on the UI thread.
    AtualizarStatusServidor();
    serverStatusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
    serverStatusTimer.Tick += (s, e) => AtualizarStatusServidor();
    serverStatusTimer.Start();
}

/// <summary>
/// Async void, so callers do not wait for it. The ping runs on the thread pool to keep the UI
/// responsive, and the code after each await resumes on the UI thread, which lets ApplyServerStatus
/// touch controls.
/// </summary>
private async void AtualizarStatusServidor()
{
    bool online = await Task.Run(() =>
        PingStatusServer.CheckServerPing(serverIp, port));

    // The player count is requested only after a successful ping. If the API call fails, the error
    // is logged and the count stays null, so the server still shows as online with "--" players.
    int? playersOnline = null;
    if (online)
    {
        try
        {
            var serverStatus = await LauncherApiGet<LauncherServerStatusResponse>("server/status");
            // A negative count from the API is clamped to 0.
            if (serverStatus?.Ok == true)
                playersOnline = Math.Max(0, serverStatus.PlayersOnline);
        }
        catch (Exception ex)
        {
            Log($"AtualizarStatusServidor contagem online erro: {ex.Message}");
        }
    }

    ApplyServerStatus(online, playersOnline);
}

private void ApplyServerStatus(bool online, int? playersOnline)
{
    serverOnlineState = online;
    // An offline state always clears the count, whatever value was passed in.
    playersOnlineState = online ? playersOnline : null;

    if (online)
    {
        labelStatusServidor.Text = T("status.online");
        labelStatusServidor.Foreground = new SolidColorBrush(Color.FromRgb(107, 224, 160));
        ellipseStatusDot.Fill = new SolidColorBrush(Color.FromRgb(107, 224, 160));
        labelPlayersOnline.Foreground = new SolidColorBrush(Color.FromRgb(168, 235, 196));
    }
    else
    {
        labelStatusServidor.Text = T("status.offline");
        labelStatusServidor.Foreground = new SolidColorBrush(Color.FromRgb(217, 72, 59));
        ellipseStatusDot.Fill = new SolidColorBrush(Color.FromRgb(217, 72, 59));
        labelPlayersOnline.Foreground = new SolidColorBrush(Color.FromRgb(179, 165, 140));
    }

    // "N0" groups digits by the current culture, so 1234 becomes "1,234" in en-US; a missing count
    // shows "--".
    labelPlayersOnline.Text = string.Format(T("status.playersOnline"), playersOnlineState.HasValue ? playersOnlineState.Value.ToString("N0") : "--");
}


// =========================================================
// 🎯 BARRA DE TÍTULO CUSTOMIZADA
// =========================================================
private void TitleBar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
{
    // Only the left button starts a drag. DragMove throws if that button is no longer pressed, and
    // the exception is swallowed.
    if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
    {
        try { DragMove(); } catch { }
    }
}

// =========================================================
// 🔄 ATUALIZAÇÃO OTA DO CLIENTE
// =========================================================
private async Task StartSync()
{
    // The last argument is false while the check runs and true in the ready and error states.
    SetUpdateState("update.checkingFiles", 0, "", "", false);

    try
    {
        var files = await GetServerFileList();
        // A null or empty list counts as up to date and goes straight to the ready state.
        if (files == null || files.Length == 0)
        {
            FinalizarUpdate();
            return;
        }

        serverFilesCache = files;

        foreach (var file in serverFilesCache)
        {
            // Each entry is validated again right before use; this call also rewrites file.Url to
            // its normalized form.
            ValidateServerFile(file);

            // Throws if the name would resolve outside localDirectory, which aborts the whole
            // sync.
            string localPath = GetSafeUpdateLocalPath(file.Name);
            string dir = Path.GetDirectoryName(localPath);

            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // Short-circuit evaluation means the hash is computed only for files that already
            // exist.
            if (!File.Exists(localPath) || !IsFileUpToDate(localPath, file.Hash))
            {
                labelAtualizacao.Text = T("update.downloading") + $" {file.Name}";
                // The download overwrites the target in place, because DownloadFileRobust opens it
                // with FileMode.Create.
                await DownloadFileRobust(file.Url, localPath);

                // The hash is checked again after the download. On a mismatch the file is deleted
                // and the exception stops the loop, so any files after it are not processed in
                // this run.
                if (!IsFileUpToDate(localPath, file.Hash))
                {
                    try { File.Delete(localPath); } catch { }
                    throw new InvalidDataException($"Arquivo baixado falhou na validacao de integridade: {file.Name}");
                }
            }
        }

        FinalizarUpdate();
    }
    catch (Exception ex)
    {
        SetUpdateState("update.error", null, "", "", true);
        System.Windows.MessageBox.Show("Erro durante atualização: " + ex.Message);
        Log($"StartSync erro: {ex.Message}");
    }
}

private void FinalizarUpdate()
{
    updateCompleto = true;
    // updateCompleto is set before the UI switches to the ready state.
    SetUpdateState("update.ready", 100, "update.validated", "update.readyDetail", true);
}

private async Task<ServerFile[]> GetServerFileList()
{
    // Invalid JSON throws JsonException. A literal JSON null deserializes to null and is replaced
    // by an empty array, while a null element inside the array makes ValidateServerFile throw.
    string json = await GetStringWithRetry(serverUrl);
    var files = System.Text.Json.JsonSerializer.Deserialize<ServerFile[]>(json) ?? Array.Empty<ServerFile>();

    foreach (var file in files)
        ValidateServerFile(file);

    return files;
}

private bool IsFileUpToDate(string filePath, string serverHash)
{
    // A malformed server hash makes the file count as stale rather than throwing here.
    if (!IsValidSha256(serverHash))
        return false;

    using var sha = System.Security.Cryptography.SHA256.Create();
    using var stream = File.OpenRead(filePath);
    // BitConverter.ToString yields uppercase pairs such as "AB-CD"; removing the dashes gives 64
    // hex characters, and the comparison ignores case so a lowercase server hash still matches.
    string local = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
    return local.Equals(serverHash, StringComparison.OrdinalIgnoreCase);
}

private static void EnsureTrustedUpdateUrl(string url)
{
    // The checks run in order: absolute URL, HTTPS scheme, exact host match, an allowed path
    // prefix, and no ".." anywhere in the path. The first failure throws.
    if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        throw new InvalidOperationException("URL de atualização inválida.");

    if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        throw new InvalidOperationException("Atualizacao bloqueada: somente HTTPS e permitido.");

    // The host must equal UpdateHost exactly, so subdomains of it are rejected.
    if (!string.Equals(uri.Host, UpdateHost, StringComparison.OrdinalIgnoreCase))
        throw new InvalidOperationException("Atualização bloqueada: domínio não autorizado.");

    // Backslashes are turned into forward slashes before the prefix test, so both separator styles
    // are compared the same way.
    string path = uri.AbsolutePath.Replace('\\', '/');
    if (!AllowedUpdatePrefixes.Any(prefix => path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) ||
        path.Contains("..", StringComparison.Ordinal))
    {
        throw new InvalidOperationException("Atualização bloqueada: caminho remoto não autorizado.");
    }
}


private static string NormalizeTrustedUpdateUrl(string url)
{
    if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        throw new InvalidOperationException("URL de atualização inválida.");

    // Only plain HTTP on exactly UpdateHost is upgraded. Port -1 drops any explicit port, so a URL
    // on port 80 becomes HTTPS on the default port. Other schemes and hosts pass through unchanged
    // and are then rejected by EnsureTrustedUpdateUrl unless they already qualify.
    if (string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(uri.Host, UpdateHost, StringComparison.OrdinalIgnoreCase))
    {
        url = new UriBuilder(uri)
        {
            Scheme = Uri.UriSchemeHttps,
            Port = -1
        }.Uri.ToString();
    }

    EnsureTrustedUpdateUrl(url);
    return url;
}

/// <summary>
/// Besides checking the entry, this rewrites file.Url in place, so later code sees the HTTPS form.
/// </summary>
private void ValidateServerFile(ServerFile file)
{
    if (file == null)
        throw new InvalidDataException("Entrada de update invalida.");

    if (string.IsNullOrWhiteSpace(file.Name))
        throw new InvalidDataException("Arquivo de update sem nome.");

    if (!IsValidRelativeUpdatePath(file.Name))
        throw new InvalidDataException("Caminho de update bloqueado: " + file.Name);

    if (!IsValidSha256(file.Hash))
        throw new InvalidDataException("Hash de update invalido: " + file.Name);

    file.Url = NormalizeTrustedUpdateUrl(file.Url);
    Uri uri = new Uri(file.Url);
    // Unescaping lets %20 in the URL match a space in the name. For example, a URL path of
    // /updates/Data/Item.bmd reduces to "Data/Item.bmd" and matches a name of "Data\Item.bmd".
    string urlRelative = Uri.UnescapeDataString(uri.AbsolutePath).Replace('\\', '/').TrimStart('/');
    const string updatesPrefix = "updates/";
    // One leading "updates/" is removed, without regard to case; the remaining path must equal the
    // normalized name.
    if (urlRelative.StartsWith(updatesPrefix, StringComparison.OrdinalIgnoreCase))
        urlRelative = urlRelative.Substring(updatesPrefix.Length);
    string expected = file.Name.Replace('\\', '/').TrimStart('/');
    if (!string.Equals(urlRelative, expected, StringComparison.OrdinalIgnoreCase))
        throw new InvalidDataException("URL não corresponde ao arquivo informado: " + file.Name);
}

private string GetSafeUpdateLocalPath(string relativePath)
{
    // Both separator styles become the platform separator before combining. GetFullPath then
    // resolves "." and ".." segments, so the prefix test below sees the real target path.
    string normalized = relativePath.Replace('/', Path.DirectorySeparatorChar)
                                    .Replace('\\', Path.DirectorySeparatorChar);
    string combined = Path.GetFullPath(Path.Combine(localDirectory, normalized));
    string rootFull = Path.GetFullPath(localDirectory);

    // The root gets a trailing separator so that a sibling folder cannot pass the prefix test; for
    // example, C:\Game2\x does not start with C:\Game\.
    if (!rootFull.EndsWith(Path.DirectorySeparatorChar))
        rootFull += Path.DirectorySeparatorChar;

    if (!combined.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase))
        throw new InvalidDataException("Caminho de update fora da pasta do jogo: " + relativePath);

    return combined;
}

private static bool IsValidRelativeUpdatePath(string path)
{
    if (string.IsNullOrWhiteSpace(path))
        return false;

    string p = path.Replace('\\', '/');
    // Rejects a leading slash, "..", any colon (as in drive letters like "C:"), and empty segments
    // such as "a//b" or a trailing "/".
    if (p.StartsWith("/", StringComparison.Ordinal) ||
        p.Contains("..", StringComparison.Ordinal) ||
        p.Contains(':', StringComparison.Ordinal) ||
        p.Split('/').Any(part => string.IsNullOrWhiteSpace(part)))
        return false;

    return p.IndexOfAny(Path.GetInvalidPathChars()) < 0;
}

/// <summary>
/// Accepts exactly 64 hex digits of either case, which is the text form of a 32-byte digest.
/// </summary>
private static bool IsValidSha256(string hash)
{
    if (string.IsNullOrWhiteSpace(hash) || hash.Length != 64)
        return false;

    return hash.All(c =>
        (c >= '0' && c <= '9') ||
        (c >= 'a' && c <= 'f') ||
        (c >= 'A' && c <= 'F'));
}

private async Task DownloadFileRobust(string fileUrl, string destinationPath)
{
    // A non-success status throws HttpRequestException before any file is created.
    using var response = await GetHeadersWithRetry(fileUrl);
    response.EnsureSuccessStatusCode();

    // Without a Content-Length header the total is -1, so progress stays at 0 and only the
    // downloaded byte count is shown.
    long totalBytes = response.Content.Headers.ContentLength ?? -1L;
    using var contentStream = await response.Content.ReadAsStreamAsync();
    // FileMode.Create truncates any existing file, and FileShare.None blocks other access while
    // the download is written.
    using var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None);

    // The data is copied in 8 KB chunks, and the progress display is updated after every chunk.
    byte[] buffer = new byte[8192];
    long totalRead = 0;
    int read;
    var stopwatch = System.Diagnostics.Stopwatch.StartNew();

    while ((read = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
    {
        await fileStream.WriteAsync(buffer, 0, read);
        totalRead += read;

        // For example, 4 MB read out of 16 MB gives 25.
        double progress = totalBytes > 0 ? ((double)totalRead / totalBytes) * 100 : 0;
        progressBar.Value = progress;

        // Speed is the average since the download began. For example, 2,097,152 bytes in 2 s gives
        // exactly 1,048,576 B/s; that is not above the threshold, so it shows "1024.00 KB/s".
        double speed = totalRead / stopwatch.Elapsed.TotalSeconds;
        string speedText = speed > 1024 * 1024
            ? $"{speed / 1024 / 1024:F2} MB/s"
            : $"{speed / 1024:F2} KB/s";

        string remainingText = T("update.calculating");
        if (totalBytes > 0 && speed > 0)
        {
            // Time left is the remaining bytes divided by the average speed; the mm\:ss format
            // shows minutes and seconds only.
            var remaining = TimeSpan.FromSeconds((totalBytes - totalRead) / speed);
            remainingText = remaining.ToString(@"mm\:ss");
        }

        // Dispatcher.Invoke runs the label update on the UI thread and waits for it to finish.
        Dispatcher.Invoke(() =>
        {
            labelDownloadInfo.Text = totalBytes > 0
                ? $"{FormatBytes(totalRead)} / {FormatBytes(totalBytes)} ({progress:F1}%)"
                : $"{FormatBytes(totalRead)}";
            labelDownloadSpeed.Text = $"{T("update.speed")} {speedText} | {T("update.remaining")} {remainingText}";
        });
    }
}

/// <summary>
/// Uses binary steps of 1024 bytes, so 1536 becomes "1.50 KB" and 1023 becomes "1023 B". The
/// decimal separator follows the current culture.
/// </summary>
private string FormatBytes(long bytes)
{
    if (bytes >= 1024L * 1024 * 1024)
        return $"{bytes / 1024.0 / 1024 / 1024:F2} GB";
    if (bytes >= 1024L * 1024)
        return $"{bytes / 1024.0 / 1024:F2} MB";
    if (bytes >= 1024L)
        return $"{bytes / 1024.0:F2} KB";
    return $"{bytes} B";
}

// =========================================================
// 🚀 AUTO-UPDATE DO LAUNCHER
// =========================================================
private async Task<bool> CheckLauncherUpdate()
{
    try
    {
        string latestVersion = (await GetStringWithRetry(launcherVersionUrl)).Trim();
        string current = (FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName).FileVersion ?? "0.0.0.0").Trim();

        if (!latestVersion.Equals(current, StringComparison.OrdinalIgnoreCase))
{
    SetUpdateState("update.launcherFound", 0, "", "update.launcherRestart", false);
    // The dialog asks first; closing it keeps this run on the current launcher and the client
    // sync goes on.
    var updateDialog = new UpdateDialog(currentLauncherLanguage) { Owner = this };
    // ShowDialog returns bool?, and anything other than true counts as declined.
    if (updateDialog.ShowDialog() != true)
        return false;

            string updaterPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TorteLixUpdater.exe");
            if (!File.Exists(updaterPath))
            {
                SetUpdateState("update.error", null, "", "", true);
                System.Windows.MessageBox.Show("TorteLixUpdater.exe não encontrado.");
                // Returns true with the error state shown when the updater executable is not
                // beside the launcher.
                return true;
            }

            // UseShellExecute starts the updater as its own process, with launcherDownloadUrl as
            // its whole argument string.
            var psi = new ProcessStartInfo
            {
                FileName = updaterPath,
                Arguments = launcherDownloadUrl,
                UseShellExecute = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            Process.Start(psi);
            // Environment.Exit ends this process right after the updater starts, so the return
            // after it is not reached.
            System.Environment.Exit(0);
            return true;
        }

        return false;
    }
    catch (Exception ex)
    {
        Log($"Erro ao verificar versão launcher: {ex.Message}");
        return false;
    }
}

// =========================================================
// 🌐 WEBVIEW2 (HTML EVENTO)
// =========================================================
private async Task InicializarWebView()
{
    // The flag is set only after initialization succeeds, so a failed attempt is retried on the
    // next call.
    if (webViewIniciado)
        return;

    try
    {
        string userData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CalvoTia",
            "WebView2");

        Directory.CreateDirectory(userData);

        // A null browser folder means the installed WebView2 runtime is used, with its profile
        // stored in the CalvoTia\WebView2 folder.
        var env = await CoreWebView2Environment.CreateAsync(
            browserExecutableFolder: null,
            userDataFolder: userData,
            options: null);

        await myWebBrowser.EnsureCoreWebView2Async(env);

        // Developer tools and zoom controls are turned off for the embedded pages.
        myWebBrowser.CoreWebView2.Settings.AreDevToolsEnabled = false;
        myWebBrowser.CoreWebView2.Settings.IsZoomControlEnabled = false;

        webViewIniciado = true;
    }
    catch (Exception ex)
    {
        Log($"WebView init erro: {ex.Message}");
    }
}

/// <summary>
/// Async void. Navigation falls back in order: Navigate when the core is ready, setting Source when
/// only the control exists, and the system browser when there is no control or a call throws. In
/// the fallback cases the visible grid does not change.
/// </summary>
private async void AbrirNoWebView(string url, string titulo)
{
    if (!webViewIniciado)
        await InicializarWebView();

    try
    {
        if (myWebBrowser?.CoreWebView2 != null)
        {
            myWebBrowser.CoreWebView2.Navigate(url);
        }
        else if (myWebBrowser != null)
        {
            myWebBrowser.Source = new Uri(url);
        }
        else
        {
            AbrirNoNavegador(url);
            return;
        }
    }
    catch
    {
        AbrirNoNavegador(url);
        return;
    }

    // This runs only after navigation was requested inside the control; it shows the upper-cased
    // title and switches to the web grid.
    lblWebTitle.Text = titulo.ToUpperInvariant();
    gridHome.Visibility = System.Windows.Visibility.Collapsed;
    gridAccount.Visibility = System.Windows.Visibility.Collapsed;
    gridWatchAccounts.Visibility = System.Windows.Visibility.Collapsed;
    gridWeb.Visibility = System.Windows.Visibility.Visible;
}

private void BackToHome_Click(object sender, RoutedEventArgs e)
{
    ShowLauncherHome();
}

private void AbrirNoNavegador(string url)
{
    try
    {
        // UseShellExecute opens the URL with the system's default handler; failures are logged
        // only.
        Process.Start(new ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true
        });
    }
    catch (Exception ex)
    {
        Log($"AbrirNoNavegador erro: {ex.Message}");
    }
}

// =========================================================
// 🕹️ NAVEGAÇÃO
// =========================================================
private void Home_Click(object sender, RoutedEventArgs e)
{
    ShowLauncherHome();
}


// =========================================================
// 🎨 NAVEGAÇÃO + SEÇÃO DE NOTÍCIAS
// =========================================================
private void Noticias_Click(object sender, RoutedEventArgs e)
{
    MarkLatestNewsAsSeen();
    ShowLauncherHome();
    // Background priority delays BringIntoView until the newly shown home grid has been laid out,
    // so the section can be scrolled to.
    Dispatcher.BeginInvoke(new Action(() =>
    {
        sectionLatestNews.BringIntoView();
    }), DispatcherPriority.Background);
}

private async void ClassChangeNav_Click(object sender, RoutedEventArgs e)
{
    // The account page is opened and awaited first, so the title it scrolls to is already showing.
    await OpenAccountPageAsync(true);
    Dispatcher.BeginInvoke(new Action(() =>
    {
        lblClassChangeTitle.BringIntoView();
    }), DispatcherPriority.Background);
}

private void Ranking_Click(object sender, RoutedEventArgs e)
{
    AbrirNoWebView("https://www.game-portal.example/portal/rankings/master-level", "Ranking");
}

private void Loja_Click(object sender, RoutedEventArgs e)
{
    AbrirNoWebView("https://www.game-portal.example/portal/packages", "Loja / VIP");
}

private async void Conta_Click(object sender, RoutedEventArgs e)
{
    await OpenAccountPageAsync(true);
}

private void Tutoriais_Click(object sender, RoutedEventArgs e)
{
    AbrirNoWebView("https://www.game-portal.example/portal/videos", "Tutoriais");
}

private void Grimorio_Click(object sender, RoutedEventArgs e)
{
    string grimorioLocal = Path.Combine(
        AppDomain.CurrentDomain.BaseDirectory,
        "Data", "Custom", "Launcher", "Grimorio", "index.html");

    if (File.Exists(grimorioLocal))
    {
        AbrirNoWebView(new Uri(grimorioLocal).AbsoluteUri, T("nav.grimoire"));
    }
    else
    {
        AbrirNoWebView(GrimorioRemoteUrl, T("nav.grimoire"));
    }
}

private void Config_Click(object sender, RoutedEventArgs e)
{
    // Opens a modal dialog owned by this window, using the launcher's current language.
    var win = new Opcoes(currentLauncherLanguage)
    {
        Owner = this
    };
    win.ShowDialog();
}

private async void LauncherLogin_Click(object sender, RoutedEventArgs e)
{
    // The login is trimmed, but the password is used exactly as typed.
    string login = txtLauncherLogin.Text.Trim();
    string senha = txtLauncherPassword.Password;

    if (string.IsNullOrWhiteSpace(login) || string.IsNullOrWhiteSpace(senha))
    {
        SetLauncherLoginStatus("Informe login e senha.", false);
        SetAccountPageStatus("Informe login e senha.", false);
        return;
    }

    // The button stays disabled while the login runs, and finally turns it back on after success,
    // failure or an exception. Account data is refreshed only when the login returns true.
    btnLauncherLogin.IsEnabled = false;
    SetLauncherLoginStatus("Entrando...", false);
    SetAccountPageStatus("Entrando...", false);
    try
    {
        bool rememberLogin = chkRememberLauncherLogin.IsChecked == true;
        bool ok = await LoginLauncherAccount(login, senha, rememberLogin);
        if (ok)
            await RefreshAccountPageData(true);
    }
    catch (Exception ex)
    {
        Log($"LauncherLogin erro: {ex.Message}");
        SetLauncherLoginStatus("Falha ao conectar.", false);
        SetAccountPageStatus("Falha ao conectar.", false);
    }
    finally
    {
        btnLauncherLogin.IsEnabled = true;
    }
}

private async void HomeLogin_Click(object sender, RoutedEventArgs e)
{
    // Works like the launcher login but copies status text to three surfaces, and reads its own
    // remember checkbox.
    string login = txtHomeLogin.Text.Trim();
    string senha = txtHomePassword.Password;

    if (string.IsNullOrWhiteSpace(login) || string.IsNullOrWhiteSpace(senha))
    {
        SetHomeLoginStatus("Informe login e senha.", false);
        SetLauncherLoginStatus("Informe login e senha.", false);
        SetAccountPageStatus("Informe login e senha.", false);
        return;
    }

    btnHomeLogin.IsEnabled = false;
    SetHomeLoginStatus("Entrando...", false);
    SetLauncherLoginStatus("Entrando...", false);
    SetAccountPageStatus("Entrando...", false);
    try
    {
        bool rememberLogin = chkRememberHomeLogin.IsChecked == true;
        bool ok = await LoginLauncherAccount(login, senha, rememberLogin);
        if (ok)
            await RefreshAccountPageData(true);
    }
    catch (Exception ex)
    {
        Log($"HomeLogin erro: {ex.Message}");
        SetHomeLoginStatus("Falha ao conectar.", false);
        SetLauncherLoginStatus("Falha ao conectar.", false);
        SetAccountPageStatus("Falha ao conectar.", false);
    }
    finally
    {
        btnHomeLogin.IsEnabled = true;
    }
}

private async void StartupLogin_Click(object sender, RoutedEventArgs e)
{
    await TryStartupLoginAsync();
}

/// <summary>
/// Returns whether the login succeeded. Both the button and the credential slots are disabled while
/// it runs, so a slot click cannot start a second login at the same time.
/// </summary>
private async Task<bool> TryStartupLoginAsync()
{
    string login = txtStartupLogin.Text.Trim();
    string senha = txtStartupPassword.Password;

    if (string.IsNullOrWhiteSpace(login) || string.IsNullOrWhiteSpace(senha))
    {
        SetStartupLoginStatus("Informe login e senha.", false);
        SetHomeLoginStatus("Informe login e senha.", false);
        SetLauncherLoginStatus("Informe login e senha.", false);
        SetAccountPageStatus("Informe login e senha.", false);
        return false;
    }

    btnStartupLogin.IsEnabled = false;
    SetStartupCredentialSlotsEnabled(false);
    SetStartupLoginStatus("Entrando...", false);
    SetHomeLoginStatus("Entrando...", false);
    SetLauncherLoginStatus("Entrando...", false);
    SetAccountPageStatus("Entrando...", false);
    try
    {
        bool rememberLogin = chkRememberStartupLogin.IsChecked == true;
        bool ok = await LoginLauncherAccount(login, senha, rememberLogin);
        if (ok)
            await RefreshAccountPageData(true);
        return ok;
    }
    catch (Exception ex)
    {
        Log($"StartupLogin erro: {ex.Message}");
        SetStartupLoginStatus("Falha ao conectar.", false);
        SetHomeLoginStatus("Falha ao conectar.", false);
        SetLauncherLoginStatus("Falha ao conectar.", false);
        SetAccountPageStatus("Falha ao conectar.", false);
        return false;
    }
    finally
    {
        btnStartupLogin.IsEnabled = true;
        SetStartupCredentialSlotsEnabled(true);
    }
}

private void StartupCreateAccount_Click(object sender, RoutedEventArgs e)
{
    AbrirNoNavegador("https://www.game-portal.example/register");
}

private void StartupForgotPassword_Click(object sender, RoutedEventArgs e)
{
    AbrirNoNavegador("https://www.game-portal.example/portal/forgot-password");
}

/// <summary>
/// With both fields filled, the click saves them into the slot, replacing any old entry, and does
/// not log in. Otherwise it loads the stored slot and logs in with it, or asks for input if the
/// slot is empty.
/// </summary>
private async void StartupCredentialSlot_Click(object sender, RoutedEventArgs e)
{
    if (!TryGetStartupCredentialSlotIndex(sender, out int slotIndex))
        return;

    string login = txtStartupLogin.Text.Trim();
    string senha = txtStartupPassword.Password;
    var slots = LoadStartupCredentialSlots();

    if (!string.IsNullOrWhiteSpace(login) && !string.IsNullOrWhiteSpace(senha))
    {
        // Slot numbers 1 to 5 map to list positions 0 to 4.
        slots[slotIndex - 1] = new LauncherCredentialSlot
        {
            Login = login,
            Password = senha,
            SavedAt = DateTimeOffset.Now
        };
        SaveStartupCredentialSlots(slots);
        UpdateStartupCredentialSlotButtons(slots);
        SetStartupLoginStatus($"Login salvo no slot {slotIndex}.", true);
        return;
    }

    var slot = slots[slotIndex - 1];
    if (string.IsNullOrWhiteSpace(slot.Login) || string.IsNullOrWhiteSpace(slot.Password))
    {
        SetStartupLoginStatus($"Digite login e senha para salvar no slot {slotIndex}.", false);
        return;
    }

    txtStartupLogin.Text = slot.Login;
    txtStartupPassword.Password = slot.Password;
    // The remember checkbox is switched on so a login started from a slot is remembered.
    chkRememberStartupLogin.IsChecked = true;
    SetStartupLoginStatus($"Entrando com slot {slotIndex}...", false);
    await TryStartupLoginAsync();
}

private void StartupCredentialSlot_RightClick(object sender, MouseButtonEventArgs e)
{
    if (!TryGetStartupCredentialSlotIndex(sender, out int slotIndex))
        return;

    var slots = LoadStartupCredentialSlots();
    // Right-click replaces the slot with an empty entry; setting Handled stops the event from
    // being handled further up.
    slots[slotIndex - 1] = new LauncherCredentialSlot();
    SaveStartupCredentialSlots(slots);
    UpdateStartupCredentialSlotButtons(slots);
    SetStartupLoginStatus($"Slot {slotIndex} limpo.", false);
    e.Handled = true;
}

/// <summary>
/// The button Tag is read as an invariant-culture integer. A Tag of "3" gives slot 3; a Tag of "6"
/// parses but returns false, and so does any sender that is not a Button.
/// </summary>
private bool TryGetStartupCredentialSlotIndex(object sender, out int slotIndex)
{
    slotIndex = 0;

    if (sender is not System.Windows.Controls.Button button)
        return false;

    if (!int.TryParse(Convert.ToString(button.Tag, CultureInfo.InvariantCulture),
        NumberStyles.Integer, CultureInfo.InvariantCulture, out slotIndex))
    {
        return false;
    }

    return slotIndex >= 1 && slotIndex <= 5;
}}

}

using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CalvoTia.Models;

namespace CalvoTia;

public partial class MainWindow
{
    /// <summary>
    /// Language the news list was last filled in; null makes the next fetch refill it.
    /// </summary>
    private string? idiomaNoticias;

    private readonly List<EventFull> eventosAgendados = new();

    private DispatcherTimer? eventosTimer;

    /// <summary>
    /// Starts the launcher's jobs once the window is shown. The status, news, events, banners and
    /// the saved session run alongside; the launcher update is checked before the client sync.
    /// </summary>
    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        IniciarTimerStatus();
        CarregarNoticias();
        CarregarEventos();
        CarregarBanners();
        _ = TryRestoreLauncherSession();

        if (await CheckLauncherUpdate())
            return;

        await StartSync();
    }

    // =========================================================
    // 📰 NOTÍCIAS
    // =========================================================
    /// <summary>
    /// Called without await (startup and language change), so every failure ends in the catch.
    /// </summary>
    private async void CarregarNoticias()
    {
        try
        {
            lblNewsStatus.Text = T("news.loading");
            string json = await GetStringWithRetry(newsUrl);
            var itens = JsonSerializer.Deserialize<List<NewsRawItem>>(json, LauncherJsonOptions) ?? new List<NewsRawItem>();
            string assinatura = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json)));

            // The list is rebuilt only when the news or the language changed.
            if (assinatura != latestNewsSignature || idiomaNoticias != currentLauncherLanguage)
            {
                News.Clear();
                foreach (var item in itens)
                {
                    News.Add(new NewsItem
                    {
                        Date = item.Date ?? "",
                        Title = item.Title?.Get(currentLauncherLanguage) ?? "",
                        Description = item.Description?.Get(currentLauncherLanguage) ?? ""
                    });
                }

                latestNewsSignature = assinatura;
                idiomaNoticias = currentLauncherLanguage;
            }

            lblNewsStatus.Text = itens.Count == 0 ? T("news.empty") : $"{itens.Count} {T("news.items")}";
        }
        catch (Exception ex)
        {
            Log("CarregarNoticias erro: " + ex.Message);
            News.Clear();
            News.Add(new NewsItem
            {
                Title = T("news.unavailable.title"),
                Description = T("news.unavailable.desc")
            });
            idiomaNoticias = null;
            lblNewsStatus.Text = T("news.offline");
        }

        AtualizarMarcaNoticias();
    }

    private void MarkLatestNewsAsSeen()
    {
        LauncherUserPreferences.SaveLastSeenNews(latestNewsSignature);
        AtualizarMarcaNoticias();
    }

    /// <summary>
    /// Both news buttons carry a mark after their text while the latest news is unread.
    /// </summary>
    private void AtualizarMarcaNoticias()
    {
        bool naoLida = latestNewsSignature.Length > 0 && latestNewsSignature != LauncherUserPreferences.LoadLastSeenNews();
        string texto = T("nav.news") + (naoLida ? " •" : "");
        btnNavNews.Content = texto;
        btnTopNews.Content = texto;
    }

    // =========================================================
    // 📅 EVENTOS
    // =========================================================
    private void CarregarEventos()
    {
        try
        {
            var eventos = JsonSerializer.Deserialize<List<EventFull>>(File.ReadAllText(scheduleFilePath), LauncherJsonOptions);
            eventosAgendados.AddRange(eventos ?? new List<EventFull>());
        }
        catch (Exception ex)
        {
            Log("CarregarEventos erro: " + ex.Message);
        }

        AtualizarEventos();
        // The countdowns move once a minute.
        eventosTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
        eventosTimer.Tick += (s, e) => AtualizarEventos();
        eventosTimer.Start();
    }

    /// <summary>
    /// Refills Events from the schedule at the current time, ordered by next start; events with
    /// no daily time go last.
    /// </summary>
    private void AtualizarEventos()
    {
        var agora = DateTime.Now;
        Events.Clear();
        foreach (var evento in eventosAgendados
            .Select(evento => new EventFullViewModel(evento, agora))
            .OrderBy(evento => evento.NextStart ?? DateTime.MaxValue))
        {
            Events.Add(evento);
        }
    }

    /// <summary>
    /// Shows the schedule beside the game start when the Options checkbox is on; Show, not
    /// ShowDialog, so the start goes on.
    /// </summary>
    private void AbrirJanelaEventosAoIniciarSeAtivo()
    {
        try
        {
            if (!LauncherUserPreferences.LoadShowEventsOnGameStart())
                return;

            var janela = new EventsScheduleWindow(currentLauncherLanguage) { Owner = this };
            janela.UpdateEvents(Events.Select(evento => new LauncherEventWindowItem
            {
                FriendlyName = evento.FriendlyName,
                NextDisplay = evento.NextDisplay,
                CountdownDisplay = evento.CountdownDisplay
            }));
            janela.Show();
            LauncherUserPreferences.SaveEventsShownOnGameStart();
        }
        catch (Exception ex)
        {
            Log("AbrirJanelaEventos erro: " + ex.Message);
        }
    }

    // =========================================================
    // 🖼️ BANNERS
    // =========================================================
    private async void CarregarBanners()
    {
        BannerConfig? config = null;
        try
        {
            config = JsonSerializer.Deserialize<BannerConfig>(await GetStringWithRetry(bannerUrl), LauncherJsonOptions);
        }
        catch (Exception ex)
        {
            Log("CarregarBanners erro: " + ex.Message);
        }

        // The slides with an image, else the single image of the config.
        var slides = (config?.Slides ?? new List<BannerSlideConfig>())
            .Where(slide => !string.IsNullOrWhiteSpace(slide.ImageUrl))
            .Select(slide => new BannerPopup.BannerSlide { ImageUrl = slide.ImageUrl, LinkUrl = slide.LinkUrl ?? "" })
            .ToList();
        if (slides.Count == 0 && !string.IsNullOrWhiteSpace(config?.ImageUrl))
            slides.Add(new BannerPopup.BannerSlide { ImageUrl = config.ImageUrl, LinkUrl = config.LinkUrl ?? "" });

        await MontarBannersHome(slides.Select(slide => slide.ImageUrl).ToList());

        if (config == null || !config.Active || slides.Count == 0 || BannerJaFoiVisto(config.Version))
            return;

        try
        {
            var popup = new BannerPopup(slides, config.CanClose, config.IntervalSeconds, AbrirNoNavegador) { Owner = this };
            popup.ShowDialog();
            if (config.ShowOnce || popup.SkipRequested)
                SalvarBannerVisto(config.Version);
        }
        catch (Exception ex)
        {
            Log("BannerPopup erro: " + ex.Message);
        }
    }

    /// <summary>
    /// One indicator per banner URL under the home image; the first banner that loads is shown.
    /// </summary>
    private async Task MontarBannersHome(List<string> urls)
    {
        homeBannerImageUrls.Clear();
        homeBannerImageUrls.AddRange(urls.Count > 0 ? urls : DefaultHomeBannerUrls);
        homeBannerIndicatorButtons.Clear();
        panelHomeBannerIndicators.Children.Clear();
        homeBannerImageIndex = -1;

        for (int i = 0; i < homeBannerImageUrls.Count; i++)
        {
            int index = i;
            var indicador = new Button
            {
                Width = 26,
                Height = 6,
                Margin = new Thickness(3, 0, 3, 0),
                BorderThickness = new Thickness(0),
                Background = (Brush)FindResource("LineStrong")
            };
            indicador.Click += async (s, e) => await MostrarBannerHome(index);
            homeBannerIndicatorButtons.Add(indicador);
            panelHomeBannerIndicators.Children.Add(indicador);
        }

        for (int i = 0; i < homeBannerImageUrls.Count; i++)
        {
            if (await MostrarBannerHome(i))
                break;
        }
    }

    private async Task<bool> MostrarBannerHome(int index)
    {
        string url = homeBannerImageUrls[index];
        try
        {
            string caminho = await GetHomeBannerImagePathAsync(url);
            // OnLoad reads the whole file now, so the cached file is not held open.
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(caminho, UriKind.Absolute);
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            bitmap.Freeze();

            imgHomeBanner.Source = bitmap;
            homeBannerImageIndex = index;
            for (int i = 0; i < homeBannerIndicatorButtons.Count; i++)
                homeBannerIndicatorButtons[i].Background = (Brush)FindResource(i == index ? "Amber" : "LineStrong");
            return true;
        }
        catch (Exception ex)
        {
            Log($"Home banner ignorado: {url}: {ex.Message}");
            return false;
        }
    }
}

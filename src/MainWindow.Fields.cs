/*
 * Holds the main window's state and builds the window. The state covers update, news, banner and
 * API endpoints, the game server's address and port, maps for watched accounts, data for the
 * signed-in account, observable collections bound to item controls, and a table of interface texts
 * keyed by culture name and then by text key. The constructor first creates the named controls. It
 * then runs a fixed series of setup calls and binds four collections to their item controls. It
 * hooks the Loaded event and a Closed handler last, so both handlers only ever see a fully built
 * window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CalvoTia.Models;

namespace CalvoTia
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Not readonly, unlike the dictionaries below it, so the store object itself can be
		/// swapped for a new one. The dictionaries can only be edited or cleared in place.
		/// </summary>
		private WatchedAccountsStore watchStore = new WatchedAccountsStore();

		/// <summary>
		/// Keys compare with StringComparer.Ordinal, so case counts here. "Hero" and "hero" are two
		/// separate entries in this map, but the two maps below use OrdinalIgnoreCase and treat
		/// them as one key. Code that carries a key from those maps into this one must keep the
		/// exact spelling, or the lookup here misses.
		/// </summary>
		private readonly Dictionary<string, WatchAccountStatus> watchStatusByKey = new Dictionary<string, WatchAccountStatus>(StringComparer.Ordinal);

		/// <summary>
		/// Keys ignore case, as in watchDroppedAt, so one key finds its entry in both maps whatever
		/// its casing. TryGetValue tells a key never recorded apart from one stored as false; the
		/// indexer would throw KeyNotFoundException for the first.
		/// </summary>
		private readonly Dictionary<string, bool> watchLastOnline = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Shares the case-insensitive comparer with watchLastOnline, so "Hero" and "HERO" read and
		/// overwrite the same timestamp. Assigning through the indexer replaces any earlier value
		/// for that key.
		/// </summary>
		private readonly Dictionary<string, DateTime> watchDroppedAt = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Integer keys with the default comparer. An icon is stored once per key, and a second
		/// assignment through the indexer replaces the first bitmap.
		/// </summary>
		private readonly Dictionary<int, BitmapSource> watchClassIcons = new Dictionary<int, BitmapSource>();

		/// <summary>
		/// Path.Combine joins the application's base folder and the file name. With a base of
		/// C:\Game\ this yields C:\Game\TorteLixClient.exe. The path is fixed when the window is
		/// constructed and does not follow any later change of the working directory.
		/// </summary>
		private readonly string caminhoMain = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TorteLixClient.exe");

		/// <summary>
		/// Read from the same AppDomain.BaseDirectory as caminhoMain, so it is the folder that
		/// holds that client path, not the current working directory.
		/// </summary>
		private readonly string localDirectory = AppDomain.CurrentDomain.BaseDirectory;

		/// <summary>
		/// This endpoint and the five that follow all sit on one host. None is derived from
		/// another, so moving them to a different host means editing each string.
		/// </summary>
		private readonly string serverUrl = "https://update.launcher.example/updates/list.json";

		private readonly string launcherVersionUrl = "https://update.launcher.example/launcher/launcher.version.txt";

		private readonly string launcherDownloadUrl = "https://update.launcher.example/launcher/CalvoTia.exe";

		private readonly string newsUrl = "https://update.launcher.example/launcher/news.json";

		private readonly string bannerUrl = "https://update.launcher.example/launcher/banner/banner.json";

		/// <summary>
		/// Stored without a trailing slash, unlike the full file addresses above it.
		/// </summary>
		private readonly string launcherApiBaseUrl = "https://update.launcher.example/launcher-api";

		private readonly string urlSite = "https://www.launcher.example";

		private readonly string urlDiscord = "https://discord.gg/example";

		private readonly string urlFacebook = "https://www.facebook.com/example";

		private readonly string urlInstagram = "https://www.instagram.com/example/";

		private readonly string urlYoutube = "https://www.youtube.com/@example";

		/// <summary>
		/// An IPv4 literal rather than a host name, so opening a connection to it needs no DNS
		/// lookup.
		/// </summary>
		private readonly string serverIp = "203.0.113.10";

		/// <summary>
		/// Socket APIs accept ports from 1 through 65535; this value lies in that range.
		/// </summary>
		private readonly int port = 55901;

		/// <summary>
		/// DateTimeOffset.MinValue is earlier than any real instant. Until a real expiry is stored,
		/// any comparison with the current time finds this one already past.
		/// </summary>
		private DateTimeOffset launcherTokenExpiresAt = DateTimeOffset.MinValue;

		/// <summary>
		/// Starts as an empty list rather than null, so it can be enumerated or counted before any
		/// data arrives. Not readonly, so a whole new list can replace it.
		/// </summary>
		private List<LauncherCharacter> currentAccountPageCharacters = new List<LauncherCharacter>();

		/// <summary>
		/// Like the list above, it starts empty rather than null and can be replaced wholesale.
		/// </summary>
		private List<LauncherClassChangeOption> currentClassChangeOptions = new List<LauncherClassChangeOption>();

		/// <summary>
		/// These five collections are get-only properties, so each one keeps the same instance for
		/// the window's whole life and a binding taken once stays valid. Contents change through
		/// Add, Remove or Clear, and each call raises CollectionChanged on the calling thread. WPF
		/// bindings expect that thread to be the UI thread.
		/// </summary>
		public ObservableCollection<EventFullViewModel> Events { get; } = new ObservableCollection<EventFullViewModel>();

		public ObservableCollection<NewsItem> News { get; } = new ObservableCollection<NewsItem>();

		/// <summary>
		/// The constructor binds this one instance to two item controls, so any change to it shows
		/// up in both lists at once.
		/// </summary>
		public ObservableCollection<LauncherEquipmentSlotViewModel> LauncherEquipmentSlots { get; } = new ObservableCollection<LauncherEquipmentSlotViewModel>();

		public ObservableCollection<MonthlyRewardDayViewModel> MonthlyRewardDays { get; } = new ObservableCollection<MonthlyRewardDayViewModel>();

		public ObservableCollection<AccountLastLoginViewModel> AccountLastLogins { get; } = new ObservableCollection<AccountLastLoginViewModel>();
		/// <summary>
		/// Readonly list, filled and cleared in place; the list object itself is never replaced.
		/// </summary>
		private readonly List<string> homeBannerImageUrls = new List<string>();

		/// <summary>
		/// Holds button controls, so it may only be touched on the UI thread that owns them.
		/// </summary>
		private readonly List<System.Windows.Controls.Button> homeBannerIndicatorButtons = new List<System.Windows.Controls.Button>();

		/// <summary>
		/// -1 lies below every valid list position, so it means no image is chosen yet. The first
		/// real position is 0.
		/// </summary>
		private int homeBannerImageIndex = -1;

		private string latestNewsSignature = "";

		/// <summary>
		/// Starts with the same key the constructor passes to SetUpdateState, and that key exists
		/// in every language table below.
		/// </summary>
		private string currentUpdateStateKey = "update.waiting";
		/// <summary>
		/// Must match an outer key of launcherTexts exactly, case included, because that dictionary
		/// uses the default case-sensitive comparer. "pt-br" would not match "pt-BR". This default
		/// names the first and fullest table.
		/// </summary>
		private string currentLauncherLanguage = "pt-BR";

		/// <summary>
		/// Bearer token of the signed-in launcher account; null while signed out.
		/// </summary>
		private string? launcherApiToken;

		private string? launcherAccountLogin;

		/// <summary>
		/// Null while no account data is held. The nullable annotation makes the compiler warn at
		/// any use that skips a null check.
		/// </summary>
		private LauncherAccount? currentLauncherAccount;

		private LauncherReward? currentLauncherReward;

		private string? selectedAccountPageCharacterName;

		/// <summary>
		/// The calendar day a monthly claim is made for; set from the reward status.
		/// </summary>
		private MonthlyRewardDayState? selectedMonthlyReward;

		/// <summary>
		/// Completed by the in-window dialog's buttons; replaced by each dialog shown.
		/// </summary>
		private TaskCompletionSource<bool>? classChangeDialogSource;

		/// <summary>
		/// A plain field with default false that lives only as long as the window. It starts false
		/// again each time the launcher process starts.
		/// </summary>
		private bool autoRewardsOpenedThisSession;

		private bool suppressHomeCharacterSelection;

		private bool suppressLauncherLanguageSelection;

		private bool isGameLaunching;

		/// <summary>
		/// Set once every client file matches the manifest; the play button waits for it.
		/// </summary>
		private bool updateCompleto;

		/// <summary>
		/// The manifest of the last sync, read again by the security check before the game starts.
		/// </summary>
		private ServerFile[]? serverFilesCache;

		/// <summary>
		/// The timer is created along with the field but nothing in this file starts it. A
		/// DispatcherTimer raises Tick on the dispatcher thread that created it, here the UI
		/// thread, so its handler may touch controls directly.
		/// </summary>
		private DispatcherTimer serverStatusTimer = new DispatcherTimer();

		/// <summary>
		/// Null until the first status check has finished.
		/// </summary>
		private bool? serverOnlineState;

		/// <summary>
		/// Null and 0 are different values here: null means no count is stored, while 0 is a stored
		/// count of zero.
		/// </summary>
		private int? playersOnlineState;

		private string? currentUpdateInfoKey;

		private string? currentUpdateDetailKey;

		/// <summary>
		/// Defaults to false when the window is built; nothing in the constructor sets it.
		/// </summary>
		private bool webViewIniciado;

		/// <summary>
		/// The outer dictionary maps a culture name to a table of text key to display string. Both
		/// levels use the default case-sensitive comparer, so keys must match exactly. The tables
		/// are not uniform. Only pt-BR has button.waitUpdate and button.starting. ko-KR, zh-CN,
		/// vi-VN and ru-RU have no nav.news, nav.classChange or login.* keys. Reading an absent key
		/// through the Dictionary indexer throws KeyNotFoundException, so lookups have to go
		/// through TryGetValue or a fallback. status.playersOnline holds a {0} placeholder meant
		/// for string.Format; with a value of 57 the en-US text becomes "PLAYERS ONLINE: 57". In
		/// msg.securityFileMissing, the "\n\n" puts a blank line between its two sentences.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, string>> launcherTexts = new Dictionary<string, Dictionary<string, string>>
	{
		{
			"pt-BR",
			new Dictionary<string, string>
			{
				["nav.home"] = "HOME",
				["nav.news"] = "NOTÍCIAS",
				["nav.config"] = "CONFIG",
				["nav.rank"] = "RANK",
				["nav.shopVip"] = "LOJA / VIP",
				["nav.classChange"] = "TROCA CLASSE",
				["nav.tutorials"] = "TUTORIAIS",
				["nav.grimoire"] = "GRIMÓRIO",
				["nav.account"] = "CONTA",
				["login.version"] = "VERSÃO",
				["login.language"] = "IDIOMA",
				["login.title"] = "TORTELIX LAUNCHER",
				["login.prompt"] = "Entre com sua conta para liberar o launcher.",
				["login.remember"] = "Salvar login neste computador",
				["login.enter"] = "ENTRAR",
				["login.createAccount"] = "CRIAR CONTA",
				["login.forgotPassword"] = "ESQUECI A SENHA",
				["navigation.title"] = "TORTELIX HUB",
				["home.liveSeason"] = "  AO VIVO · SEASON 21",
				["home.welcomePrefix"] = "",
				["home.subtitle"] = "Mundo equilibrado, batalhas épicas e comunidade forte.",
				["events.next"] = "◆ PRÓXIMO EVENTO",
				["events.schedule"] = "✦ AGENDA DE EVENTOS",
				["news.title"] = "▤ ÚLTIMAS NOTÍCIAS",
				["news.loading"] = "Carregando...",
				["news.empty"] = "Sem notícias",
				["news.items"] = "itens",
				["news.offline"] = "Offline",
				["news.unavailable.title"] = "Notícias indisponíveis",
				["news.unavailable.desc"] = "Não foi possível conectar ao servidor de notícias agora.",
				["connect.title"] = "◉ CONECTE-SE",
				["status.online"] = "SERVIDOR ONLINE",
				["status.offline"] = "SERVIDOR OFFLINE",
				["status.playersOnline"] = "PLAYERS ONLINE: {0}",
				["button.play"] = "INICIAR JOGO",
				["button.waitUpdate"] = "AGUARDANDO UPDATE",
				["button.starting"] = "INICIANDO...",
				["button.backHome"] = "<  VOLTAR PARA HOME",
				["play.readyHint"] = "CLIENTE LIBERADO",
				["play.lockedHint"] = "AGUARDANDO ATUALIZAÇÃO",
				["update.waiting"] = "Preparando verificação do cliente...",
				["update.checkingFiles"] = "Verificando arquivos do jogo...",
				["update.downloading"] = "Baixando",
				["update.ready"] = "Tudo certo. Cliente pronto para iniciar.",
				["update.validated"] = "Arquivos validados",
				["update.readyDetail"] = "Clique em Iniciar Jogo para entrar no TorteLix.",
				["update.error"] = "Falha durante a atualização.",
				["update.launcherFound"] = "Nova versão do launcher encontrada.",
				["update.launcherUpdating"] = "Atualizando launcher...",
				["update.launcherRestart"] = "O atualizador será aberto automaticamente.",
				["update.speed"] = "Velocidade:",
				["update.remaining"] = "Restante:",
				["update.calculating"] = "calculando",
				["security.checking"] = "Verificando segurança...",
				["security.analyzing"] = "Analisando ambiente do cliente...",
				["security.blockedLaunch"] = "Verificação bloqueou o launch.",
				["security.creatingProtected"] = "Criando processo protegido...",
				["security.preparingSecureStart"] = "Preparando inicialização segura...",
				["security.clientLocated"] = "Cliente localizado...",
				["security.preparingProtection"] = "Preparando carregamento da proteção...",
				["security.loadingGuard"] = "Carregando TorteLixGuarD...",
				["security.injectingProtection"] = "Injetando proteção no cliente...",
				["security.loaded"] = "Proteção carregada com sucesso!",
				["security.startingClient"] = "Iniciando cliente...",
				["security.clientStartedGuard"] = "Cliente iniciado com TorteLixGuarD ativo.",
				["msg.waitUpdate"] = "Aguarde a atualizacao terminar.",
				["msg.clientNotFound"] = "TorteLixClient.exe não encontrado.",
				["msg.startGameError"] = "Erro ao iniciar o jogo.",
				["msg.securityFileMissing"] = "Arquivo de segurança do cliente não encontrado.\n\nRepare o cliente pelo launcher.",
				["msg.resumeError"] = "Erro ao iniciar o jogo (falha no resume).",
				["msg.mainNotFound"] = "Main.exe não foi encontrado após iniciar o jogo.",
				["msg.guardLoadFail"] = "Falha ao carregar a proteção TorteLixGuard."
			}
		},
		{
			"en-US",
			new Dictionary<string, string>
			{
				["nav.home"] = "HOME",
				["nav.news"] = "NEWS",
				["nav.config"] = "CONFIG",
				["nav.rank"] = "RANK",
				["nav.shopVip"] = "SHOP / VIP",
				["nav.classChange"] = "CLASS CHANGE",
				["nav.tutorials"] = "TUTORIALS",
				["nav.grimoire"] = "GRIMOIRE",
				["nav.account"] = "ACCOUNT",
				["login.version"] = "VERSION",
				["login.language"] = "LANGUAGE",
				["login.title"] = "TORTELIX LAUNCHER",
				["login.prompt"] = "Log in to unlock the launcher.",
				["login.remember"] = "Save login on this computer",
				["login.enter"] = "LOG IN",
				["login.createAccount"] = "CREATE ACCOUNT",
				["login.forgotPassword"] = "FORGOT PASSWORD",
				["navigation.title"] = "TORTELIX HUB",
				["home.liveSeason"] = "  LIVE · SEASON 21",
				["home.welcomePrefix"] = "",
				["home.subtitle"] = "Balanced world, epic battles and a strong community.",
				["events.next"] = "◆ NEXT EVENT",
				["events.schedule"] = "✦ EVENT SCHEDULE",
				["news.title"] = "▤ LATEST NEWS",
				["news.loading"] = "Loading...",
				["news.empty"] = "No news",
				["news.items"] = "items",
				["news.offline"] = "Offline",
				["news.unavailable.title"] = "News unavailable",
				["news.unavailable.desc"] = "Could not connect to the news server right now.",
				["connect.title"] = "◉ CONNECT",
				["status.online"] = "SERVER ONLINE",
				["status.offline"] = "SERVER OFFLINE",
				["status.playersOnline"] = "PLAYERS ONLINE: {0}",
				["button.play"] = "START GAME",
				["button.backHome"] = "◄  BACK TO HOME",
				["play.readyHint"] = "CLIENT READY",
				["play.lockedHint"] = "WAITING FOR UPDATE",
				["update.waiting"] = "Preparing client check...",
				["update.checkingFiles"] = "Checking game files...",
				["update.downloading"] = "Downloading",
				["update.ready"] = "All set. Client is ready to start.",
				["update.validated"] = "Files validated",
				["update.readyDetail"] = "Click Start Game to enter TorteLix.",
				["update.error"] = "Update failed.",
				["update.launcherFound"] = "New launcher version found.",
				["update.launcherUpdating"] = "Updating launcher...",
				["update.launcherRestart"] = "The updater will open automatically.",
				["update.speed"] = "Speed:",
				["update.remaining"] = "Remaining:",
				["update.calculating"] = "calculating",
				["security.checking"] = "Checking security...",
				["security.analyzing"] = "Analyzing client environment...",
				["security.blockedLaunch"] = "Security check blocked the launch.",
				["security.creatingProtected"] = "Creating protected process...",
				["security.preparingSecureStart"] = "Preparing secure startup...",
				["security.clientLocated"] = "Client located...",
				["security.preparingProtection"] = "Preparing protection load...",
				["security.loadingGuard"] = "Loading TorteLixGuarD...",
				["security.injectingProtection"] = "Injecting protection into the client...",
				["security.loaded"] = "Protection loaded successfully!",
				["security.startingClient"] = "Starting client...",
				["security.clientStartedGuard"] = "Client started with TorteLixGuarD active.",
				["msg.waitUpdate"] = "Please wait for the update to finish.",
				["msg.clientNotFound"] = "TorteLixClient.exe was not found.",
				["msg.startGameError"] = "Error starting the game.",
				["msg.securityFileMissing"] = "Client security file was not found.\n\nRepair the client through the launcher.",
				["msg.resumeError"] = "Error starting the game (resume failed).",
				["msg.mainNotFound"] = "Main.exe was not found after starting the game.",
				["msg.guardLoadFail"] = "Failed to load TorteLixGuard protection."
			}
		},
		{
			"es-ES",
			new Dictionary<string, string>
			{
				["nav.home"] = "INICIO",
				["nav.news"] = "NOTICIAS",
				["nav.config"] = "CONFIG",
				["nav.rank"] = "RANK",
				["nav.shopVip"] = "TIENDA / VIP",
				["nav.classChange"] = "CAMBIAR CLASE",
				["nav.tutorials"] = "TUTORIALES",
				["nav.grimoire"] = "GRIMORIO",
				["nav.account"] = "CUENTA",
				["login.version"] = "VERSIÓN",
				["login.language"] = "IDIOMA",
				["login.title"] = "TORTELIX LAUNCHER",
				["login.prompt"] = "Inicia sesión para liberar el launcher.",
				["login.remember"] = "Guardar login en este equipo",
				["login.enter"] = "ENTRAR",
				["login.createAccount"] = "CREAR CUENTA",
				["login.forgotPassword"] = "OLVIDÉ MI CLAVE",
				["navigation.title"] = "TORTELIX HUB",
				["home.liveSeason"] = "  EN VIVO · SEASON 21",
				["home.welcomePrefix"] = "",
				["home.subtitle"] = "Mundo equilibrado, batallas épicas y una comunidad fuerte.",
				["events.next"] = "◆ PRÓXIMO EVENTO",
				["events.schedule"] = "✦ AGENDA DE EVENTOS",
				["news.title"] = "▤ ÚLTIMAS NOTICIAS",
				["news.loading"] = "Cargando...",
				["news.empty"] = "Sin noticias",
				["news.items"] = "ítems",
				["news.offline"] = "Sin conexión",
				["news.unavailable.title"] = "Noticias no disponibles",
				["news.unavailable.desc"] = "No fue posible conectar con el servidor de noticias ahora.",
				["connect.title"] = "◉ CONÉCTATE",
				["status.online"] = "SERVIDOR ONLINE",
				["status.offline"] = "SERVIDOR OFFLINE",
				["status.playersOnline"] = "JUGADORES ONLINE: {0}",
				["button.play"] = "INICIAR JUEGO",
				["button.backHome"] = "◄  VOLVER AL INICIO",
				["play.readyHint"] = "CLIENTE LISTO",
				["play.lockedHint"] = "ESPERANDO ACTUALIZACIÓN",
				["update.waiting"] = "Preparando verificación del cliente...",
				["update.checkingFiles"] = "Verificando archivos del juego...",
				["update.downloading"] = "Descargando",
				["update.ready"] = "Todo listo. Cliente preparado para iniciar.",
				["update.validated"] = "Archivos validados",
				["update.readyDetail"] = "Haz clic en Iniciar Juego para entrar a TorteLix.",
				["update.error"] = "Error durante la actualización.",
				["update.launcherFound"] = "Nueva versión del launcher encontrada.",
				["update.launcherUpdating"] = "Actualizando launcher...",
				["update.launcherRestart"] = "El actualizador se abrirá automáticamente.",
				["update.speed"] = "Velocidad:",
				["update.remaining"] = "Restante:",
				["update.calculating"] = "calculando",
				["security.checking"] = "Verificando seguridad...",
				["security.analyzing"] = "Analizando el entorno del cliente...",
				["security.blockedLaunch"] = "La verificación bloqueó el inicio.",
				["security.creatingProtected"] = "Creando proceso protegido...",
				["security.preparingSecureStart"] = "Preparando inicio seguro...",
				["security.clientLocated"] = "Cliente localizado...",
				["security.preparingProtection"] = "Preparando carga de protección...",
				["security.loadingGuard"] = "Cargando TorteLixGuarD...",
				["security.injectingProtection"] = "Inyectando protección en el cliente...",
				["security.loaded"] = "¡Protección cargada con éxito!",
				["security.startingClient"] = "Iniciando cliente...",
				["security.clientStartedGuard"] = "Cliente iniciado con TorteLixGuarD activo.",
				["msg.waitUpdate"] = "Espera a que termine la actualización.",
				["msg.clientNotFound"] = "TorteLixClient.exe no fue encontrado.",
				["msg.startGameError"] = "Error al iniciar el juego.",
				["msg.securityFileMissing"] = "No se encontró el archivo de seguridad del cliente.\n\nRepara el cliente desde el launcher.",
				["msg.resumeError"] = "Error al iniciar el juego (falló el resume).",
				["msg.mainNotFound"] = "Main.exe no fue encontrado después de iniciar el juego.",
				["msg.guardLoadFail"] = "Error al cargar la protección TorteLixGuard."
			}
		},
		{
			"ko-KR",
			new Dictionary<string, string>
			{
				["nav.home"] = "홈",
				["nav.config"] = "설정",
				["nav.rank"] = "랭킹",
				["nav.shopVip"] = "상점 / VIP",
				["nav.tutorials"] = "튜토리얼",
				["nav.grimoire"] = "마법서",
				["nav.account"] = "계정",
				["navigation.title"] = "TORTELIX HUB",
				["home.liveSeason"] = "  라이브 · 시즌 21",
				["home.welcomePrefix"] = "",
				["home.subtitle"] = "균형 잡힌 세계, 장대한 전투, 강한 커뮤니티.",
				["events.next"] = "◆ 다음 이벤트",
				["events.schedule"] = "✦ 이벤트 일정",
				["news.title"] = "▤ 최신 소식",
				["news.loading"] = "불러오는 중...",
				["news.empty"] = "소식 없음",
				["news.items"] = "개 항목",
				["news.offline"] = "오프라인",
				["news.unavailable.title"] = "소식을 사용할 수 없습니다",
				["news.unavailable.desc"] = "지금은 뉴스 서버에 연결할 수 없습니다.",
				["connect.title"] = "◉ 연결",
				["status.online"] = "서버 온라인",
				["status.offline"] = "서버 오프라인",
				["status.playersOnline"] = "온라인 플레이어: {0}",
				["button.play"] = "게임 시작",
				["button.backHome"] = "◄  홈으로 돌아가기",
				["play.readyHint"] = "클라이언트 준비 완료",
				["play.lockedHint"] = "업데이트 대기 중",
				["update.waiting"] = "클라이언트 검사를 준비 중...",
				["update.checkingFiles"] = "게임 파일을 확인 중...",
				["update.downloading"] = "다운로드 중",
				["update.ready"] = "준비 완료. 클라이언트를 시작할 수 있습니다.",
				["update.validated"] = "파일 검증 완료",
				["update.readyDetail"] = "MunRaR에 접속하려면 게임 시작을 누르세요.",
				["update.error"] = "업데이트 중 오류가 발생했습니다.",
				["update.launcherFound"] = "새 런처 버전을 찾았습니다.",
				["update.launcherUpdating"] = "런처 업데이트 중...",
				["update.launcherRestart"] = "업데이트 프로그램이 자동으로 열립니다.",
				["update.speed"] = "속도:",
				["update.remaining"] = "남은 시간:",
				["update.calculating"] = "계산 중",
				["security.checking"] = "보안을 확인 중...",
				["security.analyzing"] = "클라이언트 환경을 분석 중...",
				["security.blockedLaunch"] = "보안 검사가 실행을 차단했습니다.",
				["security.creatingProtected"] = "보호된 프로세스를 생성 중...",
				["security.preparingSecureStart"] = "안전한 시작을 준비 중...",
				["security.clientLocated"] = "클라이언트를 찾았습니다...",
				["security.preparingProtection"] = "보호 로드를 준비 중...",
				["security.loadingGuard"] = "TorteLixGuarD 로드 중...",
				["security.injectingProtection"] = "클라이언트에 보호 기능을 주입 중...",
				["security.loaded"] = "보호 기능이 성공적으로 로드되었습니다!",
				["security.startingClient"] = "클라이언트 시작 중...",
				["security.clientStartedGuard"] = "TorteLixGuarD가 활성화된 상태로 클라이언트가 시작되었습니다.",
				["msg.waitUpdate"] = "업데이트가 끝날 때까지 기다려 주세요.",
				["msg.clientNotFound"] = "TorteLixClient.exe를 찾을 수 없습니다.",
				["msg.startGameError"] = "게임 시작 중 오류가 발생했습니다.",
				["msg.securityFileMissing"] = "클라이언트 보안 파일을 찾을 수 없습니다.\n\n런처에서 클라이언트를 복구하세요.",
				["msg.resumeError"] = "게임 시작 오류(재개 실패).",
				["msg.mainNotFound"] = "게임 시작 후 Main.exe를 찾을 수 없습니다.",
				["msg.guardLoadFail"] = "TorteLixGuard 보호 기능을 로드하지 못했습니다."
			}
		},
		{
			"zh-CN",
			new Dictionary<string, string>
			{
				["nav.home"] = "主页",
				["nav.config"] = "设置",
				["nav.rank"] = "排行",
				["nav.shopVip"] = "商城 / VIP",
				["nav.tutorials"] = "教程",
				["nav.grimoire"] = "魔典",
				["nav.account"] = "账号",
				["navigation.title"] = "TORTELIX HUB",
				["home.liveSeason"] = "  在线 · 第21赛季",
				["home.welcomePrefix"] = "",
				["home.subtitle"] = "平衡的世界，史诗般的战斗，强大的社区。",
				["events.next"] = "◆ 下一个活动",
				["events.schedule"] = "✦ 活动日程",
				["news.title"] = "▤ 最新消息",
				["news.loading"] = "正在加载...",
				["news.empty"] = "暂无消息",
				["news.items"] = "条",
				["news.offline"] = "离线",
				["news.unavailable.title"] = "消息不可用",
				["news.unavailable.desc"] = "当前无法连接到新闻服务器。",
				["connect.title"] = "◉ 连接",
				["status.online"] = "服务器在线",
				["status.offline"] = "服务器离线",
				["status.playersOnline"] = "在线玩家: {0}",
				["button.play"] = "开始游戏",
				["button.backHome"] = "◄  返回主页",
				["play.readyHint"] = "客户端已就绪",
				["play.lockedHint"] = "等待更新",
				["update.waiting"] = "正在准备客户端检查...",
				["update.checkingFiles"] = "正在检查游戏文件...",
				["update.downloading"] = "正在下载",
				["update.ready"] = "一切就绪。客户端可以启动。",
				["update.validated"] = "文件已验证",
				["update.readyDetail"] = "点击开始游戏进入 TorteLix。",
				["update.error"] = "更新失败。",
				["update.launcherFound"] = "发现新的启动器版本。",
				["update.launcherUpdating"] = "正在更新启动器...",
				["update.launcherRestart"] = "更新程序将自动打开。",
				["update.speed"] = "速度:",
				["update.remaining"] = "剩余:",
				["update.calculating"] = "计算中",
				["security.checking"] = "正在检查安全...",
				["security.analyzing"] = "正在分析客户端环境...",
				["security.blockedLaunch"] = "安全检查已阻止启动。",
				["security.creatingProtected"] = "正在创建受保护进程...",
				["security.preparingSecureStart"] = "正在准备安全启动...",
				["security.clientLocated"] = "已找到客户端...",
				["security.preparingProtection"] = "正在准备加载保护...",
				["security.loadingGuard"] = "正在加载 TorteLixGuarD...",
				["security.injectingProtection"] = "正在向客户端注入保护...",
				["security.loaded"] = "保护加载成功！",
				["security.startingClient"] = "正在启动客户端...",
				["security.clientStartedGuard"] = "客户端已启动，TorteLixGuarD 已激活。",
				["msg.waitUpdate"] = "请等待更新完成。",
				["msg.clientNotFound"] = "未找到 TorteLixClient.exe。",
				["msg.startGameError"] = "启动游戏时出错。",
				["msg.securityFileMissing"] = "未找到客户端安全文件。\n\n请通过启动器修复客户端。",
				["msg.resumeError"] = "启动游戏时出错（恢复失败）。",
				["msg.mainNotFound"] = "启动游戏后未找到 Main.exe。",
				["msg.guardLoadFail"] = "无法加载 TorteLixGuard 保护。"
			}
		},
		{
			"vi-VN",
			new Dictionary<string, string>
			{
				["nav.home"] = "TRANG CHỦ",
				["nav.config"] = "CẤU HÌNH",
				["nav.rank"] = "XẾP HẠNG",
				["nav.shopVip"] = "SHOP / VIP",
				["nav.tutorials"] = "HƯỚNG DẪN",
				["nav.grimoire"] = "SÁCH PHÉP",
				["nav.account"] = "TÀI KHOẢN",
				["navigation.title"] = "TORTELIX HUB",
				["home.liveSeason"] = "  TRỰC TUYẾN · SEASON 21",
				["home.welcomePrefix"] = "",
				["home.subtitle"] = "Thế giới cân bằng, trận chiến hoành tráng và cộng đồng mạnh mẽ.",
				["events.next"] = "◆ SỰ KIỆN TIẾP THEO",
				["events.schedule"] = "✦ LỊCH SỰ KIỆN",
				["news.title"] = "▤ TIN MỚI NHẤT",
				["news.loading"] = "Đang tải...",
				["news.empty"] = "Không có tin",
				["news.items"] = "mục",
				["news.offline"] = "Ngoại tuyến",
				["news.unavailable.title"] = "Không có tin tức",
				["news.unavailable.desc"] = "Hiện không thể kết nối đến máy chủ tin tức.",
				["connect.title"] = "◉ KẾT NỐI",
				["status.online"] = "MÁY CHỦ ONLINE",
				["status.offline"] = "MÁY CHỦ OFFLINE",
				["status.playersOnline"] = "NGƯỜI CHƠI ONLINE: {0}",
				["button.play"] = "BẮT ĐẦU GAME",
				["button.backHome"] = "◄  VỀ TRANG CHỦ",
				["play.readyHint"] = "CLIENT ĐÃ SẴN SÀNG",
				["play.lockedHint"] = "ĐANG CHỜ CẬP NHẬT",
				["update.waiting"] = "Đang chuẩn bị kiểm tra client...",
				["update.checkingFiles"] = "Đang kiểm tra tệp trò chơi...",
				["update.downloading"] = "Đang tải",
				["update.ready"] = "Hoàn tất. Client đã sẵn sàng khởi động.",
				["update.validated"] = "Tệp đã được xác minh",
				["update.readyDetail"] = "Nhấn Bắt Đầu Game để vào TorteLix.",
				["update.error"] = "Cập nhật thất bại.",
				["update.launcherFound"] = "Đã tìm thấy phiên bản launcher mới.",
				["update.launcherUpdating"] = "Đang cập nhật launcher...",
				["update.launcherRestart"] = "Trình cập nhật sẽ tự động mở.",
				["update.speed"] = "Tốc độ:",
				["update.remaining"] = "Còn lại:",
				["update.calculating"] = "đang tính",
				["security.checking"] = "Đang kiểm tra bảo mật...",
				["security.analyzing"] = "Đang phân tích môi trường client...",
				["security.blockedLaunch"] = "Kiểm tra bảo mật đã chặn khởi chạy.",
				["security.creatingProtected"] = "Đang tạo tiến trình được bảo vệ...",
				["security.preparingSecureStart"] = "Đang chuẩn bị khởi động an toàn...",
				["security.clientLocated"] = "Đã tìm thấy client...",
				["security.preparingProtection"] = "Đang chuẩn bị tải bảo vệ...",
				["security.loadingGuard"] = "Đang tải TorteLixGuarD...",
				["security.injectingProtection"] = "Đang tiêm bảo vệ vào client...",
				["security.loaded"] = "Đã tải bảo vệ thành công!",
				["security.startingClient"] = "Đang khởi động client...",
				["security.clientStartedGuard"] = "Client đã khởi động với TorteLixGuarD đang hoạt động.",
				["msg.waitUpdate"] = "Vui lòng chờ cập nhật hoàn tất.",
				["msg.clientNotFound"] = "Không tìm thấy TorteLixClient.exe.",
				["msg.startGameError"] = "Lỗi khi khởi động trò chơi.",
				["msg.securityFileMissing"] = "Không tìm thấy tệp bảo mật của client.\n\nHãy sửa client bằng launcher.",
				["msg.resumeError"] = "Lỗi khi khởi động trò chơi (resume thất bại).",
				["msg.mainNotFound"] = "Không tìm thấy Main.exe sau khi khởi động trò chơi.",
				["msg.guardLoadFail"] = "Không thể tải bảo vệ TorteLixGuard."
			}
		},
		{
			"ru-RU",
			new Dictionary<string, string>
			{
				["nav.home"] = "ГЛАВНАЯ",
				["nav.config"] = "НАСТРОЙКИ",
				["nav.rank"] = "РЕЙТИНГ",
				["nav.shopVip"] = "МАГАЗИН / VIP",
				["nav.tutorials"] = "ОБУЧЕНИЕ",
				["nav.grimoire"] = "ГРИМУАР",
				["nav.account"] = "АККАУНТ",
				["navigation.title"] = "TORTELIX HUB",
				["home.liveSeason"] = "  В ЭФИРЕ · СЕЗОН 21",
				["home.welcomePrefix"] = "",
				["home.subtitle"] = "Сбалансированный мир, эпические битвы и сильное сообщество.",
				["events.next"] = "◆ СЛЕДУЮЩЕЕ СОБЫТИЕ",
				["events.schedule"] = "✦ РАСПИСАНИЕ СОБЫТИЙ",
				["news.title"] = "▤ ПОСЛЕДНИЕ НОВОСТИ",
				["news.loading"] = "Загрузка...",
				["news.empty"] = "Нет новостей",
				["news.items"] = "элем.",
				["news.offline"] = "Офлайн",
				["news.unavailable.title"] = "Новости недоступны",
				["news.unavailable.desc"] = "Сейчас не удалось подключиться к серверу новостей.",
				["connect.title"] = "◉ СВЯЗЬ",
				["status.online"] = "СЕРВЕР ОНЛАЙН",
				["status.offline"] = "СЕРВЕР ОФЛАЙН",
				["status.playersOnline"] = "ИГРОКОВ ОНЛАЙН: {0}",
				["button.play"] = "НАЧАТЬ ИГРУ",
				["button.backHome"] = "◄  НАЗАД НА ГЛАВНУЮ",
				["play.readyHint"] = "КЛИЕНТ ГОТОВ",
				["play.lockedHint"] = "ОЖИДАНИЕ ОБНОВЛЕНИЯ",
				["update.waiting"] = "Подготовка проверки клиента...",
				["update.checkingFiles"] = "Проверка файлов игры...",
				["update.downloading"] = "Загрузка",
				["update.ready"] = "Готово. Клиент можно запускать.",
				["update.validated"] = "Файлы проверены",
				["update.readyDetail"] = "Нажмите Начать игру, чтобы войти в TorteLix.",
				["update.error"] = "Ошибка обновления.",
				["update.launcherFound"] = "Найдена новая версия лаунчера.",
				["update.launcherUpdating"] = "Обновление лаунчера...",
				["update.launcherRestart"] = "Обновлятор откроется автоматически.",
				["update.speed"] = "Скорость:",
				["update.remaining"] = "Осталось:",
				["update.calculating"] = "расчет",
				["security.checking"] = "Проверка безопасности...",
				["security.analyzing"] = "Анализ окружения клиента...",
				["security.blockedLaunch"] = "Проверка безопасности заблокировала запуск.",
				["security.creatingProtected"] = "Создание защищенного процесса...",
				["security.preparingSecureStart"] = "Подготовка безопасного запуска...",
				["security.clientLocated"] = "Клиент найден...",
				["security.preparingProtection"] = "Подготовка загрузки защиты...",
				["security.loadingGuard"] = "Загрузка TorteLixGuarD...",
				["security.injectingProtection"] = "Внедрение защиты в клиент...",
				["security.loaded"] = "Защита успешно загружена!",
				["security.startingClient"] = "Запуск клиента...",
				["security.clientStartedGuard"] = "Клиент запущен с активным TorteLixGuarD.",
				["msg.waitUpdate"] = "Дождитесь завершения обновления.",
				["msg.clientNotFound"] = "TorteLixClient.exe не найден.",
				["msg.startGameError"] = "Ошибка запуска игры.",
				["msg.securityFileMissing"] = "Файл безопасности клиента не найден.\n\nВосстановите клиент через лаунчер.",
				["msg.resumeError"] = "Ошибка запуска игры (resume failed).",
				["msg.mainNotFound"] = "Main.exe не найден после запуска игры.",
				["msg.guardLoadFail"] = "Не удалось загрузить защиту TorteLixGuard."
			}
		}
	};

		/// <summary>
		/// Builds the window in a fixed order. Controls come first, then texts and language, the
		/// first update state, the collection bindings, account, reward, credential and watch
		/// setup, layout, and the play button state. Event hooks come last.
		/// </summary>
		public MainWindow()
		{
			// Creates every control declared in the XAML and fills the named fields such as
			// icLauncherEquipment. Any line below that touches those fields would find them null
			// if it ran before this call.
			InitializeComponent();
			AddAccountTranslations();
			AddWatchAccountTranslations();
			LoadLauncherLanguage();
			// Passes the same key that currentUpdateStateKey starts with, along with a progress of
			// 0.0, two empty texts and false. The window therefore opens in the waiting state
			// before any check has run.
			SetUpdateState("update.waiting", 0.0, "", "", false);
			// Both item controls share the one LauncherEquipmentSlots instance, so a single Add or
			// Clear refreshes the launcher and account page equipment lists together.
			icLauncherEquipment.ItemsSource = LauncherEquipmentSlots;
			icAccountPageEquipment.ItemsSource = LauncherEquipmentSlots;
			// The four ItemsSource assignments happen before BuildMonthlyRewards and the other
			// setup calls. Items those calls add to these collections therefore reach controls
			// that are already listening for CollectionChanged.
			icMonthlyRewards.ItemsSource = MonthlyRewardDays;
			icAccountPageLastLogins.ItemsSource = AccountLastLogins;
			// Called with null here, before any reward data has been stored.
			BuildMonthlyRewards(null);
			ResetLauncherAccountUi();
			UpdateStartupCredentialSlotButtons(null);
			InitWatchAccounts();
			AjustarResolucao();
			// Runs after all the other setup calls. At this point updateCompleto still holds its
			// default of false unless one of those calls changed it.
			UpdatePlayButtonState();
			// Loaded is raised after construction, once the window is part of the visual tree.
			// MainWindow_Loaded can therefore count on all of the setup above having run.
			Loaded += MainWindow_Loaded;
			// An anonymous delegate cannot be removed with -= later, so this handler stays
			// attached for the window's lifetime. Closed is raised once, after the window has
			// closed.
			Closed += delegate
			{
				// Runs on close whether the window was shut by the user or by code, so the
				// single-instance hold is released on every normal close of this window.
				App.ReleaseLauncherSingleInstance();
			};
		}
	}
}

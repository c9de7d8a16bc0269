/*
 * Runs the "my accounts" panel, where the user adds game accounts to track. The add form sends a
 * login and password once to the launcher API's "watch/add" endpoint. Only the returned key is
 * kept, in watchStore, which is written to a per-user encrypted file in local app data and read
 * back by LoadWatchedAccounts. Navigation, refresh and language handlers redraw the cards from
 * watchStore and then await RefreshWatchedAccountsAsync. The rest of the file registers the
 * panel's texts in launcherTexts for seven languages and provides HTTP helpers for update
 * downloads that retry on server errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CalvoTia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Works as a toggle for the add form. If the form is already open, it behaves exactly like
        /// Cancel. Otherwise it opens the form with ShowWatchAddForm(null).
        /// </summary>
        private void WatchAdd_Click(object sender, RoutedEventArgs e)
        {
            // When the form is already visible, this branch closes it through the cancel handler,
            // so the fields and the status line are also cleared rather than only hidden.
            if (panelWatchAddForm.Visibility == Visibility.Visible)
            {
                WatchAddCancel_Click(sender, e);
                return;
            }

            ShowWatchAddForm(null);
        }

        /// <summary>
        /// Closes the add form and wipes both inputs. Passing a null message to SetWatchAddStatus
        /// collapses the status label, so an old error does not show the next time the form opens.
        /// </summary>
        private void WatchAddCancel_Click(object sender, RoutedEventArgs e)
        {
            panelWatchAddForm.Visibility = Visibility.Collapsed;
            txtWatchLogin.Text = "";
            txtWatchPassword.Clear();
            SetWatchAddStatus(null, false);
        }

        /// <summary>
        /// Shows the login placeholder only while the box is empty, so the hint text stands in for
        /// a watermark.
        /// </summary>
        private void WatchLogin_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null check covers the event firing while the window is still being built, before
            // the placeholder element has been assigned.
            if (lblWatchLoginPlaceholder != null)
            {
                lblWatchLoginPlaceholder.Visibility = string.IsNullOrEmpty(txtWatchLogin.Text) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Does the same job as the login handler for the password box. PasswordBox has no Text
        /// property, so this reads Password instead.
        /// </summary>
        private void WatchPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (lblWatchPasswordPlaceholder != null)
            {
                lblWatchPasswordPlaceholder.Visibility = string.IsNullOrEmpty(txtWatchPassword.Password) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Lets Enter in either field submit the form. Every other key is ignored.
        /// </summary>
        private void WatchAddField_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            // The key is marked handled so it goes no further, and then the same confirm path as
            // the button runs. KeyEventArgs derives from RoutedEventArgs, so it can be passed
            // straight through.
            e.Handled = true;
            WatchAddConfirm_Click(sender, e);
        }

        /// <summary>
        /// Validates the form, sends the credentials to the server, and on success replaces or adds
        /// the stored entry for that login, saves it, and refreshes the list. The button stays
        /// disabled from the start of the request until the finally block.
        /// </summary>
        private async void WatchAddConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Enter goes through this handler as well, so this check stops a second request from
            // starting while the first one is still running.
            if (!btnWatchAddConfirm.IsEnabled)
            {
                return;
            }

            string login = txtWatchLogin.Text.Trim();
            string password = txtWatchPassword.Password;
            // The login is trimmed but the password is not. For example, " ab " becomes "ab" and
            // is rejected for being shorter than 3 characters.
            if (login.Length < 3 || password.Length < 3)
            {
                SetWatchAddStatus(T("watch.fillFields"), true);
                return;
            }

            // Logins are matched ignoring case, so "Player" and "player" count as the same
            // account.
            var existing = watchStore.Accounts.FirstOrDefault(entry => entry.Login.Equals(login, StringComparison.OrdinalIgnoreCase));
            // An entry counts as having a problem only when a status is recorded for its key and
            // that status is not "ok". An entry with no status yet is treated as healthy.
            bool existingHasProblem = existing != null
                && watchStatusByKey.TryGetValue(existing.Key, out WatchAccountStatus existingStatus)
                && existingStatus.State != "ok";
            if (existing != null && !existingHasProblem)
            {
                // Conta saudavel ja na lista: nada a fazer aqui.
                SetWatchAddStatus(T("watch.duplicate"), true);
                return;
            }
            // The limit applies only to logins that are not on the list yet. Re-adding a problem
            // account replaces its entry, so the list does not grow.
            if (existing == null && watchStore.Accounts.Count >= WatchAccountsMaxSaved)
            {
                // The "watch.limit" text has a {0} placeholder, which is filled here with
                // WatchAccountsMaxSaved.
                SetWatchAddStatus(string.Format(T("watch.limit"), WatchAccountsMaxSaved), true);
                return;
            }

            btnWatchAddConfirm.IsEnabled = false;
            SetWatchAddStatus(T("watch.adding"), false);

            try
            {
                // A senha vai uma vez, agora, e morre aqui: o servidor so devolve a chave.
                var result = await LauncherApiPost<WatchAddResponse>("watch/add", new
                {
                    login,
                    password
                });

                // Success needs Ok to be true and a key that is not blank. A null result drops to
                // the error mapping below, where it gets the generic message.
                if (result?.Ok == true && !string.IsNullOrWhiteSpace(result.Key))
                {
                    // The login returned by the server is preferred over the one the user typed.
                    // The stored entry and the duplicate removal below both use it.
                    string accountLogin = string.IsNullOrWhiteSpace(result.Login) ? login : result.Login;
                    // Conta que estava com problema (chave vencida/recusada) e voltou a dar
                    // certo com uma chave nova: a entrada antiga sai para a nova entrar, e o
                    // status velho vai junto senao o cartao ficaria eternamente vencido.
                    watchStore.Accounts.RemoveAll(entry => entry.Login.Equals(accountLogin, StringComparison.OrdinalIgnoreCase));
                    watchStore.Accounts.Add(new WatchedAccountEntry
                    {
                        Login = accountLogin,
                        Key = result.Key,
                        AddedAt = DateTimeOffset.Now,
                        ExpiresAt = result.ExpiresAt ?? DateTimeOffset.Now.AddDays(30)
                    });
                    // The list is saved before it is redrawn. If saving fails, the failure is only
                    // logged and the new entry stays in memory.
                    SaveWatchedAccounts();

                    txtWatchLogin.Text = "";
                    panelWatchAddForm.Visibility = Visibility.Collapsed;
                    SetWatchAddStatus(null, false);
                    RenderWatchedAccounts();
                    // The cards are drawn first from stored data, and only then does the status
                    // refresh run, so the new account shows at once.
                    await RefreshWatchedAccountsAsync(false);
                    return;
                }

                // Two server error codes get their own messages: "invalid_credentials" and
                // "not_found". Any other value, including an empty one, gets the generic error
                // text.
                string error = result?.Error ?? "";
                SetWatchAddStatus(
                    error == "invalid_credentials" ? T("watch.invalidCredentials") :
                    error == "not_found" ? T("watch.unavailable") :
                    T("watch.error"),
                    true);
            }
            catch (Exception ex)
            {
                // Any exception from the call, such as a network failure or an unreadable reply,
                // is logged with its message and shown as the generic error.
                Log("Minhas contas: erro ao adicionar conta: " + ex.Message);
                SetWatchAddStatus(T("watch.error"), true);
            }
            finally
            {
                // The password box is cleared whichever way the request ends, and the button is
                // re-enabled. Early returns before the try block leave the password in place.
                txtWatchPassword.Clear();
                btnWatchAddConfirm.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows a message, or collapses the label when the message is null or empty. Errors are
        /// drawn in a reddish tone and progress messages in a muted tan. A new brush is created on
        /// each call.
        /// </summary>
        private void SetWatchAddStatus(string message, bool isError)
        {
            lblWatchAddStatus.Text = message ?? "";
            lblWatchAddStatus.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
            lblWatchAddStatus.Foreground = new SolidColorBrush(isError
                ? Color.FromRgb(255, 138, 122)
                : Color.FromRgb(179, 165, 140));
        }

        /// <summary>
        /// Hides the web, home, account and inline vault views and shows the accounts grid. It
        /// draws the stored cards right away and then awaits a live refresh.
        /// </summary>
        private async void WatchAccountsNav_Click(object sender, RoutedEventArgs e)
        {
            gridWeb.Visibility = Visibility.Collapsed;
            gridHome.Visibility = Visibility.Collapsed;
            gridAccount.Visibility = Visibility.Collapsed;
            panelInlineInventoryVault.Visibility = Visibility.Collapsed;
            gridWatchAccounts.Visibility = Visibility.Visible;

            RenderWatchedAccounts();
            await RefreshWatchedAccountsAsync(false);
        }

        /// <summary>
        /// The refresh button stays disabled while the refresh runs, which blocks overlapping
        /// refreshes from repeated clicks. The finally block turns it back on even if the refresh
        /// throws.
        /// </summary>
        private async void WatchAccountsRefresh_Click(object sender, RoutedEventArgs e)
        {
            btnWatchRefresh.IsEnabled = false;
            try
            {
                await RefreshWatchedAccountsAsync(false);
            }
            finally
            {
                btnWatchRefresh.IsEnabled = true;
            }
        }

        /// <summary>
        /// Fills every static label on the panel through T in the current language. It then redraws
        /// the cards, because their texts also come from T.
        /// </summary>
        private void ApplyWatchAccountsLanguage()
        {
            btnNavWatchAccounts.Content = T("nav.watchAccounts");
            btnTopWatchAccounts.Content = T("nav.watchAccounts");
            lblWatchPageTitle.Text = T("watch.title");
            btnWatchBackHome.Content = T("button.backHome");
            btnWatchRefresh.Content = T("button.refresh");
            lblWatchTitle.Text = T("watch.title");
            lblWatchSubtitle.Text = T("watch.subtitle");
            lblWatchAddButton.Text = T("watch.add");
            lblWatchCapCharacter.Text = T("watch.capCharacter");
            lblWatchCapMap.Text = T("watch.capMap");
            lblWatchCapServer.Text = T("watch.capServer");
            lblWatchCapTime.Text = T("watch.capTime");
            lblWatchCapAlert.Text = T("watch.capAlert");
            lblWatchAddTitle.Text = T("watch.addTitle");
            lblWatchAddHint.Text = T("watch.addHint");
            lblWatchLoginPlaceholder.Text = T("watch.loginHint");
            lblWatchPasswordPlaceholder.Text = T("watch.passwordHint");
            btnWatchAddConfirm.Content = T("watch.addConfirm");
            btnWatchAddCancel.Content = T("watch.cancel");
            lblWatchFootnote.Text = T("watch.footnote");
            RenderWatchedAccounts();
        }

        /// <summary>
        /// Returns the path of launcher_watch_accounts.json in a "TorteLix" folder under the user's
        /// local app data. CreateDirectory does nothing if the folder already exists, so load and
        /// save can call this without checking first.
        /// </summary>
        private static string GetWatchedAccountsFile()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TorteLix");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "launcher_watch_accounts.json");
        }

        /// <summary>
        /// The file holds Base64 text of UTF-8 JSON, encrypted with DPAPI for the current Windows
        /// user. Only that same user on the same machine can decrypt it.
        /// </summary>
        private WatchedAccountsStore LoadWatchedAccounts()
        {
            try
            {
                string path = GetWatchedAccountsFile();
                // A missing file is not an error, since it is simply the state before the first
                // account is added. It returns an empty store.
                if (!File.Exists(path))
                {
                    return new WatchedAccountsStore();
                }

                byte[] encryptedBytes = Convert.FromBase64String(File.ReadAllText(path));
                byte[] bytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
                // If deserialization yields null, a new store is used, so the code below always
                // has an object to work with.
                var store = JsonSerializer.Deserialize<WatchedAccountsStore>(Encoding.UTF8.GetString(bytes), LauncherJsonOptions) ?? new WatchedAccountsStore();
                // Entries with a blank login or key are dropped, and the list is cut to
                // WatchAccountsMaxSaved. For example, with a limit of 5, six valid saved entries
                // load as the first five in file order.
                store.Accounts = (store.Accounts ?? new List<WatchedAccountEntry>())
                    .Where(entry => !string.IsNullOrWhiteSpace(entry.Login) && !string.IsNullOrWhiteSpace(entry.Key))
                    .Take(WatchAccountsMaxSaved)
                    .ToList();
                // Lista salva antes do aviso de queda nao traz a propriedade: garante a lista.
                store.AlertLogins ??= new List<string>();
                return store;
            }
            catch (Exception ex)
            {
                // Any failure, such as bad Base64, a file from another user, or corrupt JSON, ends
                // up here and returns an empty store. The next save then overwrites the file with
                // that empty list.
                Log("Minhas contas: lista salva ilegivel: " + ex.Message);
                return new WatchedAccountsStore();
            }
        }

        /// <summary>
        /// Writes the whole watchStore, alert logins included, as a single blob. It mirrors
        /// LoadWatchedAccounts step for step: JSON, then UTF-8, then DPAPI with CurrentUser scope,
        /// then Base64. Failures are only logged, so the caller keeps its in-memory changes.
        /// </summary>
        private void SaveWatchedAccounts()
        {
            try
            {
                string json = JsonSerializer.Serialize(watchStore, LauncherJsonOptions);
                byte[] bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser);
                // WriteAllText replaces the previous file completely instead of appending to it.
                File.WriteAllText(GetWatchedAccountsFile(), Convert.ToBase64String(bytes));
            }
            catch (Exception ex)
            {
                Log("Minhas contas: erro ao salvar a lista: " + ex.Message);
            }
        }

        /// <summary>
        /// Merges the panel's texts into launcherTexts. Each row holds one text per language, in
        /// the same column order as the languages array. For example, column 1 is "en-US", so
        /// "watch.add" becomes "ADD ACCOUNT" there. Existing keys are overwritten.
        /// </summary>
        private void AddWatchAccountTranslations()
        {
            // This array fixes the column order for every row below. Adding a language means
            // appending it here and adding a text at the same position in every row.
            string[] languages = new[] { "pt-BR", "en-US", "es-ES", "ko-KR", "zh-CN", "vi-VN", "ru-RU" };
            var watchTexts = new Dictionary<string, string[]>
            {
                ["nav.watchAccounts"] = new[] { "MINHAS CONTAS", "MY ACCOUNTS", "MIS CUENTAS", "내 계정", "我的账号", "TÀI KHOẢN", "МОИ АККАУНТЫ" },
                ["watch.title"] = new[] { "MINHAS CONTAS", "MY ACCOUNTS", "MIS CUENTAS", "내 계정", "我的账号", "TÀI KHOẢN CỦA TÔI", "МОИ АККАУНТЫ" },
                ["watch.subtitle"] = new[] { "Quais contas estão no jogo, em que mapa e há quanto tempo.", "Which accounts are in game, on which map and for how long.", "Qué cuentas están en el juego, en qué mapa y desde hace cuánto.", "어떤 계정이 접속 중인지, 어느 맵에서 얼마나 오래 있는지 보여줍니다.", "查看哪些账号在游戏中、在哪张地图、在线多久。", "Tài khoản nào đang trong game, ở bản đồ nào và bao lâu.", "Какие аккаунты в игре, на какой карте и как долго." },
                ["watch.add"] = new[] { "ADICIONAR CONTA", "ADD ACCOUNT", "AÑADIR CUENTA", "계정 추가", "添加账号", "THÊM TÀI KHOẢN", "ДОБАВИТЬ АККАУНТ" },
                ["watch.summary"] = new[] { "{0} DE {1} NO JOGO", "{0} OF {1} IN GAME", "{0} DE {1} EN EL JUEGO", "{1}개 중 {0}개 접속 중", "{1} 个中 {0} 个在线", "{0}/{1} ĐANG TRONG GAME", "В ИГРЕ {0} ИЗ {1}" },
                ["watch.updatedAt"] = new[] { "atualiza a cada 60 s  ·  {0}", "refreshes every 60 s  ·  {0}", "se actualiza cada 60 s  ·  {0}", "60초마다 갱신  ·  {0}", "每 60 秒刷新  ·  {0}", "cập nhật mỗi 60 giây  ·  {0}", "обновление каждые 60 с  ·  {0}" },
                ["watch.refreshEvery"] = new[] { "atualiza a cada 60 s", "refreshes every 60 s", "se actualiza cada 60 s", "60초마다 갱신", "每 60 秒刷新", "cập nhật mỗi 60 giây", "обновление каждые 60 с" },
                ["watch.capCharacter"] = new[] { "PERSONAGEM NO JOGO", "CHARACTER IN GAME", "PERSONAJE EN EL JUEGO", "접속 캐릭터", "游戏角色", "NHÂN VẬT TRONG GAME", "ПЕРСОНАЖ В ИГРЕ" },
                ["watch.capMap"] = new[] { "MAPA", "MAP", "MAPA", "맵", "地图", "BẢN ĐỒ", "КАРТА" },
                ["watch.capServer"] = new[] { "SERVIDOR", "SERVER", "SERVIDOR", "서버", "服务器", "MÁY CHỦ", "СЕРВЕР" },
                ["watch.capTime"] = new[] { "TEMPO ONLINE", "TIME ONLINE", "TIEMPO ONLINE", "접속 시간", "在线时长", "THỜI GIAN ONLINE", "ВРЕМЯ В СЕТИ" },
                ["watch.capAlert"] = new[] { "AVISO", "ALERT", "AVISO", "알림", "提醒", "CẢNH BÁO", "СИГНАЛ" },
                ["watch.session"] = new[] { "ESTA SESSÃO", "THIS SESSION", "ESTA SESIÓN", "현재 세션", "当前会话", "PHIÊN NÀY", "ЭТА СЕССИЯ" },
                ["watch.account"] = new[] { "conta {0}", "account {0}", "cuenta {0}", "계정 {0}", "账号 {0}", "tài khoản {0}", "аккаунт {0}" },
                ["watch.loading"] = new[] { "atualizando...", "refreshing...", "actualizando...", "갱신 중...", "刷新中...", "đang cập nhật...", "обновление..." },
                ["watch.noCharacter"] = new[] { "sem personagem", "no character", "sin personaje", "캐릭터 없음", "没有角色", "chưa có nhân vật", "нет персонажа" },
                ["watch.position"] = new[] { "posição {0}, {1}", "position {0}, {1}", "posición {0}, {1}", "좌표 {0}, {1}", "坐标 {0}, {1}", "vị trí {0}, {1}", "позиция {0}, {1}" },
                ["watch.lastMap"] = new[] { "último mapa visto", "last map seen", "último mapa visto", "마지막으로 있던 맵", "最后所在地图", "bản đồ cuối cùng", "последняя карта" },
                ["watch.mapNumber"] = new[] { "Mapa {0}", "Map {0}", "Mapa {0}", "맵 {0}", "地图 {0}", "Bản đồ {0}", "Карта {0}" },
                ["watch.online"] = new[] { "ONLINE", "ONLINE", "ONLINE", "접속 중", "在线", "ONLINE", "В СЕТИ" },
                ["watch.onlineSince"] = new[] { "online desde {0}", "online since {0}", "online desde {0}", "{0}부터 접속", "{0} 起在线", "online từ {0}", "в сети с {0}" },
                ["watch.offline"] = new[] { "OFFLINE", "OFFLINE", "OFFLINE", "오프라인", "离线", "OFFLINE", "НЕ В СЕТИ" },
                ["watch.offlineFor"] = new[] { "saiu há {0} · {1}", "left {0} ago · {1}", "salió hace {0} · {1}", "{0} 전 종료 · {1}", "{0} 前离线 · {1}", "thoát {0} trước · {1}", "вышел {0} назад · {1}" },
                ["watch.dropped"] = new[] { "CAIU", "DROPPED", "SE CAYÓ", "접속 끊김", "已掉线", "BỊ NGẮT", "ВЫЛЕТЕЛ" },
                ["watch.droppedAt"] = new[] { "às {0}", "at {0}", "a las {0}", "{0}에 끊김", "于 {0}", "lúc {0}", "в {0}" },
                ["watch.dropNotice"] = new[] { "{0} caiu às {1}", "{0} dropped at {1}", "{0} se cayó a las {1}", "{0} 접속 끊김 ({1})", "{0} 于 {1} 掉线", "{0} bị ngắt lúc {1}", "{0} вылетел в {1}" },
                ["watch.alert"] = new[] { "AVISAR SE CAIR", "ALERT ON DROP", "AVISAR SI CAE", "끊기면 알림", "掉线提醒", "BÁO KHI RỚT", "СИГНАЛ ПРИ ВЫЛЕТЕ" },
                ["watch.alertTip"] = new[] { "Toca um som e pisca o launcher na barra de tarefas quando esta conta sair do jogo.", "Plays a sound and flashes the launcher on the taskbar when this account leaves the game.", "Suena un aviso y el launcher parpadea en la barra de tareas cuando esta cuenta sale del juego.", "이 계정이 게임에서 나가면 소리가 나고 작업 표시줄의 런처가 깜박입니다.", "该账号离开游戏时会播放提示音，并在任务栏闪烁启动器。", "Phát âm thanh và nhấp nháy launcher trên thanh tác vụ khi tài khoản này thoát game.", "Звуковой сигнал и мигание лаунчера на панели задач, когда этот аккаунт выходит из игры." },
                ["watch.remove"] = new[] { "Remover da lista", "Remove from list", "Quitar de la lista", "목록에서 제거", "从列表移除", "Xóa khỏi danh sách", "Убрать из списка" },
                ["watch.removeConfirm"] = new[] { "REMOVER?", "REMOVE?", "¿QUITAR?", "제거?", "移除？", "XÓA?", "УБРАТЬ?" },
                ["watch.expired"] = new[] { "chave vencida", "key expired", "clave vencida", "키 만료", "密钥已过期", "khóa hết hạn", "ключ истёк" },
                ["watch.expiredHint"] = new[] { "Passaram 30 dias desde que ela foi adicionada. Entre de novo para voltar a acompanhar.", "30 days have passed since it was added. Sign in again to keep tracking it.", "Pasaron 30 días desde que se añadió. Entra de nuevo para seguir viéndola.", "추가한 지 30일이 지났습니다. 다시 로그인하면 계속 확인할 수 있습니다.", "添加已满 30 天，重新登录即可继续查看。", "Đã 30 ngày kể từ khi thêm. Đăng nhập lại để tiếp tục theo dõi.", "Прошло 30 дней с момента добавления. Войдите снова, чтобы продолжить." },
                ["watch.invalid"] = new[] { "chave recusada", "key rejected", "clave rechazada", "키 거부됨", "密钥无效", "khóa bị từ chối", "ключ отклонён" },
                ["watch.invalidHint"] = new[] { "O servidor não reconheceu a chave. Entre de novo para voltar a acompanhar.", "The server did not recognize the key. Sign in again to keep tracking it.", "El servidor no reconoció la clave. Entra de nuevo para seguir viéndola.", "서버가 키를 인식하지 못했습니다. 다시 로그인하세요.", "服务器无法识别该密钥，请重新登录。", "Máy chủ không nhận ra khóa. Hãy đăng nhập lại để tiếp tục theo dõi.", "Сервер не распознал ключ. Войдите снова, чтобы продолжить." },
                ["watch.relogin"] = new[] { "ENTRAR DE NOVO", "SIGN IN AGAIN", "ENTRAR DE NUEVO", "다시 로그인", "重新登录", "ĐĂNG NHẬP LẠI", "ВОЙТИ СНОВА" },
                ["watch.addTitle"] = new[] { "ADICIONAR OUTRA CONTA", "ADD ANOTHER ACCOUNT", "AÑADIR OTRA CUENTA", "다른 계정 추가", "添加其他账号", "THÊM TÀI KHOẢN KHÁC", "ДОБАВИТЬ ДРУГОЙ АККАУНТ" },
                ["watch.addHint"] = new[] { "A senha é usada só agora, para gerar a chave. Ela não fica salva.", "The password is only used now, to create the key. It is not saved.", "La contraseña solo se usa ahora, para crear la clave. No se guarda.", "비밀번호는 키를 만들 때만 쓰이며 저장되지 않습니다.", "密码只用于生成密钥，不会保存。", "Mật khẩu chỉ dùng lúc này để tạo khóa và không được lưu.", "Пароль нужен только сейчас, чтобы создать ключ. Он не сохраняется." },
                ["watch.loginHint"] = new[] { "login da conta", "account login", "usuario de la cuenta", "계정 아이디", "账号", "tên đăng nhập", "логин аккаунта" },
                ["watch.passwordHint"] = new[] { "senha", "password", "contraseña", "비밀번호", "密码", "mật khẩu", "пароль" },
                ["watch.addConfirm"] = new[] { "ADICIONAR", "ADD", "AÑADIR", "추가", "添加", "THÊM", "ДОБАВИТЬ" },
                ["watch.cancel"] = new[] { "CANCELAR", "CANCEL", "CANCELAR", "취소", "取消", "HỦY", "ОТМЕНА" },
                ["watch.fillFields"] = new[] { "Digite o login e a senha da conta.", "Enter the account login and password.", "Escribe el usuario y la contraseña de la cuenta.", "계정 아이디와 비밀번호를 입력하세요.", "请输入账号和密码。", "Nhập tên đăng nhập và mật khẩu.", "Введите логин и пароль аккаунта." },
                ["watch.adding"] = new[] { "Conferindo a conta...", "Checking the account...", "Comprobando la cuenta...", "계정 확인 중...", "正在验证账号...", "Đang kiểm tra tài khoản...", "Проверка аккаунта..." },
                ["watch.invalidCredentials"] = new[] { "Login ou senha incorretos.", "Wrong login or password.", "Usuario o contraseña incorrectos.", "아이디 또는 비밀번호가 올바르지 않습니다.", "账号或密码错误。", "Sai tên đăng nhập hoặc mật khẩu.", "Неверный логин или пароль." },
                ["watch.duplicate"] = new[] { "Essa conta já está na lista.", "This account is already on the list.", "Esa cuenta ya está en la lista.", "이미 목록에 있는 계정입니다.", "该账号已在列表中。", "Tài khoản này đã có trong danh sách.", "Этот аккаунт уже в списке." },
                ["watch.limit"] = new[] { "A lista aceita até {0} contas.", "The list holds up to {0} accounts.", "La lista admite hasta {0} cuentas.", "목록에는 최대 {0}개 계정까지 넣을 수 있습니다.", "列表最多 {0} 个账号。", "Danh sách tối đa {0} tài khoản.", "В списке может быть до {0} аккаунтов." },
                ["watch.error"] = new[] { "Não foi possível falar com o servidor. Tente de novo em instantes.", "Could not reach the server. Try again in a moment.", "No se pudo conectar con el servidor. Inténtalo de nuevo en unos instantes.", "서버에 연결할 수 없습니다. 잠시 후 다시 시도하세요.", "无法连接服务器，请稍后再试。", "Không kết nối được máy chủ. Hãy thử lại sau.", "Не удалось связаться с сервером. Попробуйте чуть позже." },
                ["watch.unavailable"] = new[] { "O servidor ainda não tem o Minhas contas.", "The server does not have My accounts yet.", "El servidor todavía no tiene Mis cuentas.", "서버에 아직 내 계정 기능이 없습니다.", "服务器暂未开放“我的账号”。", "Máy chủ chưa có Tài khoản của tôi.", "На сервере пока нет «Моих аккаунтов»." },
                ["watch.empty"] = new[] { "Nenhuma conta na lista. Clique em ADICIONAR CONTA para acompanhar outra conta.", "No accounts on the list. Click ADD ACCOUNT to track another account.", "No hay cuentas en la lista. Pulsa AÑADIR CUENTA para seguir otra cuenta.", "목록에 계정이 없습니다. 계정 추가를 눌러 다른 계정을 확인하세요.", "列表中没有账号。点击“添加账号”来查看其他账号。", "Chưa có tài khoản nào. Bấm THÊM TÀI KHOẢN để theo dõi tài khoản khác.", "В списке нет аккаунтов. Нажмите «ДОБАВИТЬ АККАУНТ», чтобы следить за другим аккаунтом." },
                ["watch.footnote"] = new[] { "Cada conta adicionada guarda só uma chave de leitura: ela mostra status, mapa e tempo online, não coleta prêmio, não troca classe, não abre baú e vence em 30 dias. O mapa vem do último salvamento do personagem no servidor.", "Each added account keeps only a read-only key: it shows status, map and time online, cannot claim rewards, change class or open the vault, and expires in 30 days. The map comes from the character's last save on the server.", "Cada cuenta añadida guarda solo una clave de lectura: muestra estado, mapa y tiempo online, no recoge premios, no cambia de clase, no abre el baúl y vence en 30 días. El mapa viene del último guardado del personaje en el servidor.", "추가한 계정에는 읽기 전용 키만 저장됩니다. 상태, 맵, 접속 시간만 볼 수 있으며 보상 수령, 클래스 변경, 창고 열기는 할 수 없고 30일 후 만료됩니다. 맵은 서버에 마지막으로 저장된 캐릭터 위치입니다.", "每个添加的账号只保存一个只读密钥：只能查看状态、地图和在线时长，不能领取奖励、更换职业或打开仓库，30 天后过期。地图来自服务器上角色最后一次保存的位置。", "Mỗi tài khoản thêm vào chỉ lưu một khóa chỉ đọc: xem trạng thái, bản đồ và thời gian online, không nhận thưởng, không đổi class, không mở rương và hết hạn sau 30 ngày. Bản đồ lấy từ lần lưu nhân vật gần nhất trên máy chủ.", "Для каждого добавленного аккаунта хранится только ключ для чтения: он показывает статус, карту и время в сети, не получает награды, не меняет класс, не открывает хранилище и истекает через 30 дней. Карта берётся из последнего сохранения персонажа на сервере." }
            };

            // The loop is bounded by both lengths, so a short row leaves the remaining languages
            // unchanged. A language that launcherTexts does not contain is skipped rather than
            // created.
            foreach (var pair in watchTexts)
            {
                for (int i = 0; i < languages.Length && i < pair.Value.Length; i++)
                {
                    if (launcherTexts.TryGetValue(languages[i], out var texts))
                    {
                        texts[pair.Key] = pair.Value[i];
                    }
                }
            }
        }

        /// <summary>
        /// Points to event_schedules_full.json in the application's base directory. The path is
        /// recomputed on every access.
        /// </summary>
        private string scheduleFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "event_schedules_full.json");
        /// <summary>
        /// Builds the client used for update traffic. It limits connections to TLS 1.2 or 1.3,
        /// accepts gzip, deflate and Brotli responses, and gives each request 30 seconds.
        /// </summary>
        private static HttpClient CreateUpdateHttpClient()
        {
            // ServicePointManager is process-wide, so this setting also affects the legacy
            // WebRequest stack, not only this handler.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            var handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate | DecompressionMethods.Brotli,
                CheckCertificateRevocationList = false,
                SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13
            };

            var httpClient = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
            // Every request from this client sends "CalvoTia/1.0" as its user agent.
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("CalvoTia/1.0");
            return httpClient;
        }

        /// <summary>
        /// Downloads a URL as a string, making up to four attempts. A 5xx response on one of the
        /// first three attempts waits 1, 2 and then 3 seconds before retrying, so the worst case
        /// adds 6 seconds of waiting. A 4xx response, or a 5xx on the fourth attempt, throws
        /// through EnsureSuccessStatusCode.
        /// </summary>
        private static async Task<string> GetStringWithRetry(string url)
        {
            Exception lastError = null;
            for (int attempt = 0; attempt < 4; attempt++)
            {
                using HttpResponseMessage response = await UpdateHttpClient.GetAsync(url, HttpCompletionOption.ResponseContentRead);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }

                // Only server errors are retried. Client errors like 404 fall through at once,
                // because retrying would give the same answer.
                if ((int)response.StatusCode >= 500 && attempt < 3)
                {
                    lastError = new InvalidOperationException($"HTTP {(int)response.StatusCode} {response.ReasonPhrase}");
                    await Task.Delay(1000 * (attempt + 1));
                    continue;
                }

                response.EnsureSuccessStatusCode();
            }

            throw lastError ?? new InvalidOperationException("Falha desconhecida ao baixar o update.");
        }

        /// <summary>
        /// Works like GetStringWithRetry, but returns once the headers arrive and hands the open
        /// response to the caller. Only responses from failed attempts are disposed here.
        /// </summary>
        private static async Task<HttpResponseMessage> GetHeadersWithRetry(string url)
        {
            Exception lastError = null;
            for (int attempt = 0; attempt < 4; attempt++)
            {
                // A GET that returns once the headers are in: the caller streams the body from it.
                // The response is not disposed on success; the caller owns it and must dispose it.
                HttpResponseMessage response = await UpdateHttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                if (response.IsSuccessStatusCode)
                {
                    return response;
                }

                if ((int)response.StatusCode >= 500 && attempt < 3)
                {
                    // A failed attempt's response is disposed before the retry, so its connection
                    // is released. Only the successful response escapes from this method.
                    response.Dispose();
                    lastError = new InvalidOperationException($"HTTP {(int)response.StatusCode} {response.ReasonPhrase}");
                    await Task.Delay(1000 * (attempt + 1));
                    continue;
                }

                response.EnsureSuccessStatusCode();
                return response;
            }

            throw lastError ?? new InvalidOperationException("Falha desconhecida ao verificar o update.");
        }
    }
}

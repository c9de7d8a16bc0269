/*
 * Backs a settings dialog that loads launcher options from a colon-separated text file beside the
 * executable into its controls, and writes them back when the user applies. The constructor first
 * fills the controls with defaults, then overrides them from the file, and only afterwards sets
 * translated captions chosen by the culture name passed in. Applying may replace the chosen
 * resolution with the largest listed one that fits the primary screen. It then rewrites the whole
 * file, saves the event-window preference through a separate preferences store, and closes with a
 * true dialog result; cancelling closes with false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalvoTia
{
    public partial class Opcoes : Window
    {
        /// <summary>
        /// Full path of the options file, built from the application base directory rather than the
        /// working directory, so reads and writes reach the same file wherever the launcher is
        /// started from.
        /// </summary>
        private readonly string optionFile;
        /// <summary>
        /// Culture name that picks the caption set in T; it affects only the dialog's own text, not
        /// the game language code written to the file.
        /// </summary>
        private readonly string launcherLanguage;

        /// <summary>
        /// With no argument the captions are Portuguese. InitializeComponent must run first because
        /// both later steps touch named controls, and launcherLanguage is set before loading
        /// because a read-error message box raised there already calls T.
        /// </summary>
        public Opcoes(string language = "pt-BR")
        {
            InitializeComponent();
            launcherLanguage = language;
            optionFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LauncherOption.if");
            CarregarConfiguracoes();
            AplicarIdioma();
        }

        /// <summary>
        /// Looks up a caption by key for the current culture name. Any unlisted culture falls
        /// through to the Portuguese set, and an unknown key comes back unchanged, so a missing
        /// translation shows the raw key instead of throwing. For example, T("apply") returns
        /// "APPLY" for "en-US" and "APLICAR" for "fr-FR".
        /// </summary>
        private string T(string key)
        {
            switch (launcherLanguage)
            {
                case "en-US":
                    switch (key)
                    {
                        case "brand": return "SETTINGS";
                        case "title": return "CLIENT SETTINGS";
                        case "subtitle": return "Adjust how the game will start";
                        case "resolution": return "RESOLUTION";
                        case "language": return "LANGUAGE";
                        case "window": return "WINDOW MODE";
                        case "auto": return "AUTO RESOLUTION";
                        case "showEventsOnStart": return "SHOW EVENT WINDOW WHEN STARTING THE GAME";
                        case "cancel": return "CANCEL";
                        case "apply": return "APPLY";
                        // The error texts end in a label and a space because callers append the
                        // exception message directly after them.
                        case "readError": return "Could not read the configuration file.\n\nDetails: ";
                        case "saveError": return "Could not save the settings.\n\nCheck if the launcher has write permission in the folder.\n\nDetails: ";
                        default: return key;
                    }
                case "es-ES":
                    switch (key)
                    {
                        case "brand": return "AJUSTES";
                        case "title": return "CONFIGURACIÓN DEL CLIENTE";
                        case "subtitle": return "Ajusta cómo se iniciará el juego";
                        case "resolution": return "RESOLUCIÓN";
                        case "language": return "IDIOMA";
                        case "window": return "MODO VENTANA";
                        case "auto": return "AUTO RESOLUCIÓN";
                        case "showEventsOnStart": return "MOSTRAR EVENTOS AL INICIAR EL JUEGO";
                        case "cancel": return "CANCELAR";
                        case "apply": return "APLICAR";
                        case "readError": return "No fue posible leer el archivo de configuración.\n\nDetalles: ";
                        case "saveError": return "No fue posible guardar la configuración.\n\nVerifica si el launcher tiene permiso de escritura en la carpeta.\n\nDetalles: ";
                        default: return key;
                    }
                case "ko-KR":
                    switch (key)
                    {
                        case "brand": return "설정";
                        case "title": return "클라이언트 설정";
                        case "subtitle": return "게임 시작 방식을 조정하세요";
                        case "resolution": return "해상도";
                        case "language": return "언어";
                        case "window": return "창 모드";
                        case "auto": return "자동 해상도";
                        case "showEventsOnStart": return "게임 시작 시 이벤트 창 표시";
                        case "cancel": return "취소";
                        case "apply": return "적용";
                        case "readError": return "설정 파일을 읽을 수 없습니다.\n\n상세: ";
                        case "saveError": return "설정을 저장할 수 없습니다.\n\n런처가 폴더에 쓸 권한이 있는지 확인하세요.\n\n상세: ";
                        default: return key;
                    }
                case "zh-CN":
                    switch (key)
                    {
                        case "brand": return "设置";
                        case "title": return "客户端设置";
                        case "subtitle": return "调整游戏启动方式";
                        case "resolution": return "分辨率";
                        case "language": return "语言";
                        case "window": return "窗口模式";
                        case "auto": return "自动分辨率";
                        case "showEventsOnStart": return "启动游戏时显示活动窗口";
                        case "cancel": return "取消";
                        case "apply": return "应用";
                        case "readError": return "无法读取配置文件。\n\n详细信息: ";
                        case "saveError": return "无法保存设置。\n\n请检查启动器是否有该文件夹的写入权限。\n\n详细信息: ";
                        default: return key;
                    }
                case "vi-VN":
                    switch (key)
                    {
                        case "brand": return "CÀI ĐẶT";
                        case "title": return "CÀI ĐẶT CLIENT";
                        case "subtitle": return "Điều chỉnh cách trò chơi khởi động";
                        case "resolution": return "ĐỘ PHÂN GIẢI";
                        case "language": return "NGÔN NGỮ";
                        case "window": return "CHẾ ĐỘ CỬA SỔ";
                        case "auto": return "TỰ ĐỘNG ĐỘ PHÂN GIẢI";
                        case "showEventsOnStart": return "HIỂN THỊ CỬA SỔ SỰ KIỆN KHI BẮT ĐẦU TRÒ CHƠI";
                        case "cancel": return "HỦY";
                        case "apply": return "ÁP DỤNG";
                        case "readError": return "Không thể đọc tệp cấu hình.\n\nChi tiết: ";
                        case "saveError": return "Không thể lưu cấu hình.\n\nHãy kiểm tra launcher có quyền ghi trong thư mục hay không.\n\nChi tiết: ";
                        default: return key;
                    }
                case "ru-RU":
                    switch (key)
                    {
                        case "brand": return "НАСТРОЙКИ";
                        case "title": return "НАСТРОЙКИ КЛИЕНТА";
                        case "subtitle": return "Настройте запуск игры";
                        case "resolution": return "РАЗРЕШЕНИЕ";
                        case "language": return "ЯЗЫК";
                        case "window": return "ОКОННЫЙ РЕЖИМ";
                        case "auto": return "АВТО РАЗРЕШЕНИЕ";
                        case "showEventsOnStart": return "ПОКАЗЫВАТЬ ОКНО СОБЫТИЙ ПРИ ЗАПУСКЕ ИГРЫ";
                        case "cancel": return "ОТМЕНА";
                        case "apply": return "ПРИМЕНИТЬ";
                        case "readError": return "Не удалось прочитать файл настроек.\n\nДетали: ";
                        case "saveError": return "Не удалось сохранить настройки.\n\nПроверьте, есть ли у лаунчера право записи в папку.\n\nДетали: ";
                        default: return key;
                    }
                default:
                    switch (key)
                    {
                        case "brand": return "CONFIG";
                        case "title": return "CONFIGURAÇÕES DO CLIENTE";
                        case "subtitle": return "Ajuste como o jogo vai iniciar";
                        case "resolution": return "RESOLUÇÃO";
                        case "language": return "IDIOMA";
                        case "window": return "MODO JANELA";
                        case "auto": return "AUTO RESOLUÇÃO";
                        case "showEventsOnStart": return "MOSTRAR EVENTOS AO INICIAR O JOGO";
                        case "cancel": return "CANCELAR";
                        case "apply": return "APLICAR";
                        case "readError": return "Não foi possível ler o arquivo de configuração.\n\nDetalhes: ";
                        case "saveError": return "Não foi possível salvar as configurações.\n\nVerifique se o launcher tem permissão de escrita na pasta.\n\nDetalhes: ";
                        default: return key;
                    }
            }
        }

        /// <summary>
        /// Called once, from the constructor; the combo box entries are not translated here, since
        /// they hold resolutions and language names in their own languages.
        /// </summary>
        private void AplicarIdioma()
        {
            txtSettingsBrand.Text = T("brand");
            txtOptionsTitle.Text = T("title");
            txtOptionsSubtitle.Text = T("subtitle");
            txtResolutionLabel.Text = T("resolution");
            txtLanguageLabel.Text = T("language");
            checkBoxModoJanela.Content = T("window");
            checkBoxAutoResolucao.Content = T("auto");
            checkBoxShowEventsOnStart.Content = T("showEventsOnStart");
            btnCancelar.Content = T("cancel");
            btnAplicar.Content = T("apply");
        }

        /// <summary>
        /// Rebuilds both lists and resets every control to a default before reading the file, so
        /// keys absent from the file keep those defaults and a missing file leaves the whole dialog
        /// at defaults.
        /// </summary>
        private void CarregarConfiguracoes()
        {
            comboBoxResolucao.Items.Clear();
            // The order here is the contract with the file: DevModeIndex stores a position in this
            // array, so inserting or reordering entries changes which resolution an existing saved
            // index means. Each entry must begin with WIDTHxHEIGHT followed by a space, because
            // the auto-resolution search in btnAplicar_Click parses that prefix.
            string[] resolucoes =
            {
                "640x480 (4:3)",
                "800x600 (4:3)",
                "1024x768 (4:3)",
                "1152x864 (4:3)",
                "1280x720 (16:9)",
                "1280x800 (16:10)",
                "1280x1024 (5:4)",
                "1366x768 (16:9)",
                "1440x900 (16:10)",
                "1600x900 (16:9)",
                "1680x1050 (16:10)",
                "1920x1080 (16:9)",
                "1920x1200 (16:10)",
                "2560x1440 (16:9)",
                "2560x1600 (16:10)",
                "3840x2160 (16:9)"
            };
            foreach (string resolucao in resolucoes)
                comboBoxResolucao.Items.Add(resolucao);
            comboBoxResolucao.SelectedIndex = 0;

            comboBoxIdioma.Items.Clear();
            // The file stores these numeric codes, not list positions, and they skip 3 and 4, so a
            // saved value is matched through SelectClientLanguage rather than used as
            // SelectedIndex.
            comboBoxIdioma.Items.Add(new ClientLanguageOption(0, "English"));
            comboBoxIdioma.Items.Add(new ClientLanguageOption(1, "Español"));
            comboBoxIdioma.Items.Add(new ClientLanguageOption(2, "Português"));
            comboBoxIdioma.Items.Add(new ClientLanguageOption(5, "Tiếng Việt"));
            comboBoxIdioma.SelectedIndex = 0;

            checkBoxModoJanela.IsChecked = false;
            checkBoxAutoResolucao.IsChecked = true;
            // This preference does not come from the options file; it is loaded here and saved on
            // apply through LauncherUserPreferences.
            checkBoxShowEventsOnStart.IsChecked = LauncherUserPreferences.LoadShowEventsOnGameStart();

            // If the file exists but reading it fails, a warning is shown and every control keeps
            // its default, because all lines are read before any key is applied.
            if (File.Exists(optionFile))
            {
                try
                {
                    string[] linhas = File.ReadAllLines(optionFile);
                    foreach (string linha in linhas)
                    {
                        if (string.IsNullOrWhiteSpace(linha))
                            continue;
                        string linhaLimpa = linha.Trim();
                        // Splits at the first colon only, so a value may itself contain colons,
                        // and lines without a colon are skipped. For example, "  WindowMode : 1 "
                        // trims to the key WindowMode and the value 1.
                        int split = linhaLimpa.IndexOf(':');
                        if (split < 0)
                            continue;

                        string chave = linhaLimpa.Substring(0, split).Trim();
                        string valor = linhaLimpa.Substring(split + 1).Trim();

                        // Key matching is case-sensitive, and unknown keys, including the
                        // IsActiveWindow line written on save, are ignored; if a key repeats, its
                        // last valid line wins.
                        switch (chave)
                        {
                            case "DevModeIndex":
                                int dev;
                                // A non-numeric or out-of-range index leaves the first resolution
                                // selected instead of letting SelectedIndex reject it.
                                if (int.TryParse(valor, out dev) && dev >= 0 && dev < comboBoxResolucao.Items.Count)
                                    comboBoxResolucao.SelectedIndex = dev;
                                break;
                            case "WindowMode":
                                int win;
                                // Any number other than 1, such as 2, unchecks the box;
                                // non-numeric text leaves it at its default.
                                if (int.TryParse(valor, out win))
                                    checkBoxModoJanela.IsChecked = (win == 1);
                                break;
                            case "Language":
                                int lang;
                                // An unknown code, such as 3, ends up selecting the first entry
                                // through the fallback in SelectClientLanguage.
                                if (int.TryParse(valor, out lang))
                                    SelectClientLanguage(lang);
                                break;
                            case "AutoResolution":
                                int auto;
                                if (int.TryParse(valor, out auto))
                                    checkBoxAutoResolucao.IsChecked = (auto == 1);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(T("readError") + ex.Message,
                        "TorteLix Launcher",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Combo box item pairing a stored language code with its display name; ToString supplies
        /// the text the combo box shows.
        /// </summary>
        private sealed class ClientLanguageOption
        {
            public int Code { get; }
            public string Name { get; }

            public ClientLanguageOption(int code, string name)
            {
                Code = code;
                Name = name;
            }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Searches the items in order for the given code; code 5 selects the fourth entry, and a
        /// code with no match falls back to index 0.
        /// </summary>
        private void SelectClientLanguage(int languageCode)
        {
            for (int i = 0; i < comboBoxIdioma.Items.Count; i++)
            {
                ClientLanguageOption option = comboBoxIdioma.Items[i] as ClientLanguageOption;
                if (option != null && option.Code == languageCode)
                {
                    comboBoxIdioma.SelectedIndex = i;
                    return;
                }
            }
            comboBoxIdioma.SelectedIndex = 0;
        }

        /// <summary>
        /// Returns 0 when nothing is selected or the item is not a ClientLanguageOption, the same
        /// code as the first entry.
        /// </summary>
        private int GetSelectedClientLanguageCode()
        {
            ClientLanguageOption option = comboBoxIdioma.SelectedItem as ClientLanguageOption;
            return option != null ? option.Code : 0;
        }

        /// <summary>
        /// Builds the whole file from the current control state and overwrites it, so any lines or
        /// keys not listed below are lost on save.
        /// </summary>
        private void btnAplicar_Click(object sender, RoutedEventArgs e)
        {
            int resolucaoSelecionada = comboBoxResolucao.SelectedIndex;

            // With auto resolution on, the manual choice is replaced by the largest listed
            // resolution that fits the primary screen. The result is stored as a fixed index and
            // is only recalculated the next time the dialog is applied.
            if (checkBoxAutoResolucao.IsChecked == true)
            {
                // SystemParameters reports device-independent units, so on a scaled display these
                // are smaller than the pixel size; at 150% scaling a 1920x1080 screen reads as
                // 1280x720.
                int larguraTela = (int)SystemParameters.PrimaryScreenWidth;
                int alturaTela = (int)SystemParameters.PrimaryScreenHeight;

                // Widths never decrease down the list, so scanning from the end meets the largest
                // candidates first. For a 1600x900 screen, 3840x2160 through 1680x1050 are
                // rejected (1050 exceeds 900) and index 9, 1600x900, is chosen. If nothing fits,
                // the manual selection stays.
                for (int i = comboBoxResolucao.Items.Count - 1; i >= 0; i--)
                {
                    string item = comboBoxResolucao.Items[i]?.ToString();
                    if (string.IsNullOrEmpty(item))
                        continue;
                    try
                    {
                        // Takes the text before the first space and splits it at the x, so
                        // "1280x720 (16:9)" yields width 1280 and height 720; an entry without
                        // exactly one x is skipped.
                        string resStr = item.Split(' ')[0];
                        string[] dims = resStr.Split('x');
                        if (dims.Length != 2)
                            continue;

                        int largura;
                        int altura;
                        // Invariant culture keeps the parse independent of the user's regional
                        // number settings.
                        if (int.TryParse(dims[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out largura) &&
                            int.TryParse(dims[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out altura))
                        {
                            if (largura <= larguraTela && altura <= alturaTela)
                            {
                                resolucaoSelecionada = i;
                                break;
                            }
                        }
                    }
                    catch { }
                }
            }

            int modoJanela = checkBoxModoJanela.IsChecked == true ? 1 : 0;
            int autoResolution = checkBoxAutoResolucao.IsChecked == true ? 1 : 0;
            int language = GetSelectedClientLanguageCode();

            // The loader accepts these keys in any order; IsActiveWindow is always written as 1
            // and is not read back by this dialog.
            string[] linhasConfiguracao = new string[]
            {
                "DevModeIndex:" + resolucaoSelecionada,
                "WindowMode:" + modoJanela,
                "Language:" + language,
                "AutoResolution:" + autoResolution,
                "IsActiveWindow:1"
            };

            try
            {
                // The file is written before the preference is saved, so a failed file write
                // leaves both unchanged and keeps the dialog open with the error, while an
                // exception from the preference save comes after the file has already been
                // overwritten.
                File.WriteAllLines(optionFile, linhasConfiguracao);
                LauncherUserPreferences.SaveShowEventsOnGameStart(checkBoxShowEventsOnStart.IsChecked == true);
                // A caller waiting on ShowDialog gets true only after the file has been written.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(T("saveError") + ex.Message,
                    "TorteLix Launcher",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Nothing is written, so the file and the event-window preference keep their previous
        /// values.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Moves the window while the left button is held down over any element that passes this
        /// event up. DragMove throws if the button is no longer pressed, and the empty catch
        /// swallows that.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try { DragMove(); } catch { }
            }
        }
    }
}

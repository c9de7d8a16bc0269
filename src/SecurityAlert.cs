/*
 * Shows a window listing why access was blocked, built from a scan result. The constructor stores
 * the language, loads the XAML, translates the fixed labels and then fills the reasons panel. The
 * translation lookup reads the stored language, so that field must be set before either of those
 * steps runs. Each detected condition becomes one row with a coloured tag badge and a wrapping
 * description, and a footer line is always added last. The window can be dragged with the left
 * mouse button and is closed from its button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CalvoTia.Methods;
using static CalvoTia.Methods.SecurityGuard;

namespace CalvoTia
{
    public partial class SecurityAlert : Window
    {
        /// <summary>
        /// Culture code chosen at construction and read by every translation lookup, so it stays
        /// fixed for the window's lifetime.
        /// </summary>
        private readonly string language;

        /// <summary>
        /// The default is pt-BR. Any code other than the six matched in T, including this default,
        /// gets the Portuguese text from the fallback table.
        /// </summary>
        public SecurityAlert(ScanResult scan, string language = "pt-BR")
        {
            // Assigned before ApplyLanguage and PopularMotivos because both call T; if it were set
            // later, T would see null and fall back to Portuguese.
            this.language = language;
            InitializeComponent();
            ApplyLanguage();
            PopularMotivos(scan);
        }

        /// <summary>
        /// Two-level lookup: the outer switch picks a table by culture and the inner one maps a key
        /// to text. An unknown culture uses the Portuguese table, and an unknown key returns the
        /// key itself, so T("missing") yields "missing" rather than throwing. The process and
        /// window descriptions end in a newline so the joined names start on their own line.
        /// </summary>
        private string T(string key)
        {
            return language switch
            {
                "en-US" => key switch
                {
                    "title"        => "ACCESS BLOCKED",
                    "subtitle"     => "Suspicious activity was detected on your system",
                    "ok"           => "I UNDERSTAND",
                    "debuggerTag"  => "DEBUGGER",
                    "debuggerDesc" => "A debugger is attached to the launcher.",
                    "processTag"   => "PROCESSES",
                    "processDesc"  => "Blocked programs running:\n",
                    "windowTag"    => "WINDOWS",
                    "windowDesc"   => "Suspicious windows open:\n",
                    "integrityTag" => "INTEGRITY",
                    "footer"       => "Close the listed programs and try again.",
                    _              => key
                },
                "es-ES" => key switch
                {
                    "title"        => "ACCESO BLOQUEADO",
                    "subtitle"     => "Se detectaron actividades sospechosas en tu sistema",
                    "ok"           => "ENTENDIDO",
                    "debuggerTag"  => "DEBUGGER",
                    "debuggerDesc" => "Un depurador está conectado al launcher.",
                    "processTag"   => "PROCESOS",
                    "processDesc"  => "Programas no permitidos en ejecución:\n",
                    "windowTag"    => "VENTANAS",
                    "windowDesc"   => "Ventanas sospechosas abiertas:\n",
                    "integrityTag" => "INTEGRIDAD",
                    "footer"       => "Cierra los programas listados e intenta nuevamente.",
                    _              => key
                },
                "ko-KR" => key switch
                {
                    "title"        => "접근 차단됨",
                    "subtitle"     => "시스템에서 의심스러운 활동이 감지되었습니다",
                    "ok"           => "확인",
                    "debuggerTag"  => "디버거",
                    "debuggerDesc" => "디버거가 런처에 연결되어 있습니다.",
                    "processTag"   => "프로세스",
                    "processDesc"  => "허용되지 않은 프로그램 실행 중:\n",
                    "windowTag"    => "창",
                    "windowDesc"   => "의심스러운 창 열림:\n",
                    "integrityTag" => "무결성",
                    "footer"       => "나열된 프로그램을 닫고 다시 시도하세요.",
                    _              => key
                },
                "zh-CN" => key switch
                {
                    "title"        => "访问已阻止",
                    "subtitle"     => "系统检测到可疑活动",
                    "ok"           => "我知道了",
                    "debuggerTag"  => "调试器",
                    "debuggerDesc" => "调试器已附加到启动器。",
                    "processTag"   => "进程",
                    "processDesc"  => "正在运行的禁止程序:\n",
                    "windowTag"    => "窗口",
                    "windowDesc"   => "打开的可疑窗口:\n",
                    "integrityTag" => "完整性",
                    "footer"       => "请关闭列出的程序后重试。",
                    _              => key
                },
                "vi-VN" => key switch
                {
                    "title"        => "TRUY CẬP BỊ CHẶN",
                    "subtitle"     => "Đã phát hiện hoạt động đáng ngờ trên hệ thống",
                    "ok"           => "ĐÃ HIỂU",
                    "debuggerTag"  => "DEBUGGER",
                    "debuggerDesc" => "Một debugger đang gắn vào launcher.",
                    "processTag"   => "TIẾN TRÌNH",
                    "processDesc"  => "Chương trình không được phép đang chạy:\n",
                    "windowTag"    => "CỬA SỔ",
                    "windowDesc"   => "Cửa sổ đáng ngờ đang mở:\n",
                    "integrityTag" => "TOÀN VẸN",
                    "footer"       => "Đóng các chương trình được liệt kê rồi thử lại.",
                    _              => key
                },
                "ru-RU" => key switch
                {
                    "title"        => "ДОСТУП ЗАБЛОКИРОВАН",
                    "subtitle"     => "В системе обнаружена подозрительная активность",
                    "ok"           => "ПОНЯТНО",
                    "debuggerTag"  => "ОТЛАДЧИК",
                    "debuggerDesc" => "Отладчик подключен к лаунчеру.",
                    "processTag"   => "ПРОЦЕССЫ",
                    "processDesc"  => "Запущены запрещенные программы:\n",
                    "windowTag"    => "ОКНА",
                    "windowDesc"   => "Открыты подозрительные окна:\n",
                    "integrityTag" => "ЦЕЛОСТНОСТЬ",
                    "footer"       => "Закройте перечисленные программы и попробуйте снова.",
                    _              => key
                },
                _ => key switch
                {
                    "title"        => "ACESSO BLOQUEADO",
                    "subtitle"     => "Foram detectadas atividades suspeitas no seu sistema",
                    "ok"           => "ENTENDI",
                    "debuggerTag"  => "DEBUGGER",
                    "debuggerDesc" => "Um depurador está anexado ao launcher.",
                    "processTag"   => "PROCESSOS",
                    "processDesc"  => "Programas não permitidos em execução:\n",
                    "windowTag"    => "JANELAS",
                    "windowDesc"   => "Janelas suspeitas abertas:\n",
                    "integrityTag" => "INTEGRIDADE",
                    "footer"       => "Feche os programas listados e tente novamente.",
                    _              => key
                }
            };
        }

        /// <summary>
        /// Translates only the fixed XAML labels; the reason rows are translated separately as
        /// PopularMotivos builds them.
        /// </summary>
        private void ApplyLanguage()
        {
            lblTitulo.Text = T("title");
            lblSubtitulo.Text = T("subtitle");
            btnOk.Content = T("ok");
        }

        private void PopularMotivos(ScanResult scan)
        {
            // Cleared first so that rows from any earlier fill are not kept.
            panelMotivos.Children.Clear();

            // Rows are added in a fixed order (debugger, processes, windows, integrity) and only
            // for conditions that are present. A scan with nothing set shows just the footer.
            if (scan.DebuggerDetected)
                AdicionarItem(T("debuggerTag"), T("debuggerDesc"));

            // Names are joined with a comma and a space after the translated prefix. For example,
            // ["a.exe", "b.exe"] in en-US gives "Blocked programs running:", a newline, then
            // "a.exe, b.exe".
            if (scan.SuspiciousProcesses.Count > 0)
                AdicionarItem(T("processTag"), T("processDesc") + string.Join(", ", scan.SuspiciousProcesses));

            if (scan.SuspiciousWindows.Count > 0)
                AdicionarItem(T("windowTag"), T("windowDesc") + string.Join(", ", scan.SuspiciousWindows));

            // The description here is the scan's own error text, shown untranslated; only the tag
            // is translated. Both null and empty skip the row.
            if (!string.IsNullOrEmpty(scan.IntegrityError))
                AdicionarItem(T("integrityTag"), scan.IntegrityError);

            // Built inline rather than through AdicionarItem, so it has no tag column. Because it
            // is added after every row, it always sits at the bottom of the panel.
            var footer = new TextBlock
            {
                Text = T("footer"),
                Foreground = new SolidColorBrush(Color.FromRgb(0x8B, 0x9B, 0xBF)),
                FontSize = 11,
                FontStyle = FontStyles.Italic,
                Margin = new Thickness(0, 12, 0, 0),
                TextWrapping = TextWrapping.Wrap
            };

            panelMotivos.Children.Add(footer);
        }

        /// <summary>
        /// Builds one reason row: a two-column grid with a fixed 90-pixel column for the tag badge
        /// and a star column that takes the remaining width for the wrapping description. The
        /// finished row is appended to the reasons panel.
        /// </summary>
        private void AdicionarItem(string tag, string descricao)
        {
            Grid grid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 10)
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The badge fill reuses the border's red at alpha 37 of 255, about 15% opacity, so the
            // red tag text stays readable over a lightly tinted background.
            System.Windows.Controls.Border borderTag = new()
            {
                Background = new SolidColorBrush(Color.FromArgb(37, 0xff, 0x38, 0x60)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0xff, 0x38, 0x60)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(6, 3, 6, 3),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 2, 10, 0),
                Child = new TextBlock
                {
                    Text = tag,
                    Foreground = new SolidColorBrush(Color.FromRgb(0xff, 0x38, 0x60)),
                    FontFamily = new FontFamily("Consolas"),
                    FontSize = 10,
                    FontWeight = FontWeights.Bold
                }
            };

            // Sets the attached column index; without it both children would default to column 0
            // and overlap.
            Grid.SetColumn(borderTag, 0);

            TextBlock txtDesc = new()
            {
                Text = descricao,
                Foreground = new SolidColorBrush(Color.FromRgb(0xe8, 0xf1, 0xff)),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };

            Grid.SetColumn(txtDesc, 1);

            grid.Children.Add(borderTag);
            grid.Children.Add(txtDesc);

            panelMotivos.Children.Add(grid);
        }

        /// <summary>
        /// Only left-button presses start a window drag. DragMove throws when the left button is
        /// not down, and any exception from it is discarded here.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                try { DragMove(); } catch { }
        }

        /// <summary>
        /// Closes the window without setting DialogResult, unlike the OK and close buttons of
        /// SecurityReportAlert.
        /// </summary>
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

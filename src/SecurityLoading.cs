/*
 * Shows a translated progress window for the security check. It exposes two methods a caller can
 * use from any thread to update the status and step text; the second also turns the progress bar
 * from indeterminate to full.
 */
using System.Windows;

namespace CalvoTia
{
    public partial class SecurityLoading : Window
    {
        public SecurityLoading(string language = "pt-BR")
        {
            InitializeComponent();
            ApplyLanguage(language);
        }

        private void ApplyLanguage(string language)
        {
            // Picks five strings per culture in one tuple and deconstructs them. Any unlisted
            // code, including null, falls to the Portuguese set.
            var (title, subtitle, status, step, warning) = language switch
            {
                "en-US" => ("ANTI-HACK PROTECTION", "TorteLixGuarD initializing security layer", "Checking security...", "Analyzing client environment...", "DO NOT CLOSE THIS WINDOW DURING VERIFICATION"),
                "es-ES" => ("PROTECCIÓN ANTI-HACK", "TorteLixGuarD inicializando la capa de seguridad", "Verificando seguridad...", "Analizando el entorno del cliente...", "NO CIERRES ESTA VENTANA DURANTE LA VERIFICACIÓN"),
                "ko-KR" => ("안티핵 보호", "TorteLixGuarD가 보안 계층을 초기화 중입니다", "보안을 확인 중...", "클라이언트 환경을 분석 중...", "검사 중에는 이 창을 닫지 마세요"),
                "zh-CN" => ("反外挂保护", "TorteLixGuarD 正在初始化安全层", "正在检查安全...", "正在分析客户端环境...", "验证期间请勿关闭此窗口"),
                "vi-VN" => ("BẢO VỆ ANTI-HACK", "TorteLixGuarD đang khởi tạo lớp bảo mật", "Đang kiểm tra bảo mật...", "Đang phân tích môi trường client...", "KHÔNG ĐÓNG CỬA SỔ NÀY TRONG KHI KIỂM TRA"),
                "ru-RU" => ("АНТИ-ЧИТ ЗАЩИТА", "TorteLixGuarD инициализирует слой безопасности", "Проверка безопасности...", "Анализ окружения клиента...", "НЕ ЗАКРЫВАЙТЕ ЭТО ОКНО ВО ВРЕМЯ ПРОВЕРКИ"),
                _ => ("PROTEÇÃO ANTI-HACK", "TorteLixGuarD inicializando camada de segurança", "Verificando segurança...", "Analisando ambiente do cliente...", "NÃO FECHE ESTA JANELA DURANTE A VERIFICAÇÃO")
            };

            TxtTitle.Text = title;
            TxtSubtitle.Text = subtitle;
            TxtStatus.Text = status;
            TxtStep.Text = step;
            TxtWarning.Text = warning;
        }

        /// <summary>
        /// Marshals onto the UI thread with Dispatcher.Invoke, which blocks the caller until the
        /// update has run. A null, empty or whitespace step keeps the previous step text, so
        /// SetStatus("x") changes only the status line.
        /// </summary>
        public void SetStatus(string status, string step = null)
        {
            Dispatcher.Invoke(() =>
            {
                TxtStatus.Text = status;

                if (!string.IsNullOrWhiteSpace(step))
                    TxtStep.Text = step;
            });
        }

        public void SetFinalStatus(string status, string step = null)
        {
            Dispatcher.Invoke(() =>
            {
                TxtStatus.Text = status;

                if (!string.IsNullOrWhiteSpace(step))
                    TxtStep.Text = step;

                // Indeterminate mode must be switched off for Value to be shown. A value of 100
                // fills the bar at ProgressBar's default Maximum.
                LoadingBar.IsIndeterminate = false;
                LoadingBar.Value = 100;
            });
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only left-button presses start a drag, and exceptions from DragMove are ignored.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                try { DragMove(); } catch { }
            }
        }
    }
}

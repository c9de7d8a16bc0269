/*
 * Shows a translated notice that a previous block was found and returns the user's choice through
 * DialogResult. The OK button gives true and the close button gives false. The window can be
 * dragged from the handler bound to the mouse-down event.
 */
using System.Windows;

namespace CalvoTia
{
    public partial class SecurityReportAlert : Window
    {
        public SecurityReportAlert(string language = "pt-BR")
        {
            InitializeComponent();
            ApplyLanguage(language);
        }

        private void ApplyLanguage(string language)
        {
            // Fallback para pt-BR caso venha null ou algo inesperado
            var (title, subtitle, warningTitle, warningBody, ok) = language switch
            {
                "en-US" => (
                    "PREVIOUS BLOCK DETECTED",
                    "The security system detected a previous block in the client.",
                    "NOTICE",
                    "If this happened by mistake, contact TorteLix support.",
                    "I UNDERSTAND"
                ),
                "es-ES" => (
                    "BLOQUEO ANTERIOR DETECTADO",
                    "El sistema de seguridad detectó un bloqueo anterior en el cliente.",
                    "AVISO",
                    "Si esto ocurrió por error, contacta con el soporte de TorteLix.",
                    "ENTENDIDO"
                ),
                "ko-KR" => (
                    "이전 차단 감지됨",
                    "보안 시스템이 클라이언트의 이전 차단을 감지했습니다.",
                    "알림",
                    "실수로 발생했다면 TorteLix 지원팀에 문의하세요.",
                    "확인"
                ),
                "zh-CN" => (
                    "检测到先前阻止",
                    "安全系统检测到客户端之前被阻止。",
                    "通知",
                    "如果这是误判，请联系 TorteLix 支持。",
                    "我知道了"
                ),
                "vi-VN" => (
                    "ĐÃ PHÁT HIỆN CHẶN TRƯỚC ĐÓ",
                    "Hệ thống bảo mật phát hiện một lần chặn trước đó trong client.",
                    "THÔNG BÁO",
                    "Nếu điều này xảy ra do nhầm lẫn, hãy liên hệ hỗ trợ TorteLix.",
                    "ĐÃ HIỂU"
                ),
                "ru-RU" => (
                    "ОБНАРУЖЕНА ПРЕДЫДУЩАЯ БЛОКИРОВКА",
                    "Система безопасности обнаружила предыдущую блокировку клиента.",
                    "УВЕДОМЛЕНИЕ",
                    "Если это произошло по ошибке, обратитесь в поддержку TorteLix.",
                    "ПОНЯТНО"
                ),
                _ => (
                    "BLOQUEIO ANTERIOR DETECTADO",
                    "O sistema de segurança detectou um bloqueio anterior no cliente.",
                    "AVISO",
                    "Se isso aconteceu por engano, entre em contato com o suporte TorteLix.",
                    "ENTENDI"
                )
            };

            TxtTitle.Text = title;
            TxtSubtitle.Text = subtitle;
            TxtWarningTitle.Text = warningTitle;
            TxtWarningBody.Text = warningBody;
            BtnOk.Content = ok;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is only allowed on a window opened with ShowDialog; WPF throws
            // otherwise. The value becomes ShowDialog's return value, so the caller can tell OK
            // (true) from close (false).
            DialogResult = true;
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // False marks dismissal through the close button, distinct from OK's true, so a caller
            // checking for true treats closing as a refusal.
            DialogResult = false;
            Close();
        }

        private void TopBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Drags only while the left button is still pressed. Any exception from DragMove is
            // ignored, so a press that ends early does nothing.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                try
                {
                    DragMove();
                }
                catch
                {
                }
            }
        }
    }
}

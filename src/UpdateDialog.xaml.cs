/*
 * Shows the launcher-update prompt with its text in the requested language. Either button sets
 * DialogResult, which closes a window opened with ShowDialog and becomes its return value.
 */
using System.Windows;

namespace CalvoTia
{
    public partial class UpdateDialog : Window
    {
        public UpdateDialog(string language = "pt-BR")
        {
            InitializeComponent();
            // This call must follow InitializeComponent, because the named elements it fills are
            // not created before then.
            ApplyLanguage(language);
        }

        private void ApplyLanguage(string language)
        {
            // Any language code not matched here gets the Portuguese texts, the same as the
            // constructor's default. Each tuple is ordered title, message, subtitle, button label.
            var (title, message, subtitle, button) = language switch
            {
                "en-US" => ("LAUNCHER UPDATE", "New launcher version found.", "The launcher will update automatically.", "UPDATE"),
                "es-ES" => ("ACTUALIZACIÓN DEL LAUNCHER", "Nueva versión del launcher encontrada.", "El launcher se actualizará automáticamente.", "ACTUALIZAR"),
                "ko-KR" => ("런처 업데이트", "새 런처 버전을 찾았습니다.", "런처가 자동으로 업데이트됩니다.", "업데이트"),
                "zh-CN" => ("启动器更新", "发现新的启动器版本。", "启动器将自动更新。", "更新"),
                "vi-VN" => ("CẬP NHẬT LAUNCHER", "Đã tìm thấy phiên bản launcher mới.", "Launcher sẽ tự động cập nhật.", "CẬP NHẬT"),
                "ru-RU" => ("ОБНОВЛЕНИЕ ЛАУНЧЕРА", "Найдена новая версия лаунчера.", "Лаунчер будет обновлен автоматически.", "ОБНОВИТЬ"),
                _ => ("ATUALIZAÇÃO DO LAUNCHER", "Nova versão do launcher encontrada.", "O launcher será atualizado automaticamente.", "ATUALIZAR")
            };

            TxtTitle.Text = title;
            TxtMessage.Text = message;
            TxtSubtitle.Text = subtitle;
            BtnUpdate.Content = button;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // True tells the caller the user accepted the update.
            DialogResult = true;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // False tells the caller the user dismissed the dialog without updating.
            DialogResult = false;
        }
    }
}

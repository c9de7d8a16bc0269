/*
 * Turns a text key into the string the launcher shows for the current language. T tries five
 * sources in order and stops at the first hit: three reward and class-change keys written inline,
 * the launcherTexts entry for currentLauncherLanguage, the short Korean, Chinese, Vietnamese and
 * Russian lists in TryGetSupplementalTranslation, the pt-BR entry of launcherTexts, and finally
 * the key itself. Both fields are read on every call, so a language change applies to the next
 * lookup.
 */
using System.Collections.Generic;
using System.Windows;

namespace CalvoTia
{
    /// <summary>
    /// Interação lógica para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// An unknown key comes back unchanged. For example, a key found in none of the tables is
        /// shown on screen as the key text itself.
        /// </summary>
        private string T(string key)
        {
            // These three keys are answered before launcherTexts is read, so no table entry can
            // override them. The default arm covers pt-BR and every other language, so with ko-KR
            // the Portuguese text is returned.
            if (key == "reward.vipOnly")
            {
                return currentLauncherLanguage switch
                {
                    "en-US" => "Rewards are VIP-only. Becoming VIP helps keep the server active.",
                    "es-ES" => "Premios solo para VIP. Al hacerte VIP ayudas a mantener el servidor activo.",
                    _ => "Premiações apenas para VIP. Tornando-se VIP você ajuda o servidor a ficar ativo."
                };
            }

            if (key == "reward.level401Required")
            {
                return currentLauncherLanguage switch
                {
                    "en-US" => "To claim rewards, the account must have at least one level 401 character (level 400 + Master Level 1).",
                    "es-ES" => "Para recoger recompensas, la cuenta debe tener al menos un personaje de nivel 401 (nivel 400 + Master Level 1).",
                    _ => "Para coletar, a conta precisa ter pelo menos um personagem nível 401 (nível 400 + Master Level 1)."
                };
            }

            if (key == "classChange.controlJWarning")
            {
                return currentLauncherLanguage switch
                {
                    "en-US" => "Before continuing, unequip all Tree cards from Ctrl + J in game.",
                    "es-ES" => "Antes de continuar, desequipa todas las cartas del arbol Ctrl + J dentro del juego.",
                    _ => "Antes de prosseguir, desequipe todas as cartas da Tree do Ctrl + J no jogo."
                };
            }

            // The table for the current language wins over the supplemental lists. With ko-KR, a
            // nav.news entry in launcherTexts is returned instead of the inline Korean word.
            if (launcherTexts.TryGetValue(currentLauncherLanguage, out Dictionary<string, string> values) &&
                values.TryGetValue(key, out string text))
            {
                return text;
            }

            // Only reached when the current language has no table or the table lacks the key.
            if (TryGetSupplementalTranslation(key, out string supplemental))
            {
                return supplemental;
            }

            // pt-BR is the last table tried, so an untranslated key still shows Portuguese text
            // rather than the raw key.
            if (launcherTexts.TryGetValue("pt-BR", out Dictionary<string, string> fallbackValues) &&
                fallbackValues.TryGetValue(key, out string fallback))
            {
                return fallback;
            }

            // Returned when no source has the key.
            return key;
        }

        /// <summary>
        /// Gives the ten navigation and login keys a translation for ko-KR, zh-CN, vi-VN and ru-RU,
        /// and reports whether one was found.
        /// </summary>
        private bool TryGetSupplementalTranslation(string key, out string value)
        {
            // The out parameter must be assigned on every path. Starting empty makes any language
            // without a branch report no translation.
            value = "";

            // Each branch lists the same ten keys. Any other key maps to the empty string, which
            // the final length check treats as not found.
            if (currentLauncherLanguage == "ko-KR")
            {
                value = key switch
                {
                    "nav.news" => "뉴스",
                    "nav.classChange" => "클래스 변경",
                    "login.version" => "버전",
                    "login.language" => "언어",
                    "login.title" => "TORTELIX LAUNCHER",
                    "login.prompt" => "런처를 사용하려면 로그인하세요.",
                    "login.remember" => "이 컴퓨터에 로그인 저장",
                    "login.enter" => "로그인",
                    "login.createAccount" => "계정 만들기",
                    "login.forgotPassword" => "비밀번호 찾기",
                    _ => ""
                };
            }
            else if (currentLauncherLanguage == "zh-CN")
            {
                value = key switch
                {
                    "nav.news" => "新闻",
                    "nav.classChange" => "转职",
                    "login.version" => "版本",
                    "login.language" => "语言",
                    "login.title" => "TORTELIX LAUNCHER",
                    "login.prompt" => "登录以解锁启动器。",
                    "login.remember" => "在此电脑保存登录",
                    "login.enter" => "登录",
                    "login.createAccount" => "创建账号",
                    "login.forgotPassword" => "忘记密码",
                    _ => ""
                };
            }
            else if (currentLauncherLanguage == "vi-VN")
            {
                value = key switch
                {
                    "nav.news" => "TIN TỨC",
                    "nav.classChange" => "ĐỔI LỚP",
                    "login.version" => "PHIÊN BẢN",
                    "login.language" => "NGÔN NGỮ",
                    "login.title" => "TORTELIX LAUNCHER",
                    "login.prompt" => "Đăng nhập để mở launcher.",
                    "login.remember" => "Lưu đăng nhập trên máy này",
                    "login.enter" => "ĐĂNG NHẬP",
                    "login.createAccount" => "TẠO TÀI KHOẢN",
                    "login.forgotPassword" => "QUÊN MẬT KHẨU",
                    _ => ""
                };
            }
            else if (currentLauncherLanguage == "ru-RU")
            {
                value = key switch
                {
                    "nav.news" => "НОВОСТИ",
                    "nav.classChange" => "СМЕНА КЛАССА",
                    "login.version" => "ВЕРСИЯ",
                    "login.language" => "ЯЗЫК",
                    "login.title" => "TORTELIX LAUNCHER",
                    "login.prompt" => "Войдите, чтобы открыть лаунчер.",
                    "login.remember" => "Сохранить вход на этом компьютере",
                    "login.enter" => "ВОЙТИ",
                    "login.createAccount" => "СОЗДАТЬ АККАУНТ",
                    "login.forgotPassword" => "ЗАБЫЛИ ПАРОЛЬ",
                    _ => ""
                };
            }

            // An empty result means no translation, for example en-US with any key, or ru-RU with
            // a key outside the list.
            return value.Length > 0;
        }
    }
}

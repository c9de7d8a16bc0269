/*
 * Shows server events in a window: UpdateEvents takes the caller's ordered list, puts its first
 * item in the next-event fields and binds the rest to the schedule list. The language code is
 * fixed at construction and is used once, through T, to set the three headings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace CalvoTia;

/// <summary>
/// Holds display-ready strings for one event; the window only shows them and does no formatting of
/// its own.
/// </summary>
public sealed class LauncherEventWindowItem
{
    public string FriendlyName { get; set; } = "";
    public string NextDisplay { get; set; } = "";
    public string CountdownDisplay { get; set; } = "";
}

public partial class EventsScheduleWindow : Window
{
    /// <summary>
    /// Read only by T; it is assigned before the constructor calls ApplyLanguage, which needs it.
    /// </summary>
    private readonly string language;

    public EventsScheduleWindow(string language)
    {
        InitializeComponent();
        this.language = language;
        ApplyLanguage();
    }

    public void UpdateEvents(IEnumerable<LauncherEventWindowItem> source)
    {
        // Materialized once, so the count, the first item and the remainder all come from the same
        // snapshot of the source.
        var items = source.ToList();

        // Empty input shows dashes and clears the list, so events from an earlier call do not stay
        // visible.
        if (items.Count == 0)
        {
            txtNextName.Text = "-";
            txtNextTime.Text = "-";
            txtNextCountdown.Text = "-";
            icWindowEvents.ItemsSource = null;
            return;
        }

        // The first item counts as the next event, so the caller must pass items already sorted.
        // It is left out of the list below so it does not appear twice.
        var next = items[0];
        txtNextName.Text = next.FriendlyName.ToUpperInvariant();
        txtNextTime.Text = next.NextDisplay;
        txtNextCountdown.Text = next.CountdownDisplay;
        icWindowEvents.ItemsSource = items.Skip(1).ToList();
    }

    private void ApplyLanguage()
    {
        txtWindowTitle.Text = T("title");
        txtNextTitle.Text = T("next");
        txtScheduleTitle.Text = T("schedule");
    }

    private string T(string key)
    {
        // Unknown keys return the key itself. Any language code not listed, including null, falls
        // to the last branch's texts.
        return language switch
        {
            "en-US" => key switch
            {
                "title" => "SERVER EVENTS",
                "next" => "NEXT EVENT",
                "schedule" => "EVENT SCHEDULE",
                _ => key
            },
            "es-ES" => key switch
            {
                "title" => "EVENTOS DEL SERVIDOR",
                "next" => "PRÓXIMO EVENTO",
                "schedule" => "AGENDA DE EVENTOS",
                _ => key
            },
            "ko-KR" => key switch
            {
                "title" => "서버 이벤트",
                "next" => "다음 이벤트",
                "schedule" => "이벤트 일정",
                _ => key
            },
            "zh-CN" => key switch
            {
                "title" => "服务器活动",
                "next" => "下一个活动",
                "schedule" => "活动日程",
                _ => key
            },
            "vi-VN" => key switch
            {
                "title" => "SỰ KIỆN MÁY CHỦ",
                "next" => "SỰ KIỆN TIẾP THEO",
                "schedule" => "LỊCH SỰ KIỆN",
                _ => key
            },
            "ru-RU" => key switch
            {
                "title" => "СОБЫТИЯ СЕРВЕРА",
                "next" => "СЛЕДУЮЩЕЕ СОБЫТИЕ",
                "schedule" => "РАСПИСАНИЕ СОБЫТИЙ",
                _ => key
            },
            _ => key switch
            {
                "title" => "EVENTOS DO SERVIDOR",
                "next" => "PRÓXIMO EVENTO",
                "schedule" => "AGENDA DE EVENTOS",
                _ => key
            }
        };
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Left-button presses drag the window; any exception from DragMove is ignored.
    /// </summary>
    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            try { DragMove(); }
            catch { }
        }
    }
}

using System.Globalization;

namespace CalvoTia.Models;

/// <summary>
/// An EventFull as shown at one moment: its next start and the time left until it.
/// </summary>
public class EventFullViewModel
{
    public EventFullViewModel(EventFull evento, DateTime now)
    {
        FriendlyName = evento.FriendlyName;
        NextStart = GetNextStart(evento, now);
        // Next as given when no daily time exists; nothing to count down to then.
        NextDisplay = NextStart?.ToString("HH:mm", CultureInfo.InvariantCulture) ?? evento.Next ?? "-";
        CountdownDisplay = NextStart.HasValue ? (NextStart.Value - now).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture) : "-";
    }

    public string FriendlyName { get; }
    public DateTime? NextStart { get; }
    public string NextDisplay { get; }
    public string CountdownDisplay { get; }

    /// <summary>
    /// The first of today's "HH:mm" times still ahead of now; tomorrow's first time when all of
    /// today's have passed; null without any readable time.
    /// </summary>
    private static DateTime? GetNextStart(EventFull evento, DateTime now)
    {
        var times = evento.Times
            .Select(text => TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var time) ? time : (TimeSpan?)null)
            .Where(time => time.HasValue)
            .Select(time => time!.Value)
            .OrderBy(time => time)
            .ToList();
        if (times.Count == 0)
            return null;

        foreach (var time in times)
        {
            if (now.Date + time > now)
                return now.Date + time;
        }

        return now.Date.AddDays(1) + times[0];
    }
}

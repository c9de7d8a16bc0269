/*
 * Checks how EventFullViewModel turns an event's daily "HH:mm" times into its next start, the
 * shown time and a countdown, all measured from one fixed moment so the results never depend on
 * the real clock.
 */
using CalvoTia.Models;
using Xunit;

namespace CalvoTia.Tests;

public class EventScheduleTests
{
    private static readonly DateTime Now = new(2026, 12, 14, 10, 0, 0);

    [Fact]
    public void NextStart_IsTheFirstTimeStillAheadToday()
    {
        // At 10:00, 08:00 has already passed and 12:30 is the first time still ahead, so the
        // countdown is 12:30 minus 10:00.
        var evento = new EventFullViewModel(new EventFull { FriendlyName = "Blood Castle", Times = { "08:00", "12:30", "18:00" } }, Now);

        Assert.Equal(new DateTime(2026, 12, 14, 12, 30, 0), evento.NextStart);
        Assert.Equal("12:30", evento.NextDisplay);
        Assert.Equal("02:30:00", evento.CountdownDisplay);
    }

    [Fact]
    public void NextStart_IsTomorrowsFirstTimeWhenTodaysHavePassed()
    {
        // The times are given out of order and sorted first; both have passed by 10:00, so the
        // start rolls to 08:00 on the next day, 22 hours away.
        var evento = new EventFullViewModel(new EventFull { Times = { "09:30", "08:00" } }, Now);

        Assert.Equal(new DateTime(2026, 12, 15, 8, 0, 0), evento.NextStart);
        Assert.Equal("08:00", evento.NextDisplay);
        Assert.Equal("22:00:00", evento.CountdownDisplay);
    }

    [Fact]
    public void NextDisplay_IsNextAsGivenWithoutTimes()
    {
        var evento = new EventFullViewModel(new EventFull { Next = "Sábado 20:00" }, Now);

        Assert.Null(evento.NextStart);
        Assert.Equal("Sábado 20:00", evento.NextDisplay);
    }
}

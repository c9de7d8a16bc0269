/*
 * Checks LauncherUserPreferences defaults and round trips: loading before any save returns the
 * default, and a saved value is read back. xUnit builds a fresh instance for each test, so each
 * one gets its own temp folder.
 */
using Xunit;

namespace CalvoTia.Tests;

/// <summary>
/// LauncherUserPreferences writes under the local application data folder, which on Linux follows
/// XDG_DATA_HOME: each test points it at a folder of its own.
/// </summary>
public class LauncherUserPreferencesTests : IDisposable
{
    /// <summary>
    /// Read when the instance is built, so Dispose can put it back; setting null back removes the
    /// variable when it was not set before.
    /// </summary>
    private readonly string? previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly string folder = Directory.CreateTempSubdirectory("calvotia-prefs").FullName;

    public LauncherUserPreferencesTests()
    {
        // Set before any test body runs, so every load and save in the test resolves paths under
        // this folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", previousDataHome);
        // Deleted recursively, because the saved preferences leave files or folders inside it.
        Directory.Delete(folder, true);
    }

    [Fact]
    public void LastSeenNews_IsEmptyUntilASignatureIsSaved()
    {
        Assert.Equal("", LauncherUserPreferences.LoadLastSeenNews());

        LauncherUserPreferences.SaveLastSeenNews("9F86D081884C7D659A2FEAA0C55AD015A3BF4F1B2B0B822CD15D6C15B0F00A08");

        Assert.Equal("9F86D081884C7D659A2FEAA0C55AD015A3BF4F1B2B0B822CD15D6C15B0F00A08", LauncherUserPreferences.LoadLastSeenNews());
    }

    [Fact]
    public void ShowEventsOnGameStart_IsOnUntilSwitchedOff()
    {
        Assert.True(LauncherUserPreferences.LoadShowEventsOnGameStart());

        LauncherUserPreferences.SaveShowEventsOnGameStart(false);

        Assert.False(LauncherUserPreferences.LoadShowEventsOnGameStart());
    }
}

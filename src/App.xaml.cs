/*
 * Keeps the launcher to one running copy per session: startup takes a named mutex and shuts down
 * if another process already holds it, and exit releases and disposes that mutex.
 */
using System.Windows;
using System.Threading;

namespace CalvoTia;

public partial class App : Application
{
    private static Mutex? singleInstanceMutex;

    protected override void OnStartup(StartupEventArgs e)
    {
        // Asks for initial ownership; createdNew is false when the name already exists in this
        // session's Local namespace, which means another instance is running.
        singleInstanceMutex = new Mutex(
            true,
            "Local\\CalvoTia_SingleInstance",
            out bool createdNew);

        if (!createdNew)
        {
            Shutdown();
            return;
        }

        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        ReleaseLauncherSingleInstance();
        base.OnExit(e);
    }

    public static void ReleaseLauncherSingleInstance()
    {
        // Takes and clears the field atomically, so a second call (OnExit plus any other caller)
        // finds null and returns without touching the mutex again.
        var mutex = Interlocked.Exchange(ref singleInstanceMutex, null);
        if (mutex == null)
        {
            return;
        }

        try
        {
            // ReleaseMutex throws when this thread does not own the mutex, as on the
            // second-instance path; that is ignored, and the handle is still disposed.
            mutex.ReleaseMutex();
        }
        catch
        {
        }
        finally
        {
            mutex.Dispose();
        }
    }
}

using System.Windows;

namespace CalvoTia;

public partial class MainWindow
{
    private void InitWatchAccounts()
    {
    }

    private void RenderWatchedAccounts()
    {
    }

    private Task RefreshWatchedAccountsAsync(bool automatic)
    {
        return Task.CompletedTask;
    }

    private void ShowWatchAddForm(string? login)
    {
    }
}

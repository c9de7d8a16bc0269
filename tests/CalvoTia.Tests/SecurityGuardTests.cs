/*
 * Checks SecurityGuard.ScanAll against a manifest that maps each client file path to its expected
 * SHA-256 hex. A match gives a clean scan with no IntegrityError, while changed content or an
 * absent file fails the scan with an error set. Files are written into a temp folder that is
 * deleted after each test.
 */
using System.Security.Cryptography;
using System.Text;
using CalvoTia.Methods;
using Xunit;

namespace CalvoTia.Tests;

public class SecurityGuardTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("calvotia-guard").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    private string WriteClientFile(string name, string content)
    {
        string path = Path.Combine(folder, name);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>
    /// Convert.ToHexString yields uppercase hex; the first test lowercases it, so that test passes
    /// only if ScanAll accepts a lowercase manifest hash.
    /// </summary>
    private static string Sha256Hex(string content) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(content)));

    [Fact]
    public void ScanAll_IsCleanWhenEveryFileMatchesItsManifestHash()
    {
        string path = WriteClientFile("Main.exe", "client");

        var scan = SecurityGuard.ScanAll(new Dictionary<string, string> { [path] = Sha256Hex("client").ToLowerInvariant() }, false);

        Assert.True(scan.Clean);
        Assert.Null(scan.IntegrityError);
    }

    [Fact]
    public void ScanAll_BlocksAChangedFile()
    {
        string path = WriteClientFile("Main.exe", "patched client");

        // The manifest holds the hash of "client" while the file holds "patched client", so the
        // two hashes differ.
        var scan = SecurityGuard.ScanAll(new Dictionary<string, string> { [path] = Sha256Hex("client") }, false);

        Assert.False(scan.Clean);
        Assert.NotNull(scan.IntegrityError);
    }

    [Fact]
    public void ScanAll_BlocksAMissingFile()
    {
        // The path is built but never written, so no file exists there.
        string path = Path.Combine(folder, "Main.dll");

        var scan = SecurityGuard.ScanAll(new Dictionary<string, string> { [path] = Sha256Hex("client") }, false);

        Assert.False(scan.Clean);
        Assert.NotNull(scan.IntegrityError);
    }
}

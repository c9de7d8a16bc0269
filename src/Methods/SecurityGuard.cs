using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace CalvoTia.Methods;

/// <summary>
/// Pre-launch security check: the integrity of the client's critical files always, and the
/// environment (debugger, blocked programs, suspicious windows) only when asked for.
/// </summary>
public static class SecurityGuard
{
    /// <summary>
    /// Process names and window-title fragments that block the game start, compared without case.
    /// </summary>
    private static readonly string[] BlockedPrograms =
    {
        "cheatengine", "cheat engine", "ollydbg", "x64dbg", "x32dbg", "ida64", "ida", "processhacker", "wpe pro", "speedhack"
    };

    public sealed class ScanResult
    {
        public bool Clean => !DebuggerDetected && SuspiciousProcesses.Count == 0 && SuspiciousWindows.Count == 0 && IntegrityError == null;
        public bool DebuggerDetected { get; set; }
        public List<string> SuspiciousProcesses { get; } = new();
        public List<string> SuspiciousWindows { get; } = new();
        /// <summary>
        /// Null when every file matched its manifest hash.
        /// </summary>
        public string? IntegrityError { get; set; }
    }

    /// <summary>
    /// files maps a local path to its manifest SHA-256 in hex. Runs on a worker thread with nobody
    /// to catch, so it never throws: a file that cannot be read is an integrity error.
    /// </summary>
    public static ScanResult ScanAll(Dictionary<string, string> files, bool environmentScan)
    {
        var result = new ScanResult();
        foreach (var (path, expectedHash) in files)
        {
            try
            {
                if (!File.Exists(path))
                {
                    result.IntegrityError = "Arquivo ausente: " + Path.GetFileName(path);
                    break;
                }

                using var stream = File.OpenRead(path);
                string local = Convert.ToHexString(SHA256.HashData(stream));
                if (!local.Equals(expectedHash, StringComparison.OrdinalIgnoreCase))
                {
                    result.IntegrityError = "Arquivo alterado: " + Path.GetFileName(path);
                    break;
                }
            }
            catch (Exception ex)
            {
                result.IntegrityError = "Arquivo ilegivel: " + Path.GetFileName(path) + " (" + ex.Message + ")";
                break;
            }
        }

        if (environmentScan)
        {
            result.DebuggerDetected = Debugger.IsAttached;
            foreach (var process in SafeProcesses())
            {
                try
                {
                    string name = process.ProcessName;
                    string title = process.MainWindowTitle ?? "";
                    if (BlockedPrograms.Any(blocked => name.Equals(blocked, StringComparison.OrdinalIgnoreCase)))
                        result.SuspiciousProcesses.Add(name);
                    else if (title.Length > 0 && BlockedPrograms.Any(blocked => title.Contains(blocked, StringComparison.OrdinalIgnoreCase)))
                        result.SuspiciousWindows.Add(title);
                }
                catch
                {
                    // A process that exits or denies access while being read is skipped.
                }
                finally
                {
                    process.Dispose();
                }
            }
        }

        return result;
    }

    private static Process[] SafeProcesses()
    {
        try
        {
            return Process.GetProcesses();
        }
        catch
        {
            return Array.Empty<Process>();
        }
    }
}

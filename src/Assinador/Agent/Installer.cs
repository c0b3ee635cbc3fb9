/*
 * Installs the running executable into a per-user folder, points a per-user URL protocol handler
 * and a Run-key startup entry at that copy, and relaunches from there when needed.
 * RelocateToInstallDir calls EnsureInstalled. If the process already runs from the installed path,
 * EnsureInstalled only rewrites the registry entries. Otherwise SubstituirInstalado copies the
 * file over, after EncerrarOutros kills other processes with the same name, because an executable
 * that is running cannot be overwritten. InstallDir is also the base of the PKI cache folder. On
 * non-Windows systems nothing is installed and the process path is returned.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Assinador.Agent;

/// <summary>
/// Instalador leve: copia o .exe para %LocalAppData%\AssinadorJaltedor, registra o
/// protocolo assinador:// e a inicialização automática.
/// </summary>
[SupportedOSPlatform("windows")]
public static class Installer
{
    public const string Protocol = "assinador";
    public const string AppName = "Assinador Jaltedor";
    public const int Port = 8765;
    public const string WebAppUrl = "http://signer.example/assinar.html";
    /// <summary>
    /// Versão instalada, no formato numérico {major}.{minor}.
    /// </summary>
    public const string Version = "3.5";
    /// <summary>
    /// Menor versão ainda aceita sem atualização forçada.
    /// </summary>
    public const string MinVersion = "3.0";
    public const string ManifestUrl = "http://signer.example/version.json";
    public const string DownloadUrl = "http://signer.example/download/Assinador.exe";

    public static string InstallDir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AssinadorJaltedor");
    public static string ExePath => Path.Combine(InstallDir, "Assinador.exe");

    public static bool PathsEqual(string a, string b) =>
        string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Depois de instalar / atualizar, reinicia pelo caminho oficial
    /// quando o processo atual roda de outro lugar.
    /// </summary>
    public static bool RelocateToInstallDir()
    {
        // Copying and registering happen first, so the relaunched process finds the file and the
        // registry ready. A true result tells the caller that the copy has been started in its
        // place.
        var oficial = EnsureInstalled();
        var exe = Environment.ProcessPath;
        // Both paths go through GetFullPath and a case-insensitive comparison, so "C:\X\a.exe" and
        // "c:\x\.\A.EXE" count as equal.
        if (PathsEqual(exe, oficial)) return false;
        Start(oficial);
        return true;
    }

    /// <summary>
    /// Garante a cópia em %LocalAppData% e os registros do Windows. Substitui
    /// uma versão antiga na mesma pasta (ex.: reinstalação vinda do site).
    /// Retorna o caminho que o navegador deve invocar.
    /// </summary>
    public static string EnsureInstalled()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return Environment.ProcessPath ?? "Assinador";

        Directory.CreateDirectory(InstallDir);
        // A .old file left by an earlier rename-based replacement is removed here. Failures are
        // ignored because that file may still be locked.
        TryDelete(ExePath + ".old");

        var self = Environment.ProcessPath;
        // Copying the file onto itself would fail, so only the registry entries are refreshed.
        if (PathsEqual(self, ExePath))
        {
            RegisterProtocol(ExePath);
            RegisterStartup(ExePath);
            return ExePath;
        }

        SubstituirInstalado(self);
        RegisterProtocol(ExePath);
        RegisterStartup(ExePath);
        return ExePath;
    }

    public static void SubstituirInstalado(string origem)
    {
        // Makes up to 20 attempts with 300 ms pauses, about 6 s in all, because a process that was
        // just killed can keep the file locked for a short time.
        for (var tent = 0; tent < 20; tent++)
        {
            EncerrarOutros();
            try { File.Copy(origem, ExePath, overwrite: true); return; }
            catch { Thread.Sleep(300); }
        }
        try
        {
            EncerrarOutros();
            // Windows allows a running executable to be renamed, so the current file is moved to
            // .old and the new copy takes its name. The next run deletes .old.
            var anterior = ExePath + ".old";
            TryDelete(anterior);
            if (File.Exists(ExePath)) File.Move(ExePath, anterior, overwrite: true);
            File.Copy(origem, ExePath, overwrite: true);
        }
        catch { AutoUpdate.SpawnCmdReplace(origem); Environment.Exit(0); }
    }

    public static void EncerrarOutros()
    {
        var me = Environment.ProcessId;
        // Processes are matched by name only, so any other process named Assinador is killed along
        // with its child processes.
        foreach (var p in System.Diagnostics.Process.GetProcessesByName("Assinador"))
        {
            using var processo = p;
            if (p.Id == me) continue;
            // Each wait is capped at 8 s. Errors such as an already exited process or denied
            // access are ignored.
            try { p.Kill(entireProcessTree: true); p.WaitForExit(8000); } catch { }
        }
    }

    public static void Start(string exe)
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = exe,
            UseShellExecute = true,
            WorkingDirectory = Path.GetDirectoryName(exe),
        });
    }

    public static void RegisterProtocol(string exe)
    {
        using var baseKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + Protocol);
        baseKey.SetValue("", "URL:" + AppName);
        baseKey.SetValue("URL Protocol", "");
        using var commandKey = baseKey.CreateSubKey(@"shell\open\command");
        commandKey.SetValue("", "\"" + exe + "\" \"%1\"");
    }

    public static void RegisterStartup(string exe)
    {
        using var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
        key.SetValue("AssinadorJaltedor", "\"" + exe + "\"");
    }

    public static void OpenUi()
    {
        // Shell execution of an http address opens the default browser on the local interface. If
        // it throws, Windows falls back to cmd start.
        var url = $"http://127.0.0.1:{Port}/";
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true,
            });
        }
        catch
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                System.Diagnostics.Process.Start("cmd", "/c start " + url);
        }
    }

    private static void TryDelete(string path)
    {
        try { if (File.Exists(path)) File.Delete(path); } catch { }
    }
}

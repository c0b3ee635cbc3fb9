/*
 * Compares a remote version string with Installer.Version and, when the remote one is higher,
 * fetches a new executable into the install folder, starts it and ends this process. ApplyFromSelf
 * copies the running executable over the installed one through Installer, then re-registers and
 * starts it. SpawnCmdReplace does the same replacement through a batch script. A shared flag stops
 * overlapping checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace Assinador.Agent {
    /// <summary>
    /// Atualizador automatico do proprio EXE. Ao detectar versao nova, baixa
    /// para .new, executa com --apply-update e encerra o processo atual.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class AutoUpdate {
        /// <summary>
        /// One client serves both the version request and the buffered download, so the
        /// three-minute limit covers the whole file transfer.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient {
            Timeout = TimeSpan.FromMinutes(3),
        };
        /// <summary>
        /// 0 while idle and 1 while CheckAndApply runs.
        /// </summary>
        private static int _busy;

        /// <summary>
        /// The source is the running process's own path, so the replacement copies whichever
        /// executable is currently running.
        /// </summary>
        public static void ApplyFromSelf() {
            var origem = Environment.ProcessPath;
            Installer.SubstituirInstalado(origem);
            Installer.RegisterProtocol(Installer.ExePath);
            Installer.RegisterStartup(Installer.ExePath);
            Installer.Start(Installer.ExePath);
        }

        public static async Task CheckAndApply(){
            // Exchange returns the previous value, so a second concurrent call sees 1 and returns
            // without downloading.
            if(Interlocked.Exchange(ref _busy,1)==1)return;
            // Network, parse and write failures are all swallowed, and the finally clears _busy so
            // a later call can retry.
            try{
                // For example, remote "1.2.10" against installed "1.2.9" gives 10-9=1, so the
                // update proceeds; equal or older versions stop here.
                var versao=await VersaoRemota();if(versao==null||Compare(versao,Installer.Version)<=0)return;
                var pending=Path.Combine(Installer.InstallDir,"Assinador.exe.new");
                Directory.CreateDirectory(Installer.InstallDir);
                var arquivo=await Http.GetByteArrayAsync("https://updates.example/download/Assinador.exe");
                // Downloads under 1,000,000 bytes are dropped before anything is written.
                if(arquivo.Length<1000000)return;
                await File.WriteAllBytesAsync(pending,arquivo);
                Process.Start(new ProcessStartInfo{FileName=pending,Arguments="--apply-update",UseShellExecute=false,WorkingDirectory=Installer.InstallDir});
                Environment.Exit(0);
            }catch{}finally{Interlocked.Exchange(ref _busy,0);}
        }

        public static void SpawnCmdReplace(string origem){
            var destino=Installer.ExePath;var cmd=Path.Combine(Installer.InstallDir,"update.cmd");
            // The script loops, force-killing Assinador.exe and waiting a second, until the copy
            // succeeds, then starts the installed copy and deletes itself.
            File.WriteAllText(cmd,"@echo off\n:w\ntaskkill /F /IM Assinador.exe >nul 2>&1\ntimeout /t 1 /nobreak >nul\ncopy /Y \""+origem+"\" \""+destino+"\"\nif errorlevel 1 goto w\nstart \"\" \""+destino+"\"\ndel \"%~f0\"");
            Process.Start(new ProcessStartInfo{FileName="cmd.exe",Arguments="/c \""+cmd+"\"",CreateNoWindow=true,UseShellExecute=false});
        }

        private static async Task<string?> VersaoRemota(){
            // A non-success status throws here, and CheckAndApply's catch absorbs it.
            using var r=await Http.GetAsync("https://updates.example/version.json");r.EnsureSuccessStatusCode();
            using var d=JsonDocument.Parse(await r.Content.ReadAsStringAsync());return d.RootElement.TryGetProperty("version",out var v)?v.GetString():null;
        }

        public static int Compare(string a,string b){
            // Non-numeric parts count as 0, and the shorter list is padded with zeros, so "1.2"
            // and "1.2.0" compare equal; the result is the first non-zero difference, not
            // normalized to -1 or 1.
            var x=System.Linq.Enumerable.Select(a.Split('.'),part => int.TryParse(part,out var n)?n:0).ToArray();
            var y=System.Linq.Enumerable.Select(b.Split('.'),part => int.TryParse(part,out var n)?n:0).ToArray();
            for(int i=0;i<Math.Max(x.Length,y.Length);i++){var d=(i<x.Length?x[i]:0)-(i<y.Length?y[i]:0);if(d!=0)return d;}
            return 0;
        }
    }
}

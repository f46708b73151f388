/*
 * Starts the lobby server as a separate dotnet process at the address from EnvLoader.GetServerUrl.
 * It then polls the /lobby route until it answers, up to 100 tries 200 ms apart, about 20 seconds,
 * and throws if it never does. Dispose kills the process and waits up to five seconds for it to
 * exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;

/// <summary>Runs the lobby server stand-in at the address the game's env settings name.</summary>
public sealed class LobbyServerFixture : IDisposable
{
    public readonly string Url = EnvLoader.GetServerUrl();
    private readonly Process server;

    public LobbyServerFixture()
    {
        string dll = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/LobbyServer/bin/Debug/net10.0/LobbyServer.dll"));
        server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url}") { UseShellExecute = false, RedirectStandardOutput = true });
        // The empty handler keeps reading the redirected output, so the server never blocks on a
        // full pipe.
        server.OutputDataReceived += (s, e) => { };
        server.BeginOutputReadLine();
        using (var http = new System.Net.Http.HttpClient())
            for (int i = 0; i < 100; i++)
            {
                try { http.GetStringAsync(Url + "/lobby").Wait(); return; }
                catch (AggregateException) { Thread.Sleep(200); }
            }
        throw new InvalidOperationException("lobby server did not start");
    }

    public void Dispose()
    {
        if (!server.HasExited) server.Kill();
        server.WaitForExit(5000);
    }
}

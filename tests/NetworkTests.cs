/*
 * Exercises the game's network clients against real endpoints. The HTTP and WebSocket tests talk
 * to the lobby server shared through the class fixture. The TCP, UDP and peer-to-peer tests each
 * open their own loopback listener, either on a background thread or on a free port. Every
 * asynchronous check goes through Until, which keeps the engine ticking so coroutines and
 * frame-driven callbacks can finish while the test waits. Ports are read by environment key, so
 * the client under test and the local listener agree on the same number. The last test clears
 * EnvLoader's private cache by reflection between cases to check where each value comes from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class NetworkTests : GameTest, IClassFixture<LobbyServerFixture>
{
    /// <summary>
    /// Requesting the fixture makes xUnit create one LobbyServerFixture that every test in this
    /// class shares; the instance itself is not kept.
    /// </summary>
    public NetworkTests(LobbyServerFixture server) { }

    /// <summary>
    /// Polls the condition until it holds or the wall-clock deadline passes. Between checks it
    /// advances the engine one frame and sleeps 5 ms, so coroutines make progress. The final check
    /// after the loop means a condition that turns true on the last frame still counts. A condition
    /// that never holds returns false after about the given seconds.
    /// </summary>
    private static bool Until(Func<bool> condition, float seconds = 10f)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(5))
        {
            if (condition()) return true;
            Engine.RunFrames(1);
        }
        return condition();
    }

    /// <summary>
    /// int.Parse throws on a non-numeric value, so a bad port setting fails the test before any
    /// socket is bound.
    /// </summary>
    private static int EnvPort(string key) => int.Parse(EnvLoader.LoadEnv()[key]);

    [Fact]
    public void HttpClientTalksToTheLobbyServerAndReportsErrors()
    {
        // Each request runs as a coroutine on the shared client instance, so its callback fires
        // only while Until advances frames.
        var client = HttpClient.Instance;
        string reply = null, error = null, deleted = null;
        // Creates lobby 555 as player 1; the character and leave requests below reuse the same
        // lobby and player ids in their paths.
        client.StartCoroutine(client.Post("/lobby/555/create/1", "{\"lobby_name\":\"L\",\"max_players\":2}", r => reply = r));
        Assert.True(Until(() => reply != null));
        Assert.Contains("\"lobby_id\":\"555\"", reply);

        // reply is reset before being reused, or the next Until would pass at once on the previous
        // response.
        reply = null;
        client.StartCoroutine(client.Put("/lobby/555/players/1/character", "{\"character_type\":1}", r => reply = r));
        Assert.True(Until(() => reply != null));
        Assert.Contains("\"character_id\":1", reply);

        // The success callback does nothing, so only the error path can end the wait, and the
        // error text is expected to carry the 404 status.
        client.StartCoroutine(client.Get("/lobby/404", r => { }, e => error = e));
        Assert.True(Until(() => error != null));
        Assert.Contains("404", error);

        // Leaving is done last so the earlier requests still find player 1 in the lobby.
        client.StartCoroutine(client.Delete("/lobby/555/leave/1", r => deleted = r));
        Assert.True(Until(() => deleted != null));
        Assert.Contains("\"success\":true", deleted);
    }

    [Fact]
    public void WebSocketClientConnectsReceivesSendsAndCloses()
    {
        var client = HttpClient.Instance;
        string created = null;
        // The socket path needs an existing lobby, so lobby 556 is created first with the same
        // body as the HTTP test.
        client.StartCoroutine(client.Post("/lobby/556/create/1", "{\"lobby_name\":\"L\",\"max_players\":2}", r => created = r));
        Assert.True(Until(() => created != null));

        var socket = new GameObject("Socket").AddComponent<WebSocketClient>();
        var received = new List<string>();
        bool disconnected = false;
        socket.OnMessageReceived += received.Add;
        socket.OnDisconnected += () => disconnected = true;
        socket.StartCoroutine(socket.Connect(EnvLoader.GetServerUrl().Replace("http", "ws") + "/lobby/556/ws/1"));
        Assert.True(Until(() => socket.IsOpen));

        // Longer than one 4096-byte read: it still arrives as one message.
        string note = new string('x', 5000);
        // The test expects this post to be pushed to the open socket as a game_data_sync message;
        // the JSON is built by hand with the 5000-character note inline.
        client.StartCoroutine(client.Post("/lobby/556/game-data/1", "{\"maxStage\":3,\"note\":\"" + note + "\"}", r => { }));
        Assert.True(Until(() => received.Count > 0));
        // Extra frames after the first message give any further pieces time to arrive, so
        // Assert.Single also proves the long payload was not split.
        Engine.RunFrames(3);
        Assert.Contains("game_data_sync", Assert.Single(received));
        Assert.Contains(note, received[0]);

        // SendMessage and Close return tasks that are waited on synchronously; the log check
        // relies on the send having finished.
        socket.SendMessage("hello").Wait();
        Assert.True(Logged("WebSocket 메시지 전송: hello"));
        socket.Close().Wait();
        // Frames are run after Close so OnDisconnected has a chance to be raised before the flag
        // is read.
        Engine.RunFrames(3);
        Assert.True(disconnected);
        Assert.False(Logged("WebSocket 종료 오류"));
        Assert.False(socket.IsOpen);
    }

    [Fact]
    public void TcpClientSendsLinesToTheConfiguredPortLogsRepliesAndNoticesTheServerClosing()
    {
        // The listener binds the same TCP_PORT that the client resolves from its key, so the
        // client reaches it with no extra setup.
        var server = new TcpListener(IPAddress.Loopback, EnvPort("TCP_PORT"));
        server.Start();
        string first = null;
        var echo = new Thread(() =>
        {
            // A line server reads the bytes as they come, a byte-order mark included; it hangs up after "two".
            using (var peer = server.AcceptTcpClient())
            {
                // UTF8Encoding(false) with byte-order-mark detection off keeps any leading mark in
                // the text, so a mark sent by the client would make first differ from "one".
                var reader = new StreamReader(peer.GetStream(), new UTF8Encoding(false), false);
                var writer = new StreamWriter(peer.GetStream()) { AutoFlush = true };
                first = reader.ReadLine();
                // Lines are dropped until "two", and the reply is written only after it, so the
                // echo proves both sends arrived in order on one connection.
                while (reader.ReadLine() != "two") { }
                // Leaving the using block right after the reply closes the peer, which the client
                // is expected to log as the server closing the connection.
                writer.WriteLine("echo two");
            }
        }) { IsBackground = true };
        echo.Start();
        // Stop sits in the finally so the port is freed for later tests even when an assertion
        // fails.
        try
        {
            // The client gets the environment key rather than a port number.
            var client = new TCPClient("TCP_PORT");
            client.ConnectToServer();
            client.SendMessageToServer("one");
            client.SendMessageToServer("two");
            Assert.True(Until(() => Logged("Received from server: echo two")));
            Assert.Equal("one", first);
            Assert.True(Until(() => Logged("Server closed the connection.")));
            // After Disconnect, a send must be refused with the not-connected log line instead of
            // throwing.
            client.Disconnect();
            client.SendMessageToServer("three");
            Assert.True(Logged("Not connected to the server."));
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void UdpClientSendsDatagramsAndLogsReplies()
    {
        // The server socket binds UDP_PORT on loopback and is disposed when the block ends, even
        // on a failed assertion.
        using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, EnvPort("UDP_PORT"))))
        {
            var echo = new Thread(() =>
            {
                // Receive fills from with the sender's address, so the one echo goes back to the
                // client's own port; the thread answers a single datagram and exits.
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = server.Receive(ref from);
                server.Send(data, data.Length, from);
            }) { IsBackground = true };
            echo.Start();

            var client = new UDPClient("UDP_PORT");
            client.ConnectToServer();
            client.SendMessageToServer("ping");
            Assert.True(Until(() => Logged("Received from server: ping")));
            // After Disconnect a send is expected to log that the client is not initialized.
            client.Disconnect();
            client.SendMessageToServer("again");
            Assert.True(Logged("UDP client is not initialized."));
        }
    }

    [Fact]
    public void PeersConnectAndKeepSendingOverOneConnection()
    {
        // Port 0 lets the OS choose a free port; the listener is stopped at once so the host under
        // test can bind that number.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // Host and guest are both in this process and use explicit ports over loopback.
        var host = new SinglePeerP2PClient("P2P_PORT");
        host.StartListening(port);
        var guest = new SinglePeerP2PClient("P2P_PORT");
        guest.ConnectToPeer("localhost", port);
        Assert.True(Until(() => Logged("P2P connection accepted")));
        // Three sends in a row; the test waits for the third and then checks the second, so every
        // message must travel over the one accepted connection.
        guest.SendMessageToPeer("first");
        guest.SendMessageToPeer("second");
        guest.SendMessageToPeer("third");
        Assert.True(Until(() => Logged("Received P2P message: third")));
        Assert.True(Logged("Received P2P message: second"));
        Assert.False(Logged("Failed to send P2P message"));
        // The guest stops first and the host is expected to log that the peer closed; the host is
        // stopped last.
        guest.StopListening();
        Assert.True(Until(() => Logged("Peer closed the connection.")));
        host.StopListening();
    }

    [Fact]
    public void EnvLoaderReadsTheEnvironmentFirstThenTheResourceThenDefaults()
    {
        // The private static cache is cleared before each block, so each lookup starts without
        // values cached by the previous one.
        var cache = typeof(EnvLoader).GetField("_envVariables", BindingFlags.NonPublic | BindingFlags.Static);
        string resources = Resources.Root;
        try
        {
            cache.SetValue(null, null);
            Assert.Equal("127.0.0.1", EnvLoader.GetServerIp());

            cache.SetValue(null, null);
            Environment.SetEnvironmentVariable("SERVER_URL", "http://localhost:9999");
            Assert.Equal("http://localhost:9999", EnvLoader.GetServerUrl());
            Assert.Equal("localhost", EnvLoader.GetServerIp());

            cache.SetValue(null, null);
            Environment.SetEnvironmentVariable("SERVER_URL", null);
            // Pointing the resource root at the temp folder is meant to leave no resource value to
            // read, so both expected results are the defaults.
            Resources.Root = Path.GetTempPath();
            Assert.Equal("http://localhost:8000", EnvLoader.GetServerUrl());
            Assert.Equal("YOUR_STEAM_APP_ID", EnvLoader.GetSteamAppId());
        }
        finally
        {
            // Restores the process-wide variable, the resource root and the cache, so later tests
            // do not inherit this test's values.
            Environment.SetEnvironmentVariable("SERVER_URL", null);
            Resources.Root = resources;
            cache.SetValue(null, null);
        }
    }
}

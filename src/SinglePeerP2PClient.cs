using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Keeps one peer connection at a time; connecting again closes the earlier peer, and listening
/// again stops the earlier listener.
/// </summary>
public class SinglePeerP2PClient : TCPClient
{
    private TcpListener listener;
    private TcpClient peerClient;
    private Thread listenerThread;
    private Thread peerReceiveThread;

    public SinglePeerP2PClient(string portType) : base(portType)
    {
    }

    // P2P 리스너 시작 (다른 peer의 연결을 대기)
    public void StartListening(int listenPort)
    {
        try
        {
            listener?.Stop();
            listener = new TcpListener(System.Net.IPAddress.Any, listenPort);
            listener.Start();
            UnityEngine.Debug.Log($"Listening for P2P connection on port {listenPort}");

            // AcceptTcpClient blocks, so it runs on a background thread that does not keep the
            // process alive.
            listenerThread = new Thread(AcceptP2PConnection);
            listenerThread.IsBackground = true;
            listenerThread.Start();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Failed to start P2P listener: " + e.Message);
        }
    }

    // P2P 연결 수락
    private void AcceptP2PConnection()
    {
        try
        {
            UnityEngine.Debug.Log("Waiting for P2P connection...");
            // Accepts only one peer; the thread exits after this, so later peers are never
            // accepted.
            peerClient = listener.AcceptTcpClient();
            UnityEngine.Debug.Log($"P2P connection accepted from {peerClient.Client.RemoteEndPoint}");

            peerReceiveThread = new Thread(ReceivePeerMessages);
            peerReceiveThread.IsBackground = true;
            peerReceiveThread.Start();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Error accepting P2P connection: " + e.Message);
        }
    }

    // 수신된 P2P 메시지 처리
    private void ReceivePeerMessages()
    {
        try
        {
            // Disposing the reader closes the peer stream, so once this loop ends the connection
            // cannot be used for sending. The loop keeps to the peer it started with, even when
            // peerClient is replaced or cleared.
            TcpClient peer = peerClient;
            using (var stream = peer.GetStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                while (peer.Connected)
                {
                    string message = reader.ReadLine();
                    if (message != null)
                    {
                        // Messages run only on this worker thread; Unity objects cannot be touched
                        // from here.
                        UnityEngine.Debug.Log($"Received P2P message: {message}");
                    }
                    else
                    {
                        UnityEngine.Debug.Log("Peer closed the connection.");
                        break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Error receiving P2P message: " + e.Message);
        }
    }

    // 다른 peer로 연결 (peer1과 peer2 간의 P2P 연결)
    public void ConnectToPeer(string peerAddress, int peerPort)
    {
        try
        {
            peerClient?.Close();
            peerClient = new TcpClient(peerAddress, peerPort);
            UnityEngine.Debug.Log($"Connected to P2P peer at {peerAddress}:{peerPort}");

            peerReceiveThread = new Thread(ReceivePeerMessages);
            peerReceiveThread.IsBackground = true;
            peerReceiveThread.Start();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Failed to connect to P2P peer: " + e.Message);
        }
    }

    // 연결된 peer로 메시지 전송
    public void SendMessageToPeer(string message)
    {
        try
        {
            if (peerClient != null && peerClient.Connected)
            {
                // The writer is not disposed, since that would close the peer's stream for later sends.
                var writer = new StreamWriter(peerClient.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                writer.WriteLine(message);
                UnityEngine.Debug.Log($"Sent P2P message: {message}");
            }
            else
            {
                UnityEngine.Debug.LogWarning("No connected peer.");
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Failed to send P2P message: " + e.Message);
        }
    }

    // 연결 종료
    public void StopListening()
    {
        try
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            if (peerClient != null)
            {
                peerClient.Close();
                peerClient = null;
            }
            if (listenerThread != null && listenerThread.IsAlive)
            {
                // Thread.Abort throws PlatformNotSupportedException on newer .NET runtimes; the
                // catch below then swallows it.
                listenerThread.Abort();
            }
            if (peerReceiveThread != null && peerReceiveThread.IsAlive)
            {
                peerReceiveThread.Abort();
            }
            UnityEngine.Debug.Log("Stopped listening and disconnected from peer.");
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Error while stopping listener: " + e.Message);
        }
    }
}

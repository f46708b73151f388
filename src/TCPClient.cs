using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Line-based UTF-8 text client: each message is one line, and replies are only logged on a
/// background thread.
/// </summary>
public class TCPClient
{
    private TcpClient client;
    private NetworkStream stream;
    private StreamReader reader;
    private StreamWriter writer;
    private Thread receiveThread;
    private string serverAddress; // 서버 주소
    private int port;             // 포트

    public TCPClient(string portType)
    {
        LoadServerConfig(portType);
    }

    /// <summary>
    /// .env 파일에서 서버 IP와 포트를 읽어옵니다.
    /// </summary>
    private void LoadServerConfig(string portType)
    {
        try
        {
            // .env 파일 경로 직접 지정
            Dictionary<string, string> config = EnvLoader.LoadEnv("Assets/.env");

            // 원시 SERVER_IP 읽기 (Env 파일에 정의된 값 그대로 사용)
            if (config.TryGetValue("SERVER_IP", out string rawIP))
            {
                // 원시 IP 값을 가공하지 않고 그대로 serverAddress에 할당
                serverAddress = rawIP;
            }
            else
            {
                Debug.LogWarning("SERVER_IP not found in .env file. Using default address '127.0.0.1'");
                serverAddress = "127.0.0.1"; // 기본값
            }

            // 포트 읽기
            if (config.TryGetValue(portType, out string portString) && int.TryParse(portString, out int parsedPort))
            {
                port = parsedPort;
            }
            else
            {
                Debug.LogWarning("SERVER_PORT not found or invalid in .env file. Using default port 8080");
                port = 8080; // 기본값
            }

            Debug.Log($"Loaded server config: Address={serverAddress}, Port={port}");
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to load server config: " + ex.Message);
            serverAddress = "127.0.0.1";
            port = 8080;
        }
    }

    // 서버와 연결
    public void ConnectToServer()
    {
        try
        {
            client = new TcpClient(serverAddress, port);
            stream = client.GetStream();
            reader = new StreamReader(stream, Encoding.UTF8);
            // AutoFlush를 true로 설정해 버퍼 문제 해결
            writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };

            Debug.Log($"Connected to server at {serverAddress}:{port}!");

            receiveThread = new Thread(ReceiveMessages);
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to connect to server: " + e.Message);
        }
    }

    // 서버로 메시지 전송
    public void SendMessageToServer(string message)
    {
        // Connected reflects the last socket operation, so a dropped server may only show up as a
        // failed write.
        if (client == null || !client.Connected)
        {
            Debug.LogWarning("Not connected to the server.");
            return;
        }

        try
        {
            writer.WriteLine(message); // AutoFlush로 자동 전송
            Debug.Log($"Sent to server: {message}");
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to send message: " + e.Message);
        }
    }

    // 서버 메시지 수신
    void ReceiveMessages()
    {
        while (client != null && client.Connected)
        {
            try
            {
                string message = reader.ReadLine();
                if (message != null)
                {
                    Debug.Log($"Received from server: {message}");
                }
                else
                {
                    Debug.Log("Server closed the connection.");
                    break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to receive message: " + e.Message);
                // Called from the receive thread itself, so the Abort inside Disconnect targets
                // this running thread.
                Disconnect();
                break;
            }
        }
    }

    // 연결 종료
    public void Disconnect()
    {
        // Nulling client makes a second call do nothing, and it also stops the receive loop's
        // condition. The receive thread calls this too when closing breaks its read, so the two
        // calls take turns.
        lock (this)
        if (client != null)
        {
            Debug.Log("Disconnecting from server...");
            reader.Close();
            writer.Close();
            stream.Close();
            client.Close();
            client = null;

            if (receiveThread != null && receiveThread.IsAlive)
            {
                receiveThread.Abort();
            }
        }
    }
}

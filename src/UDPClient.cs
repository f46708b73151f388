/*
 * Sends UTF-8 text datagrams to a server whose address and port come from a key-value config file,
 * and logs any datagrams that come back on a background thread. The constructor fixes the address
 * and port, and ConnectToServer must run before SendMessageToServer, which otherwise only warns
 * and returns. The client field is shared by the caller's thread and the receive thread: its null
 * check ends the receive loop, and Disconnect closes and clears it. Received text is only logged
 * and is never handed back to callers.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using System.Threading;

public class UDPClient
{
    // 클라이언트 소켓
    private UdpClient client;
    private IPEndPoint serverEndPoint;
    private Thread receiveThread;
    private string serverAddress;
    private int port;

    // 생성자
    public UDPClient(string portType)
    {
        LoadServerConfig(portType);
    }

    #region 서버 설정 로드
    /// <summary>
    /// The port is read under the key passed as portType, so one config file can hold ports for
    /// several clients.
    /// </summary>
    private void LoadServerConfig(string portType)
    {
        try
        {
            // EnvLoader를 사용하여 .env 파일 로드
            Dictionary<string, string> envVariables = EnvLoader.LoadEnv("Assets/.env");
                
            // 서버 주소 읽기
            if (envVariables.TryGetValue("SERVER_IP", out string ip))
            {
                serverAddress = ip;
            }
            else
            {
                Debug.LogWarning("SERVER_IP not found in .env file. Using default address '127.0.0.1'");
                serverAddress = "127.0.0.1";
            }
                
            // 포트 번호 읽기
            if (envVariables.TryGetValue(portType, out string portStr) && int.TryParse(portStr, out int portNumber))
            {
                port = portNumber;
            }
            else
            {
                // A missing key or a value that is not an integer falls back here, so for example
                // "abc" gives port 8080.
                Debug.LogWarning("SERVER_PORT not found or invalid in .env file. Using default port 8080");
                port = 8080;
            }
                
            Debug.Log($"Loaded server config: Address={serverAddress}, Port={port}");
        }
        catch (System.Exception ex)
        {
            // Any exception while loading resets both values, so the fields always hold an address
            // and port after construction.
            Debug.LogError($"Failed to load server config: {ex.Message}");
            serverAddress = "127.0.0.1";
            port = 8080;
        }
    }
    #endregion
    
    #region 서버 연결
    public void ConnectToServer()
    {
        try
        {
            client = new UdpClient(0);  // UDP 클라이언트: 빈 포트에 바로 묶어 수신 스레드가 받을 수 있게 함
            // IPAddress.Parse accepts only a literal address, so a host name in SERVER_IP throws,
            // is caught below, and the receive thread is not started.
            serverEndPoint = new IPEndPoint(IPAddress.Parse(serverAddress), port);
            Debug.Log($"UDP client configured to send to {serverAddress}:{port}");
            
            // 메시지 수신을 위한 스레드 시작
            receiveThread = new Thread(ReceiveMessages);
            // A background thread does not keep the process alive once the main program exits.
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }
        catch (System.Exception ex) // 연결 실패
        {
            Debug.LogError("Failed to set up UDP client: " + ex.Message);
        }
    }
    #endregion
    
    #region 서버에 메시지 전송
    public void SendMessageToServer(string message)
    {
        try
        {
            if (client == null) // 클라이언트가 연결되지 않은 상태
            {
                Debug.LogWarning("UDP client is not initialized.");
                return;
            }

            byte[] data = Encoding.UTF8.GetBytes(message); // 메시지 인코딩
            client.Send(data, data.Length, serverEndPoint);
            Debug.Log($"Sent to server: {message}");
        }
        catch (System.Exception ex) // 전송 실패
        {
            Debug.LogError("Failed to send message: " + ex.Message);
        }
    }
    #endregion
    
    #region 메시지 수신
    private void ReceiveMessages()
    {
        try
        {
            while (client != null)
            {
                IPEndPoint remoteEndPoint = null;
                // Receive blocks until a datagram arrives and fills remoteEndPoint with its
                // sender; datagrams from any sender are accepted.
                byte[] data = client.Receive(ref remoteEndPoint);
                string message = Encoding.UTF8.GetString(data);
                Debug.Log($"Received from server: {message}");
            }
        }
        catch (System.Exception ex) // 수신 실패
        {
            // Closing the socket makes the blocked Receive throw, so this path is also how the
            // thread ends after a disconnect.
            Debug.LogError("Failed to receive message: " + ex.Message);
            Disconnect();
        }
    }
    #endregion
    public void Disconnect()
    {
        if (client != null)
        {
            Debug.Log("Disconnecting UDP client...");
            // Closing first unblocks the receive thread's pending Receive call.
            client.Close();
            client = null;
            if (receiveThread != null && receiveThread.IsAlive)
            {
                receiveThread.Abort();
            }
        }
    }
}

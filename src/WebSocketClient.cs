/*
 * Wraps a ClientWebSocket for a Unity object, driving the async connect and receive tasks from
 * coroutines that poll each task once per frame, and reports progress through events. Connect must
 * be run as a coroutine; on success it starts the receive loop, which raises OnMessageReceived for
 * each complete text message until a close frame, an error, or Close. SendMessage and Close are
 * awaitable tasks that share the same socket and cancellation token. OnDisconnected can be raised
 * both by the receive loop ending and by Close.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class WebSocketClient : MonoBehaviour
{
    private ClientWebSocket _webSocket;
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Set only by a successful Connect and cleared when the receive loop ends or Close runs;
    /// sending requires both this and an open socket.
    /// </summary>
    private bool _isConnected = false;
    private string _url;

    public bool IsOpen => _webSocket?.State == WebSocketState.Open;
    public string error { get; private set; }

    // 이벤트 핸들러
    public event Action<string> OnMessageReceived;
    public event Action OnConnected;
    public event Action OnDisconnected;
    public event Action<string> OnError;

    public WebSocketClient()
    {
        // The socket is created once here, and a ClientWebSocket can be connected only once, so
        // each object serves one connection.
        _webSocket = new ClientWebSocket();
        _cancellationTokenSource = new CancellationTokenSource();
    }

    // WebSocket 연결
    public System.Collections.IEnumerator Connect(string url)
    {
        _url = url;
        error = null;

        Debug.Log($"🔌 WebSocket 연결 시도: {url}");

        var connectTask = _webSocket.ConnectAsync(new Uri(url), _cancellationTokenSource.Token);
        
        // Polling the task instead of awaiting it keeps the event calls below on the coroutine,
        // which runs on Unity's main thread.
        while (!connectTask.IsCompleted)
        {
            yield return null;
        }

        // A connect cancelled by Close or destroy has no exception, yet the socket is not open.
        if (connectTask.Exception != null || connectTask.IsCanceled)
        {
            error = connectTask.Exception?.Message ?? "WebSocket 연결 취소됨";
            OnError?.Invoke(error);
            Debug.LogError($"❌ WebSocket 연결 실패: {error}");
            yield break;
        }

        _isConnected = true;
        OnConnected?.Invoke();
        Debug.Log("✅ WebSocket 연결 성공");

        // 메시지 수신 시작
        StartCoroutine(ReceiveMessages());
    }

    // 메시지 수신 코루틴
    private System.Collections.IEnumerator ReceiveMessages()
    {
        // A text message over 4096 bytes arrives over several reads; its pieces are gathered and
        // raised as one OnMessageReceived call, decoded whole so no character is split.
        var buffer = new byte[4096];
        var pieces = new System.IO.MemoryStream();

        // Checking _isConnected lets Close stop the loop at its next pass even while the socket
        // state has not yet changed.
        while (_isConnected && _webSocket.State == WebSocketState.Open)
        {
            var receiveTask = _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), _cancellationTokenSource.Token);
            
            while (!receiveTask.IsCompleted)
            {
                yield return null;
            }

            if (receiveTask.Exception != null)
            {
                error = receiveTask.Exception.Message;
                OnError?.Invoke(error);
                Debug.LogError($"❌ WebSocket 메시지 수신 오류: {error}");
                break;
            }

            var result = receiveTask.Result;

            // Binary messages match neither branch and are dropped.
            if (result.MessageType == WebSocketMessageType.Text)
            {
                // A 10000-byte message may arrive as reads of 4096, 4096 and 1808 bytes; only the
                // last has EndOfMessage set, so one 10000-byte string is decoded.
                pieces.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage) continue;
                var message = Encoding.UTF8.GetString(pieces.ToArray());
                // Emptying the stream keeps its capacity for the next message.
                pieces.SetLength(0);
                OnMessageReceived?.Invoke(message);
            }
            else if (result.MessageType == WebSocketMessageType.Close)
            {
                Debug.Log("🔌 WebSocket 연결 종료됨");
                break;
            }
        }

        _isConnected = false;
        OnDisconnected?.Invoke();
    }

    // 메시지 전송
    public async Task SendMessage(string message)
    {
        if (!_isConnected || _webSocket.State != WebSocketState.Open)
        {
            Debug.LogWarning("⚠️ WebSocket이 연결되지 않았습니다.");
            return;
        }

        try
        {
            var buffer = Encoding.UTF8.GetBytes(message);
            // Passing true for endOfMessage sends the whole string as one complete message.
            await _webSocket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Text, true, _cancellationTokenSource.Token);
            Debug.Log($"📤 WebSocket 메시지 전송: {message}");
        }
        catch (Exception ex)
        {
            error = ex.Message;
            OnError?.Invoke(error);
            Debug.LogError($"❌ WebSocket 메시지 전송 오류: {error}");
        }
    }

    // 연결 종료
    public async Task Close()
    {
        // CloseAsync is attempted only on an open socket; in any other state the method goes
        // straight to resetting the flag and cancelling.
        if (_webSocket.State == WebSocketState.Open)
        {
            try
            {
                await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Close", _cancellationTokenSource.Token);
                Debug.Log("🔌 WebSocket 연결 종료");
            }
            catch (Exception ex)
            {
                Debug.LogError($"❌ WebSocket 종료 오류: {ex.Message}");
            }
        }
        
        _isConnected = false;
        // Cancelling after the close handshake ends any connect or receive still waiting on the
        // shared token.
        _cancellationTokenSource.Cancel();
        OnDisconnected?.Invoke();
    }

    private async void OnDestroy()
    {
        // The token and socket are released only once Close has finished with them.
        await Close();
        _cancellationTokenSource?.Dispose();
        _webSocket?.Dispose();
    }
}

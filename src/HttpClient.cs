/*
 * Sends JSON requests to the game's HTTP server through one component that survives scene loads.
 * Each method is a coroutine that builds the URL as baseUrl plus the endpoint, waits for
 * UnityWebRequest, and then passes either the response text to onSuccess or a "METHOD url failed:
 * error" string to onError. Awake reads the base URL once from EnvLoader.GetServerUrl and falls
 * back to localhost port 8000 if that throws. Callers must run the returned enumerator with
 * StartCoroutine; nothing is sent until it is stepped.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class HttpClient : MonoBehaviour
{
    private string serverAddress;
    private int port;
    private string baseUrl;

    private static HttpClient _instance;
    /// <summary>
    /// When no instance exists, a new GameObject is created. AddComponent runs Awake immediately,
    /// and since _instance is still null at that moment, Awake registers the new component and
    /// loads the config before the getter returns it.
    /// </summary>
    public static HttpClient Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("HttpClient");
                _instance = go.AddComponent<HttpClient>();
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }

    /// <summary>
    /// A second copy, such as one placed in a later scene, destroys its own GameObject, so only the
    /// first instance's baseUrl is ever used.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            LoadServerConfig();
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Runs only for the instance that wins in Awake, so the URL is fixed for the rest of the
    /// session.
    /// </summary>
    private void LoadServerConfig()
    {
        try
        {
            // EnvLoader의 GetServerUrl 메서드 사용 (플랫폼별 IP/URL 자동 처리)
            baseUrl = EnvLoader.GetServerUrl();
            
            Debug.Log($"HTTP Client initialized: {baseUrl}");
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"Failed to load server config: {ex.Message}. Using default values.");
            // 에러 발생 시 기본값 사용
            baseUrl = $"http://localhost:8000";
            Debug.Log($"HTTP Client initialized: {baseUrl}");
        }
    }

    public IEnumerator Get(string endpoint, Action<string> onSuccess, Action<string> onError = null)
    {
        string url = baseUrl + endpoint;
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.SendWebRequest();

            // Success excludes both connection failures and HTTP error statuses, since
            // UnityWebRequest reports 4xx and 5xx as ProtocolError, so all of these reach onError.
            // The callbacks run before the using block disposes the request.
            if (request.result == UnityWebRequest.Result.Success)
            {
                onSuccess?.Invoke(request.downloadHandler.text);
            }
            else
            {
                string errorMsg = $"GET {url} failed: {request.error}";
                Debug.LogError(errorMsg);
                
                // HTTP 연결 차단 오류인지 확인
                if (request.error.Contains("Insecure connection not allowed"))
                {
                    Debug.LogError("🔒 HTTP 연결이 차단되었습니다. Player Settings에서 'insecureHttpOption'을 확인하세요.");
                }
                
                onError?.Invoke(errorMsg);
            }
        }
    }

    public IEnumerator Post(string endpoint, string jsonData, Action<string> onSuccess, Action<string> onError = null)
    {
        string url = baseUrl + endpoint;
        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            // A null jsonData makes GetBytes throw before anything is sent, and neither callback
            // runs. An empty string sends an empty body, as the lobby join and start calls do.
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                onSuccess?.Invoke(request.downloadHandler.text);
            }
            else
            {
                string errorMsg = $"POST {url} failed: {request.error}";
                Debug.LogError(errorMsg);
                onError?.Invoke(errorMsg);
            }
        }
    }

    public IEnumerator Put(string endpoint, string jsonData, Action<string> onSuccess, Action<string> onError = null)
    {
        string url = baseUrl + endpoint;
        using (UnityWebRequest request = new UnityWebRequest(url, "PUT"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                onSuccess?.Invoke(request.downloadHandler.text);
            }
            else
            {
                string errorMsg = $"PUT {url} failed: {request.error}";
                Debug.LogError(errorMsg);
                onError?.Invoke(errorMsg);
            }
        }
    }

    public IEnumerator Delete(string endpoint, Action<string> onSuccess, Action<string> onError = null)
    {
        string url = baseUrl + endpoint;
        // UnityWebRequest.Delete attaches no download handler, so one is added to read the reply.
        using (UnityWebRequest request = UnityWebRequest.Delete(url))
        {
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                onSuccess?.Invoke(request.downloadHandler.text);
            }
            else
            {
                string errorMsg = $"DELETE {url} failed: {request.error}";
                Debug.LogError(errorMsg);
                onError?.Invoke(errorMsg);
            }
        }
    }
}

/*
 * Builds a case-insensitive key/value table once and keeps it in a static field, so later calls
 * return the same table. Sources are tried in order, and only the first one that succeeds is used.
 * The environment is read first when SERVER_URL is set; otherwise KEY=VALUE lines come from a
 * Resources text asset named "env"; otherwise built-in fallbacks fill the table. Each getter calls
 * LoadEnv first, so no setup call is needed, and each getter supplies its own default for a key
 * the chosen source lacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class EnvLoader
{
    /// <summary>
    /// Null until the first LoadEnv call. After that it is the cache every getter reads, and
    /// nothing resets it.
    /// </summary>
    private static Dictionary<string, string> _envVariables;
    
    public static Dictionary<string, string> LoadEnv(string filePath = null)
    {
        if (_envVariables != null)
        {
            return _envVariables;
        }

        // OrdinalIgnoreCase lets a key written as "server_url" in the env asset match the
        // uppercase lookups used below.
        _envVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        bool hasEnvVariables = false;

        // 1. 시스템 환경변수에서 읽기 (최우선)
        string envServerUrl = Environment.GetEnvironmentVariable("SERVER_URL");
        // SERVER_URL acts as the switch. The Steam variables are read from the environment only
        // when it is non-empty, so setting STEAM_API_KEY alone in the environment has no effect in
        // this step.
        if (!string.IsNullOrEmpty(envServerUrl))
        {
            _envVariables["SERVER_URL"] = envServerUrl;
            
            string steamApiKey = Environment.GetEnvironmentVariable("STEAM_API_KEY");
            if (!string.IsNullOrEmpty(steamApiKey))
            {
                _envVariables["STEAM_API_KEY"] = steamApiKey;
            }
            
            string steamAppId = Environment.GetEnvironmentVariable("STEAM_APP_ID");
            if (!string.IsNullOrEmpty(steamAppId))
            {
                _envVariables["STEAM_APP_ID"] = steamAppId;
            }
            
            if (!_envVariables.ContainsKey("STEAM_API_KEY"))
            {
                Debug.Log("⚠️ STEAM_API_KEY가 설정되지 않았습니다.");
            }
            if (!_envVariables.ContainsKey("STEAM_APP_ID"))
            {
                Debug.Log("⚠️ STEAM_APP_ID가 설정되지 않았습니다.");
            }
            
            hasEnvVariables = true;
        }

        // 2. Unity Resources에서 env.txt 읽기 (환경변수가 없는 경우)
        if (!hasEnvVariables)
        {
            TextAsset envAsset = Resources.Load<TextAsset>("env");
            if (envAsset != null)
            {
                string[] lines = envAsset.text.Split('\n');
                foreach (string line in lines)
                {
                    ProcessEnvLine(line, _envVariables);
                }
                
                if (!_envVariables.ContainsKey("STEAM_API_KEY"))
                {
                    Debug.Log("⚠️ STEAM_API_KEY가 설정되지 않았습니다.");
                }
                
                if (!_envVariables.ContainsKey("STEAM_APP_ID"))
                {
                    Debug.Log("⚠️ STEAM_APP_ID가 설정되지 않았습니다.");
                }
                
                hasEnvVariables = true;
            }
        }
        
        // 3. 기본값 설정 (위의 모든 방법이 실패한 경우)
        if (!hasEnvVariables)
        {
            // Reached only when the environment lacks SERVER_URL and the env asset is missing.
            // SetDefaultValues reads the environment again, so a STEAM_APP_ID set without
            // SERVER_URL is still picked up here.
            SetDefaultValues();
            Debug.Log($"⚠️ env.txt 파일을 찾을 수 없어 기본값을 사용합니다.");
            Debug.Log($"📝 기본값 설정 개수: {_envVariables.Count}");
            
            if (!_envVariables.ContainsKey("STEAM_API_KEY"))
            {
                Debug.Log("⚠️ STEAM_API_KEY가 설정되지 않았습니다.");
            }
            
            if (!_envVariables.ContainsKey("STEAM_APP_ID"))
            {
                Debug.Log("⚠️ STEAM_APP_ID가 설정되지 않았습니다.");
            }
        }

        return _envVariables;
    }

    /// <summary>
    /// Splits at the first '=', so "A=b=c" stores key "A" with value "b=c". Blank lines, lines
    /// starting with '#', lines without '=' and lines with an empty key are skipped. A repeated key
    /// overwrites the earlier value, and Trim also strips a trailing carriage return.
    /// </summary>
    private static void ProcessEnvLine(string line, Dictionary<string, string> envVariables)
    {
        string trimmedLine = line.Trim();
        if (string.IsNullOrEmpty(trimmedLine) || trimmedLine.StartsWith("#"))
            return;

        int separatorIndex = trimmedLine.IndexOf('=');
        if (separatorIndex == -1)
            return;

        string key = trimmedLine.Substring(0, separatorIndex).Trim();
        string value = trimmedLine.Substring(separatorIndex + 1).Trim();

        if (!string.IsNullOrEmpty(key))
        {
            envVariables[key] = value;
        }
    }
    
    private static void SetDefaultValues()
    {
        // 시스템 환경변수에서 먼저 시도
        _envVariables["SERVER_URL"] = Environment.GetEnvironmentVariable("SERVER_URL") ?? "http://localhost:8000";
        _envVariables["SERVER_IP"] = Environment.GetEnvironmentVariable("SERVER_IP") ?? "localhost";
        // The ?? replaces only null, so a variable that exists but is empty is stored as an empty
        // string.
        _envVariables["STEAM_API_KEY"] = Environment.GetEnvironmentVariable("STEAM_API_KEY") ?? "YOUR_STEAM_API_KEY";
        _envVariables["STEAM_APP_ID"] = Environment.GetEnvironmentVariable("STEAM_APP_ID") ?? "YOUR_STEAM_APP_ID";

        Debug.Log($"🔧 환경변수 및 기본값 설정 완료: SERVER_URL={_envVariables["SERVER_URL"]}");
    }

    public static string GetServerUrl()
    {
        LoadEnv();
        return _envVariables.ContainsKey("SERVER_URL") ? _envVariables["SERVER_URL"] : "http://localhost:8000";
    }

    public static string GetSteamApiKey()
    {
        LoadEnv();
        return _envVariables.ContainsKey("STEAM_API_KEY") ? _envVariables["STEAM_API_KEY"] : "";
    }

    public static string GetSteamAppId()
    {
        LoadEnv();
        return _envVariables.ContainsKey("STEAM_APP_ID") ? _envVariables["STEAM_APP_ID"] : "480";
    }
    
    public static string GetServerIp()
    {
        LoadEnv();
        return _envVariables.ContainsKey("SERVER_IP") ? _envVariables["SERVER_IP"] : "localhost";
    }
}

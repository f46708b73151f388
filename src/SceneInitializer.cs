/*
 * Creates the music manager from musicManagerPrefab in Awake when LobbySoundManager.Instance is
 * null. If the prefab is unassigned, it only logs an error.
 */
using UnityEngine;

public class SceneInitializer : MonoBehaviour
{
    public GameObject musicManagerPrefab;

    void Awake()
    {
        
        if (LobbySoundManager.Instance == null)
        {
            if (musicManagerPrefab != null)
            {
                Instantiate(musicManagerPrefab);
                Debug.Log("MusicManager 오브젝트가 씬에 없어서 새로 생성되었습니다.");
            }
            else
            {
                Debug.LogError("MusicManager 프리팹이 할당되지 않았습니다. 인스펙터에서 할당해주세요.");
            }
        }
    }
}

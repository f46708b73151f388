/*
 * Shows or hides an assigned TextMeshPro object. suc() loads a scene only when ToPartner.instance
 * reports correct: at stage 6, a player without isHeart is flagged, saved and sent to HeartTuto,
 * and every other case goes to Success.
 */
using UnityEngine;   // GameObject 타입 사용을 위해 유니티 네임스페이스 필요
using UnityEngine.SceneManagement;
using TMPro;

public class TMPToggle : MonoBehaviour
{
    [Header("TextMeshPro Object to Toggle")]
    [Tooltip("Inspector에서 Toggle할 TMP GameObject를 할당하세요.")]
    public GameObject tmpObject;

    public void DisableTMP()
    {
        if (tmpObject != null)
        {
            tmpObject.SetActive(false);
        }
    }

    public void EnableTMP()
    {           
        if (tmpObject != null)
        {
            tmpObject.SetActive(true);
        }
    }
    public void suc()
    {
        if (ToPartner.instance && ToPartner.instance.correct)
        {
            if(DataManager.Instance.nowPlayer.currentStage == 6 && !DataManager.Instance.nowPlayer.isHeart){
                
                DataManager.Instance.nowPlayer.isHeart = true;
                // Saving before the scene load keeps the flag, so later stage 6 clears go to
                // Success.
                DataManager.Instance.SaveData();
                SceneManager.LoadScene("HeartTuto");
            }
            else
                SceneManager.LoadScene("Success");  
        }

    }

}

/*
 * Picks the main background from saved progress. Above stage 11 it shows main3 once stage 21 is
 * cleared and main2 before that; otherwise it shows main1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeBackgroundScreen : MonoBehaviour
{
    

    public Image backgroundImage;

    public Sprite main1;

    public Sprite main2;

    public Sprite main3;

    void Start()
    {
        if (DataManager.Instance.GetMaxStage() > 11)
        {
            if(DataManager.Instance.GetIsStageClear(21))
            {
                backgroundImage.sprite = main3;
            }
            else
            {
                backgroundImage.sprite = main2;
            }
        }
        else
        {
            backgroundImage.sprite = main1;
        }
    }    
    
}

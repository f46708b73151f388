/*
 * Switches between three map panels, each faded in and out through its own CanvasGroup. On start,
 * all panels are hidden and the one matching DataManager's currentStage fades in. Right arrows are
 * hidden according to maxStage. Each arrow button starts a transition that fully fades out the
 * shown panel and deactivates it before the neighbouring panel is activated and faded in. All
 * fades go through FadeCanvasGroup, which turns input off during the fade.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class MapUIFader : MonoBehaviour
{
   
    public CanvasGroup canvasGroup1;         
    public float fadeDuration = 0.5f;
    public GameObject panel1;
    public CanvasGroup canvasGroup2;
    public GameObject panel2;
    public CanvasGroup canvasGroup3;
    public GameObject panel3;
    public Button firstScreenRightArrow; 
    public Button secondScreenLeftArrow;
    public Button secondScreenRightArrow;
    public Button thirdScreenLeftArrow;
    void Awake()
    {
        // A group left empty in the inspector falls back to the CanvasGroup on this object, so two
        // or all three fields can end up holding the same component.
        if (canvasGroup1 == null) canvasGroup1 = GetComponent<CanvasGroup>();
        if (canvasGroup2 == null) canvasGroup2 = GetComponent<CanvasGroup>();
        if (canvasGroup3 == null) canvasGroup3 = GetComponent<CanvasGroup>();

    }
    void Start()
    {
        firstScreenRightArrow.onClick.AddListener(FirstPanelMoveRight);
        secondScreenLeftArrow.onClick.AddListener(SecondPanelMoveLeft);
        secondScreenRightArrow.onClick.AddListener(SecondPanelMoveRight);
        thirdScreenLeftArrow.onClick.AddListener(ThirdPanelMoveLeft);


        panel1.SetActive(false);
        panel2.SetActive(false);
        panel3.SetActive(false);
        // A currentStage below 6 opens the first panel, 6 to 11 opens the second, and 12 and up
        // opens the third.
        if (DataManager.Instance.nowPlayer.currentStage < 6)
        {
            StartCoroutine(FadeInFirstPanel());
        }
        else if (DataManager.Instance.nowPlayer.currentStage < 12)
        {
            StartCoroutine(FadeInSecondPanel());
        }
        else
        {
            StartCoroutine(FadeInThirdPanel());
        }
        // A maxStage below 6 hides both right arrows, 6 to 11 hides only the second, and 12 and up
        // keeps every arrow. The left arrows are never hidden.
        if (DataManager.Instance.nowPlayer.maxStage < 6)
        {

            firstScreenRightArrow.gameObject.SetActive(false);
            secondScreenRightArrow.gameObject.SetActive(false);
        }
        else if (DataManager.Instance.nowPlayer.maxStage < 12)
        {
            secondScreenRightArrow.gameObject.SetActive(false);
        }

       
    }


    /// <summary>
    /// yield return StartCoroutine waits for the fade-out to finish before the fade-in begins.
    /// </summary>
    public IEnumerator FirstPanelToSecondPanel()
    {
        yield return StartCoroutine(FadeOutFirstPanel());
        yield return StartCoroutine(FadeInSecondPanel());
    }
    public IEnumerator SecondPanelToFirstPanel()
    {
        yield return StartCoroutine(FadeOutSecondPanel());
        yield return StartCoroutine(FadeInFirstPanel());
    }
    public IEnumerator SecondPanelToThirdPanel()
    {
        yield return StartCoroutine(FadeOutSecondPanel());
        yield return StartCoroutine(FadeInThirdPanel());
    }
    public IEnumerator ThirdPanelToSecondPanel()
    {
        yield return StartCoroutine(FadeOutThirdPanel());
        yield return StartCoroutine(FadeInSecondPanel());
    }


    public IEnumerator FadeInFirstPanel()
    {
        panel1.SetActive(true);
        yield return StartCoroutine(FadeCanvasGroup(0f, 1f, canvasGroup1));

    }
    public IEnumerator FadeOutFirstPanel()
    {
        yield return StartCoroutine(FadeCanvasGroup(1f, 0f, canvasGroup1));
        panel1.SetActive(false);
    }


    public IEnumerator FadeInSecondPanel()
    {
        panel2.SetActive(true);
        yield return StartCoroutine(FadeCanvasGroup(0f, 1f, canvasGroup2));

    }
    public IEnumerator FadeOutSecondPanel()
    {
        yield return StartCoroutine(FadeCanvasGroup(1f, 0f, canvasGroup2));
        panel2.SetActive(false);
    }

    public IEnumerator FadeInThirdPanel()
    {
        panel3.SetActive(true);
        yield return StartCoroutine(FadeCanvasGroup(0f, 1f, canvasGroup3));

    }
    public IEnumerator FadeOutThirdPanel()
    {
        yield return StartCoroutine(FadeCanvasGroup(1f, 0f, canvasGroup3));
        panel3.SetActive(false);
    }







    private IEnumerator FadeCanvasGroup(float startAlpha, float endAlpha, CanvasGroup canvasGroup)
    {
        float elapsed = 0f;
        canvasGroup.alpha = startAlpha;
        // Input is blocked for the whole fade, whichever direction it runs.
        canvasGroup.interactable = false; 
        canvasGroup.blocksRaycasts = false; 

        while (elapsed < fadeDuration)
        {
            // With fadeDuration 0.5 and 0.1 s frames, t goes 0.2, 0.4 and so on up to 1.0, and the
            // loop stops once elapsed reaches 0.5. A fadeDuration of 0 or less skips the loop.
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / fadeDuration);
            canvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, t);
            yield return null;
        }

        // The end value is set directly, which matters when the loop never ran.
        canvasGroup.alpha = endAlpha; 

        // Only a fade to full opacity turns input back on, so a faded-out group stays
        // non-interactive.
        if (endAlpha == 1f)
        {
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }
    }

    /// <summary>
    /// These button handlers are registered in Start. Each one starts the matching transition
    /// coroutine and returns at once.
    /// </summary>
    public void FirstPanelMoveRight()
    {
        StartCoroutine(FirstPanelToSecondPanel());
    }
    public void SecondPanelMoveLeft()
    {
        StartCoroutine(SecondPanelToFirstPanel());
    }
    public void SecondPanelMoveRight()
    {
        StartCoroutine(SecondPanelToThirdPanel());
    }
    public void ThirdPanelMoveLeft()
    {
        StartCoroutine(ThirdPanelToSecondPanel());
    }



   

}

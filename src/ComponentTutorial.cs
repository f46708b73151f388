/*
 * Runs a scripted tutorial in which localized lines are queued and shown one at a time. When the
 * queue runs dry, the next numbered act switches scene objects, queues more lines and advances the
 * act counter. Update drives the flow from nextFlag, which Act, Scripting, key presses, Link and
 * the BothAnim coroutine set; each true value either shows the next queued line or, on an empty
 * queue, runs the current act once. At acts 14, 18 and 22 progress waits for E or Tab, and at acts
 * 16 and 22 it waits for the Answer button calling Link. Two looping coroutines animate hints
 * until the act counter passes them, and act 28 loads the "Stage" scene.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ComponentTutorial : MonoBehaviour
{
    [SerializeField] private bool appendToTutorialJson = false;

    // 키보드입력
    private bool keyboardInput = true;

    /// <summary>
    /// Starts true, so AddDialogue only queues lines. It turns false only when ShowNext runs on an
    /// empty queue, and after that the next AddDialogue displays its first line at once.
    /// </summary>
    private bool isShowing = true;

    // 대사모음큐
    private Queue<string> queue = new Queue<string>();

    // 클릭불가 Scripting
    private int[] clickBan = { 14, 16, 18, 22 };

    // SettingManager
    private SettingManager settingManager;

    /// <summary>
    /// One-shot request consumed by the next Update: it shows the next queued line or, if none
    /// remain, runs Act for the current actOrder.
    /// </summary>
    public bool nextFlag;
    /// <summary>
    /// Index of the next act Act will run, from 0 to 28. It also decides which keys and which Link
    /// branch respond.
    /// </summary>
    private int actOrder;
    /// <summary>
    /// Set by E at act 22 and cleared by BothAnim; Link's second branch requires it, so the Answer
    /// button only links both characters after E was pressed.
    /// </summary>
    private bool phase;

    [Header("Dialog")]
    public GameObject dialogueWindow;
    public TextMeshProUGUI dialogueText;
    public GameObject ClickDialogue;
    public GameObject cover;
    public GameObject rish;
    public Image rishRenderer;
    /// <summary>
    /// Act uses indexes 0, 1 and 2, so this needs at least three sprites.
    /// </summary>
    public Sprite[] rishSprite;

    [Header("Objects")]
    public GameObject constellation;
    public GameObject cluster;
    public GameObject star;
    public GameObject tools;
    public GameObject stardust;
    public GameObject stardustGlow;
    public GameObject SDkey;
    public GameObject lights;
    public GameObject Ekeys;
    public GameObject ELights;
    public GameObject hellianAnswer;
    public GameObject enoteraWrongAnwer;
    public GameObject enoteraRightAnswer;
    public GameObject PressEKey;
    public GameObject ClickMe;
    public GameObject hellianLight;
    public GameObject enoteraLight;
    public GameObject success;

    [Header("Screens")]
    public GameObject BGinside;
    public GameObject BGCanvas;
    public GameObject BlurCanvas;
    public GameObject UI;
    public GameObject UI_hellian;
    public GameObject UI_enotera;
    public GameObject optionWindow;
    public GameObject Exit;
    public GameObject ExitConfirm;

    [Header("Characters")]
    public GameObject hellian;
    public GameObject enotera;

    [Header("Buttons")]
    public GameObject enoR;
    public GameObject helR;
    public GameObject enoGUI;
    public GameObject helGUI;
    public GameObject Answer;

    [Header("Sprites")]
    public SpriteRenderer brightenStarRenderer;
    /// <summary>
    /// GlowCycle swaps between index 0 (normal) and index 1 (brightened), so at least two sprites
    /// are needed.
    /// </summary>
    public Sprite[] brightenStarSprite;

    [Header("Counts")]
    public TextMeshProUGUI stardustCount;
    public TextMeshProUGUI lightCount;

    [Header("Animators - etc")]
    public Animator glow_anim;
    public Animator SDkey_R_anim;
    public Animator E_anim1;
    public Animator E_anim2;
    public Animator E_anim3;
    public Animator E_anim4;
    public Animator PressEKey_anim;
    public Animator Link_anim;
    public Animator Hellian_anim;
    public Animator Enotera_anim;

    [Header("etc Clips")]
    public AnimationClip glow_clip;
    public AnimationClip link_clip;

    /// <summary>
    /// Position of the next not-yet-queued entry in componentLines; it only grows, so each line is
    /// queued at most once.
    /// </summary>
    private int currentLineIndex;

    private int countryCode;
    private string[] componentLines;

    void Start()
    {
        countryCode = DataManager.Instance.GetLanguageNum();
        Debug.Log(string.Format("현재언어: {0}", countryCode));

        // Language 0 reads the KR lines and 1 the EN lines; any other number leaves componentLines
        // null, so every AddDialogue returns without queuing anything.
        switch (countryCode)
        {
            case 0:
                componentLines = TutorialJsonReader.GetLines(TutorialType.Component, "KR");
                // These three lines are queued before any act, and because isShowing starts true
                // none appears until nextFlag is first set.
                AddDialogue(3);
                break;

            case 1:
                componentLines = TutorialJsonReader.GetLines(TutorialType.Component, "EN");
                AddDialogue(3);
                break;
        }

        // Only logged if missing; the PlayMark, PlaySlider, PlayConnect and PlayClear calls later
        // use this reference.
        settingManager = FindAnyObjectByType<SettingManager>();
        if (settingManager == null)
            Debug.LogError("Missing: Setting Manager");
    }

    void Update()
    {
        if (nextFlag)
        {
            // An empty queue means the current act's lines are done. nextFlag is cleared before
            // Act because Act may set it again (through Scripting or act 22) to show its first new
            // line on the next frame.
            if (queue.Count == 0)
            {
                nextFlag = false;
                Act();
            }
            else
            {
                dialogueWindow.SetActive(true);
                ShowNext();
                nextFlag = false;
            }
        }

        if (keyboardInput)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                optionWindow.SetActive(true);
                // While the options window is open E and Tab are ignored, and Escape goes to
                // SettingOff instead.
                keyboardInput = false;
            }
            else if (Input.GetKeyDown(KeyCode.E))
            {
                switch (actOrder)
                {
                    // Act 13 showed the E prompt and hid ClickDialogue; E restores the click area
                    // and sets nextFlag, which runs act 14 because the queue is empty.
                    case 14:
                        settingManager.PlayMark();
                        PressEKey.SetActive(false);
                        ClickDialogue.SetActive(true);
                        hellianLight.SetActive(true);
                        stardustCount.text = "2";
                        nextFlag = true;
                        break;

                    // At act 22, E does not advance the act; it enables the Answer button and sets
                    // phase so Link's second branch can fire.
                    case 22:
                        // Once the link has started, E no longer opens the Answer button again.
                        if (Link_anim.GetBool("BothAnim")) break;
                        settingManager.PlayMark();
                        PressEKey.SetActive(false);
                        enoteraLight.SetActive(true);
                        ClickMe.SetActive(true);
                        Button aBtn = Answer.GetComponent<Button>();
                        aBtn.interactable = true;
                        stardustCount.text = "2";
                        phase = true;
                        break;
                }
            }
            else if (Input.GetKeyDown(KeyCode.Tab))
            {
                // Tab only works at act 18, after act 17 hid the click area; nextFlag then runs
                // act 18 on the empty queue.
                if (actOrder == 18)
                {
                    settingManager.PlaySlider();
                    UI_enotera.SetActive(true);
                    UI_hellian.SetActive(false);
                    ClickDialogue.SetActive(true);
                    stardustCount.text = "1";
                    nextFlag = true;
                }
            }
        }
        else
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                SettingOff();
        }
    }
    /// <summary>
    /// Most cases queue lines, call Scripting and increment actOrder. Cases 13, 15, 17 and 21 queue
    /// nothing and only set up a key or button prompt, so the flow stalls until Update or Link sets
    /// nextFlag again.
    /// </summary>
    public void Act()
    {
        switch (actOrder)
        {
            case 0:
                cover.SetActive(true);
                constellation.SetActive(true);
                // Both language branches queue one line; other numbers reach no branch, and
                // AddDialogue would return without lines anyway.
                switch (countryCode)
                {
                    case 0:
                        AddDialogue(1);
                        break;

                    case 1:
                        AddDialogue(1);
                        break;
                }
                Scripting();
                actOrder++;
                break;

            case 1:
                constellation.SetActive(false);
                cluster.SetActive(true);
                rishRenderer.sprite = rishSprite[2];
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 2:
                rishRenderer.sprite = rishSprite[0];
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 3:
                cluster.SetActive(false);
                star.SetActive(true);
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 4:
                rishRenderer.sprite = rishSprite[2];
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 5:
                rishRenderer.sprite = rishSprite[0];
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 6:
                star.SetActive(false);
                tools.SetActive(true);
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 7:
                tools.SetActive(false);
                stardust.SetActive(true);
                // GlowCycle keeps repeating from here until actOrder reaches 9.
                GlowCoroutine();
                AddDialogue(2);
                Scripting();
                actOrder++;
                break;

            case 8:
                rishRenderer.sprite = rishSprite[1];
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 9:
                rishRenderer.sprite = rishSprite[0];
                stardust.SetActive(false);
                lights.SetActive(true);
                // EkeyCycle keeps repeating from here until actOrder reaches 11.
                EkeyCoroutine();
                AddDialogue(5);
                Scripting();
                actOrder++;
                break;

            case 10:
                lights.SetActive(false);
                cover.SetActive(false);
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 11:
                BGCanvas.SetActive(true);
                BlurCanvas.SetActive(true);
                UI.SetActive(true);
                BGinside.SetActive(false);
                UI_hellian.SetActive(true);
                AddDialogue(3);
                Scripting();
                actOrder++;
                break;

            case 12:
                hellianAnswer.SetActive(false);
                AddDialogue(2);
                Scripting();
                actOrder++;
                break;

            case 13:
                PressEKey.SetActive(true);
                PressEKey_anim.SetBool("Play", true);
                ClickDialogue.SetActive(false);
                actOrder++;
                break;

            case 14:
                // No Scripting call here, so this line waits in the queue until nextFlag is set
                // again.
                AddDialogue(1);
                actOrder++;
                break;

            case 15:
                // The Answer button becomes clickable; pressing it calls Link at act 16, which
                // continues the flow.
                ClickMe.SetActive(true);
                Button ansBtn = Answer.GetComponent<Button>();
                ansBtn.interactable = true;
                ClickDialogue.SetActive(false);
                actOrder++;
                break;

            case 16:
                AddDialogue(1);
                actOrder++;
                break;

            case 17:
                ClickDialogue.SetActive(false);
                actOrder++;
                break;

            case 18:
                AddDialogue(2);
                actOrder++;
                break;

            case 19:
                enoteraWrongAnwer.SetActive(true);
                rishRenderer.sprite = rishSprite[2];
                AddDialogue(2);
                Scripting();
                actOrder++;
                break;

            case 20:
                enoteraWrongAnwer.SetActive(false);
                enoteraRightAnswer.SetActive(true);
                AddDialogue(2);
                Scripting();
                actOrder++;
                break;

            case 21:
                PressEKey.SetActive(true);
                PressEKey_anim.SetBool("Play", true);
                enoteraRightAnswer.SetActive(false);
                ClickDialogue.SetActive(false);
                rishRenderer.sprite = rishSprite[0];
                actOrder++;
                break;

            case 22:
                // Reached when BothAnim sets nextFlag after the link animation. nextFlag is set
                // directly because Scripting skips act 22 through clickBan.
                success.SetActive(true);
                settingManager.PlayClear();
                nextFlag = true;
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 23:
                rishRenderer.sprite = rishSprite[1];
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 24:
                rishRenderer.sprite = rishSprite[0];
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 25:
                rishRenderer.sprite = rishSprite[2];
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 26:
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;

            case 27:
                AddDialogue(2);
                Scripting();
                actOrder++;
                break;

            case 28:
                // actOrder is not incremented, so this is the last act.
                SceneManager.LoadScene("Stage");
                break;
        }
    }
    public void Scripting()
    {
        // For example, at act 19, which is not banned, nextFlag becomes true and the next Update
        // shows the first of the two new lines without a click; at act 22 nothing is set.
        if (!System.Array.Exists(clickBan, x => x == actOrder))
            nextFlag = true;
    }

    void GlowCoroutine()
    {
        StartCoroutine(GlowCycle());
    }

    IEnumerator GlowCycle()
    {
        // The condition is checked only at the top, so a cycle already running when actOrder
        // reaches 9 still finishes, which takes about 4.3 seconds plus glow_clip's length.
        while (actOrder < 9)
        {
            stardustGlow.SetActive(true);
            SDkey.SetActive(true);
            SDkey_R_anim.SetBool("Play", true);
            yield return new WaitForSeconds(2);

            glow_anim.SetBool("Discover", true);
            SDkey.SetActive(false);
            // The brightened star appears only after the glow clip has played plus a 0.3 second
            // margin.
            yield return new WaitForSeconds(glow_clip.length + 0.3f);
            brightenStarRenderer.sprite = brightenStarSprite[1];

            stardustGlow.SetActive(false);
            yield return new WaitForSeconds(2);

            brightenStarRenderer.sprite = brightenStarSprite[0];
        }
    }

    void EkeyCoroutine()
    {
        StartCoroutine(EkeyCycle());
    }

    IEnumerator EkeyCycle()
    {
        // As in GlowCycle, a cycle in progress when actOrder reaches 11 completes its 4 seconds.
        while (actOrder < 11)
        {
            Ekeys.SetActive(true);
            E_anim1.SetBool("Play", true);
            E_anim2.SetBool("Play", true);
            E_anim3.SetBool("Play", true);
            E_anim4.SetBool("Play", true);
            yield return new WaitForSeconds(2);
            E_anim1.SetBool("Play", false);
            E_anim2.SetBool("Play", false);
            E_anim3.SetBool("Play", false);
            E_anim4.SetBool("Play", false);
            Ekeys.SetActive(false);
            ELights.SetActive(true);
            yield return new WaitForSeconds(2);

            ELights.SetActive(false);
        }
    }

    public void Link()
    {
        // First branch: the Answer button is disabled so a second click does nothing, HelAnim
        // plays, and nextFlag runs act 16 on the empty queue.
        if (actOrder == 16)
        {
            ClickMe.SetActive(false);
            Button aBtn = Answer.GetComponent<Button>();
            aBtn.interactable = false;
            ClickDialogue.SetActive(true);
            Link_anim.SetBool("HelAnim", true);
            nextFlag = true;
        }
        else if (actOrder == 22 && phase)
        {
            // Second branch: the act does not advance here; BothAnim sets nextFlag once the link
            // animation has had time to play.
            ClickMe.SetActive(false);
            try
            {
                Button aBtn = Answer.GetComponent<Button>();
                aBtn.interactable = false;
                Link_anim.SetBool("BothAnim", true);
                Link_anim.SetBool("ButtonPress", true);
                settingManager.PlayConnect();
                StartCoroutine(BothAnim());
            }
            catch (System.Exception e)
            {
                // If any step fails, Link_anim is switched off and the exception is only logged.
                Link_anim.enabled = false;
                Debug.Log(e);
            }
        }
    }

    private IEnumerator BothAnim()
    {
        // For example, a 1.5 second link clip gives a 5 second wait before the tutorial continues.
        yield return new WaitForSeconds(link_clip.length + 3.5f);
        nextFlag = true;
        ClickDialogue.SetActive(true);
        // Clearing phase stops Link's second branch from firing again. Scripting finds act 22 in
        // clickBan, so the nextFlag above is what advances the flow.
        phase = false;
        Scripting();
    }
    public void SettingOff()
    {
        // ExitConfirm is hidden and Exit shown, so the options window shows Exit instead of the
        // confirmation the next time it opens.
        ExitConfirm.SetActive(false);
        Exit.SetActive(true);
        optionWindow.SetActive(false);
        keyboardInput = true;
    }

    public void AddDialogue(int lineCount)
    {
        if (componentLines == null || componentLines.Length == 0)
        {
            return;
        }

        if (lineCount <= 0)
        {
            return;
        }

        // Example: with 10 lines and currentLineIndex 8, a request for 3 finds 2 remaining, queues
        // those 2 and leaves the index at 10; later calls queue nothing.
        int remainingLines = componentLines.Length - currentLineIndex;
        if (remainingLines <= 0)
        {
            return;
        }

        int linesToAdd = Mathf.Min(lineCount, remainingLines);

        for (int i = 0; i < linesToAdd; i++)
        {
            string newLine = componentLines[currentLineIndex];
            queue.Enqueue(newLine);
            currentLineIndex++;
        }

        // Only shows the first new line immediately when the previous ShowNext found the queue
        // empty.
        if (!isShowing)
        {
            ShowNext();
        }
    }

    public void ShowNext()
    {
        // An empty queue clears the text and marks isShowing false, so the next AddDialogue
        // displays its first line right away.
        if (queue.Count == 0)
        {
            dialogueText.text = "";
            isShowing = false;
            return;
        }

        string newLine = queue.Dequeue();
        dialogueText.text = newLine;
        isShowing = true;
    }

    private void AppendLinesDirectlyToTutorialJson(params string[] newLines)
    {
        // Only logs a warning and writes nothing.
        Debug.LogWarning("[ComponentTutorial] Tutorial.json 수정은 Unity Editor에서만 가능합니다.");
    }

    private string EscapeJsonString(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        // Backslashes are escaped first so the backslashes added for quotes and control characters
        // are not doubled again. For example, a"b becomes a\"b, and a line break becomes \n.
        return value
            .Replace("\\", "\\\\")
            .Replace("\"", "\\\"")
            .Replace("\n", "\\n")
            .Replace("\r", "\\r")
            .Replace("\t", "\\t");
    }
}

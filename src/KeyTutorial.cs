/*
 * Runs a scripted keyboard tutorial as a step counter driven by a dialogue queue. Start loads the
 * localized lines and queues the first group. Each time nextFlag is raised, Update either shows
 * the next queued line or, when the queue is empty, calls Act, which applies the current step's
 * scene changes, queues that step's lines and advances actOrder. Steps that call Scripting
 * continue straight into their lines. The others wait for an R, E or Tab key handled in Update, or
 * for the public Move and Link calls, whose coroutines raise nextFlag when their animations
 * finish.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Application = UnityEngine.Application;


public class KeyTutorial : MonoBehaviour
{

    [SerializeField] private bool appendToTutorialJson = false;
    /// <summary>
    /// Found in Start and used for each sound cue in the key handlers, the teleports and Linking.
    /// </summary>
    private SettingManager settingManager;
    /// <summary>
    /// Requests one dialogue advance; Update consumes it on its next run, so several raises before
    /// that still advance only once.
    /// </summary>
    public bool nextFlag = false;
    /// <summary>
    /// Index of the next Act step, 0 to 21; cases 0 to 20 each increment it, so every step runs
    /// once, while case 21 does not advance.
    /// </summary>
    private int actOrder = 0;
    /// <summary>
    /// keyboardInput gates all key polling and keyboardMode picks the key: 1 waits for R, 2 for E,
    /// 3 for Tab, 0 for none. A handled key clears both, except the Tab handler's Hellian branch,
    /// which switches to mode 2 and leaves input on.
    /// </summary>
    private bool keyboardInput = false;
    private int keyboardMode = 0;

    /// <summary>
    /// Lines waiting for display, filled by AddDialogue in keyLines order and drained one per
    /// ShowNext call.
    /// </summary>
    private Queue<string> queue = new Queue<string>();
    /// <summary>
    /// Starts true, so the lines queued in Start wait for the first nextFlag instead of appearing
    /// at once; only ShowNext on an empty queue clears it.
    /// </summary>
    private bool isShowing = true;
    /// <summary>
    /// Phase flag shared by the E handler, the Tab handler and Link: the first E press sets it, Tab
    /// then picks the Hellian view, the second E press clears it, and Link with it cleared opens a
    /// Tab round that sets it again, so the next Link runs Linking.
    /// </summary>
    private bool helianEngrave = false;
    /// <summary>
    /// Selects the MoveSequence branch: 0 and 1 step left, 2 steps up with the glow triggers; only
    /// branches 0 and 1 increment it.
    /// </summary>
    private int tilecount = 0;

    /// <summary>
    /// Swapping this RawImage's texture between the render textures below changes which camera view
    /// fills the main frame.
    /// </summary>
    [Header("Main Frame Raw")] public RawImage imageTexture;

    /// <summary>
    /// Act and the Tab handler assign these to imageTexture.
    /// </summary>
    [Header("Cameras")] public RenderTexture enoteraMainCamera;
    public RenderTexture hellianMainCamera;
    public RenderTexture resonanceCamera;
    public RenderTexture wholeViewCamera;

    [Header("Dialog")] public GameObject dialogueWindow;
    public TextMeshProUGUI dialogueText;
    public GameObject cover;
    public GameObject nextTile;
    public GameObject nextTileUp;
    public GameObject rish;
    public Image rishRenderer;
    public Sprite[] rishSprite;

    [Header("Objects")] public GameObject helianCel;
    public GameObject helianE;
    public GameObject helianR;
    public GameObject enoteraCel;
    public GameObject enoteraE;
    public GameObject enoteraR;
    public GameObject enoteraMain;
    public GameObject enoteraSolo;
    public GameObject enoteraTogether;
    public GameObject hellianMain;
    public GameObject hellianSolo;
    public GameObject hellianTogether;
    public GameObject helCel;
    public GameObject enoCel;
    public GameObject helLight;
    public GameObject enoLight;
    public GameObject helStardust;
    public GameObject enoStardust;
    public GameObject rightAnswerTiles;
    public GameObject wrongAnswerTiles;
    public GameObject tileR;
    public GameObject highlightTiles;
    public GameObject lights;
    public GameObject lightEno;
    public GameObject lightHel;
    public GameObject infoBox;
    public GameObject tabBox;
    public GameObject linkText;
    public GameObject Success;

    [Header("Buttons")] public GameObject E;
    public GameObject R;
    public GameObject Reno;
    public GameObject Rhel;
    public GameObject Answer;
    public GameObject help;

    [Header("Sprites")] public SpriteRenderer enoSprite;
    public SpriteRenderer tile1;
    public SpriteRenderer tile2;
    public SpriteRenderer tile3;
    public SpriteRenderer tile4;
    [Header("Counts")]    
    public TextMeshProUGUI stardustCount;
    public TextMeshProUGUI lightCount;

    
    [Header("Animators - Enotera")]
    public Animator enoteraMain_anim;
    public Animator enoteraSolo_anim;
    public Animator enoteraTogether_anim;
    public Animator enoteraRessonance_anim;
    [Header("Animators - Hellian")]
    public Animator hellianMain_anim;
    public Animator hellianSolo_anim;
    public Animator hellianTogether_anim;
    public Animator hellianRessonance_anim;
    [Header("Animators - etc")]
    public Animator link_anim;
    public Animator link_anim_cover;
    public Animator R_glow_anim;
    public Animator E_anim;
    public Animator R_anim;

    
    [Header("Teleport Clips (Normal)")]
    public AnimationClip teleportStartClipHel;
    public AnimationClip teleportEndClipHel;
    public AnimationClip teleportStartClipEno;
    public AnimationClip teleportEndClipEno;
    [Header("Teleport Clips (Glow)")]
    public AnimationClip teleportStartClipHelGlow;
    public AnimationClip teleportEndClipHelGlow;
    public AnimationClip teleportStartClipEnoGlow;
    public AnimationClip teleportEndClipEnoGlow;
    [Header("etc Clips")]
    public AnimationClip link_clip;
    public AnimationClip tileR_clip;


    /// <summary>
    /// Parameter names are hashed once so the int overloads of SetTrigger and ResetTrigger skip
    /// rehashing; Act passes the "IsGlow" string directly, which maps to the same parameter as
    /// hashGlow.
    /// </summary>
    readonly int hashGlow = Animator.StringToHash("IsGlow");
    readonly int hashTeleportStart = Animator.StringToHash("TeleportStart");
    readonly int hashTeleportEnd = Animator.StringToHash("TeleportEnd");
    readonly int hashTeleportStartGlow = Animator.StringToHash("TeleportStartGlow");
    readonly int hashTeleportEndGlow = Animator.StringToHash("TeleportEndGlow");
    readonly int hashSubmitStart = Animator.StringToHash("SubmitStart");
    readonly int hashSubmitStartGlow = Animator.StringToHash("SubmitStartGlow");
    readonly int hashIdle = Animator.StringToHash("Idle");
    readonly int hashIdle2 = Animator.StringToHash("Idle2");
    
    /// <summary>
    /// Handle to the pending IdleCycle so StartIdleCycle can cancel it; one handle serves every
    /// animator passed in.
    /// </summary>
    private Coroutine idleCycleCoroutine;
    /// <summary>
    /// Index of the next unread entry in keyLines; it only moves forward, so each line is queued at
    /// most once.
    /// </summary>
    private int currentLineIndex = 0;
    
    private int countryCode;
    private string[] keyLines;

    void Start()
    {

        countryCode = DataManager.Instance.GetLanguageNum(); 
        Debug.Log($"현재언어: {countryCode}");
        // Language 0 loads the KR lines and 1 the EN lines; any other number leaves keyLines null,
        // and every AddDialogue call then returns without queuing anything.
        switch (countryCode)
        {
            case 0:
                keyLines = TutorialJsonReader.GetLines(TutorialType.Key, "KR");
                break;

            case 1:
                keyLines = TutorialJsonReader.GetLines(TutorialType.Key, "EN");
                break;
        }
        settingManager = FindAnyObjectByType<SettingManager>();
        // A missing manager is only logged here; the later sound calls still reach for it.
        if (settingManager == null)
        {
            Debug.LogError("SettingManager를 찾을 수 없습니다!");
        }

        // Starts Enotera's idle cycle without glow; the false skip flag means it first waits out
        // Idle2 if that state is playing.
        StartCoroutine(ReturnToIdleRoutine(enoteraMain_anim, false, false));
        // Queued without being shown because isShowing starts true; the four lines appear one per
        // nextFlag.
        AddDialogue(4);

    }

    void Update()
    {
        // nextFlag is cleared before Act runs, so a Scripting call inside Act can raise it again
        // for the following frame; clearing it afterwards would swallow that request.
        if (nextFlag == true)
        {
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

        if (keyboardInput == true)
        {
            // R stage opened by Act step 1: input is turned off, the revealed tile appears,
            // stardust shows 1 and RCycle brings back the cover and next tile after the glow clip.
            // Dialogue is not advanced here.
            if (keyboardMode == 1)
            {
                if (Input.GetKeyDown(KeyCode.R))
                {
                    keyboardMode = 0;
                    keyboardInput = false;
                    tileR.SetActive(true);
                    R.SetActive(false);
                    stardustCount.text = "1";
                    settingManager.PlayRecord();
                    RCoroutine();
                }
            }
            else if (keyboardMode == 2)
            {
                if (Input.GetKeyDown(KeyCode.E))
                {
                    // First E press (flag false) lights Enotera and sets the flag; the second,
                    // after Tab has switched to Hellian, lights Hellian and clears it. Both resume
                    // dialogue through Scripting.
                    if (helianEngrave == false)
                    {
                        keyboardMode = 0;
                        keyboardInput = false;
                        E.SetActive(false);
                        lightEno.SetActive(true);
                        lightCount.text = "2";
                        settingManager.PlayMark();
                        helianEngrave = true;
                        Scripting();
                    }
                    else if (helianEngrave == true)
                    {
                        keyboardMode = 0;
                        keyboardInput = false;
                        E.SetActive(false);
                        lightHel.SetActive(true);
                        lightCount.text = "2";
                        settingManager.PlayMark();
                        Scripting();
                        helianEngrave = false;
                    }
                }
            }
            else if (keyboardMode == 3)
            {
                if (Input.GetKeyDown(KeyCode.Tab))
                {
                    tabBox.SetActive(false);
                    settingManager.PlaySlider();
                    // With the flag set, the view switches to Hellian with light 1 and stardust 0,
                    // E reappears and mode 2 keeps input on for the second press. With it cleared,
                    // as after Link, the view returns to Enotera, Answer reappears, input stops
                    // and the flag is set so the next Link call runs Linking.
                    if (helianEngrave == true)
                    {
                        imageTexture.texture = hellianMainCamera;
                        enoCel.SetActive(false);
                        enoLight.SetActive(false);
                        enoStardust.SetActive(false);
                        helCel.SetActive(true);
                        helLight.SetActive(true);
                        helStardust.SetActive(true);
                        lightCount.text = "1";
                        stardustCount.text = "0";
                        E.SetActive(true);
                        Reno.SetActive(false);
                        Rhel.SetActive(true);
                        E_anim.SetBool("Play", true);
                        keyboardMode = 2;
                    }
                    else
                    {
                        imageTexture.texture = enoteraMainCamera;
                        helCel.SetActive(false);
                        helLight.SetActive(false);
                        helStardust.SetActive(false);
                        enoCel.SetActive(true);
                        enoLight.SetActive(true);
                        enoStardust.SetActive(true);
                        stardustCount.text = "1";
                        lightCount.text = "2";
                        cover.SetActive(true);
                        Answer.SetActive(true);
                        link_anim_cover.SetBool("HelAnim", true);

                        helianEngrave = true;


                        keyboardInput = false;
                        keyboardMode = 0;

                    }
                }
            }
        }
    }

    /// <summary>
    /// Lines are pulled from keyLines strictly in order. Start and steps 0 to 20 request 47 lines
    /// in total, so the line groups in the JSON must match these counts or text lands on the wrong
    /// step. Steps 0, 1, 12, 13, 16 and 18 skip Scripting and wait until a key handler,
    /// MoveSequence, Linking or an outside caller raises nextFlag.
    /// </summary>
    public void Act()
    {
        switch (actOrder)
        {
            case 0:
                dialogueWindow.SetActive(false);
                cover.SetActive(true);
                nextTile.SetActive(true);
                AddDialogue(2);
                actOrder++;
                break;
            case 1:
                dialogueWindow.SetActive(true);
                cover.SetActive(false);
                keyboardMode = 1;
                keyboardInput = true;
                R.SetActive(true);
                R_anim.SetBool("Play", true);
                dialogueWindow.SetActive(false);
                AddDialogue(3);
                actOrder++;
                break;
            case 2:
                // rishSprite needs at least three entries; the steps switch between indices 2, 1
                // and 0.
                rishRenderer.sprite = rishSprite[2];
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;
            case 3:
                rishRenderer.sprite = rishSprite[0];
                imageTexture.texture = wholeViewCamera;
                AddDialogue(4);
                Scripting();
                actOrder++;
                break;
            // Steps 4 to 6 form one sequence: 4 hides the solo and together characters and
            // highlights tiles, 5 swaps to the wrong-answer tiles, and 6 restores the right-answer
            // tiles and the characters.
            case 4:
                hellianSolo.SetActive(false);
                enoteraSolo.SetActive(false);
                hellianTogether.SetActive(false);
                enoteraTogether.SetActive(false);
                cover.SetActive(true);
                highlightTiles.SetActive(true);
                AddDialogue(2);
                Scripting();
                actOrder++;
                break;
            case 5:
                rightAnswerTiles.SetActive(false);
                highlightTiles.SetActive(false);
                wrongAnswerTiles.SetActive(true);
                AddDialogue(2);
                Scripting();
                actOrder++;
                break;
            case 6:
                cover.SetActive(false);
                wrongAnswerTiles.SetActive(false);
                rightAnswerTiles.SetActive(true);
                rishRenderer.sprite = rishSprite[2];
                hellianSolo.SetActive(true);
                enoteraSolo.SetActive(true);
                hellianTogether.SetActive(true);
                enoteraTogether.SetActive(true);
                AddDialogue(2);
                Scripting();
                actOrder++;
                break;
            case 7:
                rishRenderer.sprite = rishSprite[0];
                lights.SetActive(true);
                AddDialogue(4);
                Scripting();
                actOrder++;
                break;
            // Steps 8 to 10 fire IsGlow first on Enotera's main animator, then on both resonance
            // animators, then on the rest, switching the main frame to the matching camera each
            // time.
            case 8:
                imageTexture.texture = enoteraMainCamera;
                enoteraMain_anim.SetTrigger("IsGlow");
                AddDialogue(3);
                Scripting();
                actOrder++;
                break;
            case 9:
                enoteraRessonance_anim.SetTrigger("IsGlow");
                hellianRessonance_anim.SetTrigger("IsGlow");
                imageTexture.texture = resonanceCamera;
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;
            case 10:
                imageTexture.texture = wholeViewCamera;
                hellianMain_anim.SetTrigger("IsGlow");
                hellianSolo_anim.SetTrigger("IsGlow");
                hellianTogether_anim.SetTrigger("IsGlow");
                enoteraSolo_anim.SetTrigger("IsGlow");
                enoteraTogether_anim.SetTrigger("IsGlow");
                AddDialogue(3);
                Scripting();
                actOrder++;
                break;
            case 11:
                imageTexture.texture = enoteraMainCamera;
                AddDialogue(3);
                Scripting();
                actOrder++;
                break;
            // Enotera's main sprite and animator stay off until MoveSequence's branch 2 turns them
            // back on before the upward glow move.
            case 12:
                dialogueWindow.SetActive(false);
                enoteraMain_anim.enabled = false;
                enoSprite.enabled = false;
                cover.SetActive(true);
                nextTileUp.SetActive(true);
                AddDialogue(1);
                actOrder++;
                break;
            case 13:
                dialogueWindow.SetActive(false);
                E.SetActive(true);
                E_anim.SetBool("Play", true);
                keyboardInput = true;
                keyboardMode = 2;
                rishRenderer.sprite = rishSprite[1];
                AddDialogue(1);
                actOrder++;
                break;
            case 14:
                rishRenderer.sprite = rishSprite[0];
                infoBox.SetActive(true);
                AddDialogue(3);
                Scripting();
                actOrder++;
                break;
            case 15:
                infoBox.SetActive(false);
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;
            // Opens the Tab stage while the flag is still set from the first E press, so Tab leads
            // to the Hellian view and a second E stage.
            case 16:
                dialogueWindow.SetActive(false);
                tabBox.SetActive(true);
                keyboardInput = true;
                keyboardMode = 3;
                AddDialogue(1);
                actOrder++;
                break;
            case 17:
                dialogueWindow.SetActive(true);
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;
            // Shows Answer and waits. Link then needs two calls: the first opens a Tab round, and
            // the second, after Tab has set helianEngrave, plays Linking.
            case 18:
                dialogueWindow.SetActive(false);
                cover.SetActive(true);
                Answer.SetActive(true);
                rishRenderer.sprite = rishSprite[1];
                AddDialogue(1);
                actOrder++;
                break;
            case 19:
                rishRenderer.sprite = rishSprite[0];
                AddDialogue(3);
                Scripting();
                actOrder++;
                break;
            case 20:
                rish.SetActive(false);
                cover.SetActive(true);
                help.SetActive(true);
                AddDialogue(1);
                Scripting();
                actOrder++;
                break;
            case 21:
                // Loading by name requires a scene called Stage in the build settings.
                SceneManager.LoadScene("Stage");
                break;
        }

    }

    /// <summary>
    /// Only raises the flag; the advance itself happens in a later Update, after the current Act
    /// call or coroutine step has finished.
    /// </summary>
    public void Scripting()
    {
        nextFlag = true;
    }

    public void Move()
    {
        cover.SetActive(false);
        // Branches 0 and 2 hide the cover again; branch 1 relies on the line above.
        StartCoroutine(MoveSequence());
    }

    IEnumerator ReturnToIdleRoutine(Animator currentAnimator, bool skipIdle2Wait, bool glow)
    {
        if (currentAnimator == null) yield break;

        // Idle2에 있을 때만 완료될 때까지 대기
        if (skipIdle2Wait == false)
        {
            // Waits frame by frame while the base layer's normalizedTime is below 1, so one full
            // Idle2 play finishes before Idle is triggered.
            if (currentAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle2"))
            {
                while (currentAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
                    yield return null;
            }
        }

        if (glow)
        {
            // Glow is set before Idle so both triggers are pending together; then a fresh idle
            // cycle replaces any pending one.
            currentAnimator.SetTrigger(hashGlow);
        }
        currentAnimator.SetTrigger(hashIdle);
        StartIdleCycle(currentAnimator);
    }

    void StartIdleCycle(Animator currentAnimator)
    {
        // Stopping the old coroutine keeps at most one Idle2 trigger pending, for example when
        // MoveSequence's branch 2 starts two idle routines in turn.
        if (idleCycleCoroutine != null)
            StopCoroutine(idleCycleCoroutine);
        
        idleCycleCoroutine = StartCoroutine(IdleCycle(currentAnimator));
    }

    IEnumerator IdleCycle(Animator currentAnimator)
    {
        // 5~10초 대기
        yield return new WaitForSeconds(Random.Range(5f, 10f));
        
        if (currentAnimator != null)
        {
            // Fires Idle2 once; another cycle starts only when ReturnToIdleRoutine runs again.
            currentAnimator.SetTrigger(hashIdle2);
        }
    }

    private void RCoroutine()
    {
        R.SetActive(false);
        tileR.SetActive(true);
        StartCoroutine(RCycle());
    }

    IEnumerator RCycle()
    {   
        
        R_glow_anim.SetBool("Discover", true);
        // Waits the tile clip's length plus 0.3 seconds so the reveal finishes before the cover
        // and next-tile prompt return.
        yield return new WaitForSeconds(tileR_clip.length+0.3f);
        cover.SetActive(true);
        nextTile.SetActive(true);
    }

    IEnumerator MoveSequence()
    {
        // Each branch waits for the start clip, moves Enotera 15 units while it sits between the
        // two clips, waits for the end clip, then returns to idle and raises nextFlag. Branches 0
        // and 1 use Translate(-15, 0, 0); branch 2 uses Translate(0, 15, 0) with the glow
        // triggers.
        switch(tilecount)
        {
            case 0:
                cover.SetActive(false);
                yield return StartCoroutine(TeleportCoroutine(0));
                // Tile sorting orders change between the two clips: branch 0 sets tile1 to 2 and
                // tile2 to 0, branch 1 lowers tile3, and branch 2 raises tile3 and lowers tile4.
                tile1.sortingOrder = 2;
                enoteraMain.transform.Translate(-15, 0, 0);
                tile2.sortingOrder = 0;
                yield return StartCoroutine(TeleportCoroutine(1));
                StartCoroutine(ReturnToIdleRoutine(enoteraMain_anim, false, false));
                tilecount++;
                Scripting();
                break;
            case 1:
                yield return StartCoroutine(TeleportCoroutine(0));
                enoteraMain.transform.Translate(-15, 0, 0);
                tile3.sortingOrder = 0;
                yield return StartCoroutine(TeleportCoroutine(1));
                StartCoroutine(ReturnToIdleRoutine(enoteraMain_anim, false, false));
                tilecount++;
                Scripting();
                break;
            case 2:
                cover.SetActive(false);
                // Re-enables what Act step 12 turned off. The first ReturnToIdleRoutine is not
                // awaited and runs alongside the teleport; the second call's StartIdleCycle
                // replaces its pending Idle2.
                enoSprite.enabled = true;
                enoteraMain_anim.enabled = true;
                StartCoroutine(ReturnToIdleRoutine(enoteraMain_anim, false, true));
                yield return StartCoroutine(TeleportCoroutine(3));
                tile3.sortingOrder = 2;
                enoteraMain.transform.Translate(0, 15, 0);
                tile4.sortingOrder = 0;
                yield return StartCoroutine(TeleportCoroutine(4));
                StartCoroutine(ReturnToIdleRoutine(enoteraMain_anim, false, true));
                Scripting();
                break;
        }
    }

    IEnumerator TeleportCoroutine(int i)
    {
        // Each case fires its trigger, waits the clip's length and then resets the trigger, so one
        // the animator never consumed cannot fire a transition later. The start cases play the
        // teleport sound after their wait, and unlisted values such as 2 finish at once.
        switch(i)
        {
            case 0://Enotera Start
                enoteraMain_anim.SetTrigger(hashTeleportStart);
                yield return new WaitForSeconds(teleportStartClipEno.length);
                if (settingManager != null) settingManager.PlayTeleport();
                enoteraMain_anim.ResetTrigger(hashTeleportStart);
                break;
            case 1: //Enotera End
                enoteraMain_anim.SetTrigger(hashTeleportEnd);
                yield return new WaitForSeconds(teleportEndClipEno.length);
                enoteraMain_anim.ResetTrigger(hashTeleportEnd);
                break;
            case 3://Enotera Glow Start
                enoteraMain_anim.SetTrigger(hashTeleportStartGlow);
                yield return new WaitForSeconds(teleportStartClipEno.length);
                if (settingManager != null) settingManager.PlayTeleport();
                enoteraMain_anim.ResetTrigger(hashTeleportStartGlow);
                break;
            case 4: //Enotera Glow End
                enoteraMain_anim.SetTrigger(hashTeleportEndGlow);
                yield return new WaitForSeconds(teleportEndClipEno.length);
                enoteraMain_anim.ResetTrigger(hashTeleportEndGlow);
                break;
        }
    }

    public void Link()
    {
        // With the flag cleared, this plays the Hellian link animation and opens the Tab stage,
        // whose handler sets the flag; with it set, it runs Linking.
        if(helianEngrave == false)
        {
          cover.SetActive(false);
          Answer.SetActive(false);
          link_anim.SetBool("HelAnim", true);
          tabBox.SetActive(true);
          keyboardInput = true;
          keyboardMode = 3;   
        }
        else
        {
          cover.SetActive(false);
          Answer.SetActive(false);
          StartCoroutine(Linking());  
        }

    }

    IEnumerator Linking()
    {
        link_anim.SetBool("BothAnim", true);
        link_anim.SetBool("ButtonPress", true);
        settingManager.PlayConnect();
        // Waits the link clip plus 0.5 seconds before showing Success, playing the clear sound and
        // raising nextFlag to continue the dialogue.
        yield return new WaitForSeconds(link_clip.length + 0.5f);
        Success.SetActive(true);
        settingManager.PlayClear();
        Scripting();
    }

    public void AddDialogue(int lineCount)
    {
        if (keyLines == null || keyLines.Length == 0)
            return;

        if (lineCount <= 0)
            return;

        // The request is clamped to the unread lines: with 47 of 50 read, asking for 4 queues 3
        // and moves the index to 50, after which every call returns early.
        int remaining = keyLines.Length - currentLineIndex;
        if (remaining <= 0)
            return;

        int countToAdd = Mathf.Min(lineCount, remaining);

        for (int i = 0; i < countToAdd; i++)
        {
            string line = keyLines[currentLineIndex];
            queue.Enqueue(line);
            currentLineIndex++;
        }

        // The first new line is shown at once only when display had stopped on an empty queue;
        // otherwise the lines wait for nextFlag.
        if (isShowing == false)
        {
            ShowNext();
        }
    }

    public void ShowNext()
    {
        // An empty queue blanks the text and clears isShowing, so the next AddDialogue shows its
        // first line by itself.
        if (queue.Count == 0)
        {
            dialogueText.text = "";
            isShowing = false;
            return;
        }

        string text = queue.Dequeue();
        dialogueText.text = text;
        isShowing = true;
    }

    private void AppendLinesDirectlyToTutorialJson(params string[] newLines)
    {
        Debug.LogWarning("[KeyTutorial] Tutorial.json 수정은 Unity Editor에서만 가능합니다.");
    }

    // 특수문자가 포함된 문장을 JSON에 넣을 때 깨지지 않도록 최소한의 이스케이프 처리
    private string EscapeJsonString(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        // 역슬래시, 따옴표, 줄바꿈 정도만 처리
        return value
            .Replace("\\", "\\\\")
            .Replace("\"", "\\\"")
            .Replace("\n", "\\n")
            .Replace("\r", "\\r")
            .Replace("\t", "\\t");
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lobby screen state driven purely by local UI toggles. Generating a code sets up the host layout
/// and makes this player the host; joining with a code sets up the guest layout.
/// </summary>
public class MultiplayerLobbyUI : MonoBehaviour
{
    [Header("UI Elements")]
    public GameObject leftPanel; // 초대하기, 초대코드 입력 패널
    public GameObject rightPanel; // 친구 정보, 캐릭터 선택 UI
    public GameObject inviteCodePanel; // 초대 코드 생성 패널
    public GameObject guestInfoPanel; // 친구 정보 패널
    public InputField inviteCodeInputField; // 초대 코드 입력 필드
    public Button generateCodeButton; // 초대 코드 생성 버튼
    public Button joinWithCodeButton; // 초대 코드로 참여 버튼
    public Button startGameButton; // 게임 시작 버튼
    public Button readyButton; // 준비 버튼 (친구)
    public Image hostCharacterImage; // 호스트 캐릭터 이미지
    public Image guestCharacterImage; // 친구 캐릭터 이미지
    public Button switchCharacterButton; // 캐릭터 변경 버튼 (호스트)
    public Button kickGuestButton; // 친구 강퇴 버튼

    [Header("Character Sprites")]
    public Sprite character1Sprite;
    public Sprite character2Sprite;

    private bool isHost; // 현재 플레이어가 호스트인지 여부
    private bool isGuestReady;
    private bool isHostUsingCharacter1 = true;

    /// <summary>
    /// Start is disabled until a guest marks ready; SetGuestReady is the only place that re-enables
    /// it.
    /// </summary>
    void Start()
    {
        startGameButton.interactable = false;

        // 초기화 파트
        readyButton.gameObject.SetActive(false);
        switchCharacterButton.gameObject.SetActive(false);
        kickGuestButton.gameObject.SetActive(false);

        guestInfoPanel.SetActive(false);
        inviteCodePanel.SetActive(true);
        
        readyButton.onClick.AddListener(SetGuestReady);
        startGameButton.onClick.AddListener(StartGame);
        switchCharacterButton.onClick.AddListener(SwitchHostCharacter);
        kickGuestButton.onClick.AddListener(KickGuest);
        generateCodeButton.onClick.AddListener(() => { isHost = true; SetupHostUI(); });
        joinWithCodeButton.onClick.AddListener(SetupGuestUI);
    }
    
    /// <summary>
    /// Host layout: invite panel visible, guest portrait hidden until OnGuestJoined shows it.
    /// </summary>
    void SetupHostUI()
    {
        inviteCodePanel.SetActive(true);
        guestInfoPanel.SetActive(false);
        rightPanel.SetActive(true);
        hostCharacterImage.gameObject.SetActive(true);
        guestCharacterImage.gameObject.SetActive(false);
        readyButton.gameObject.SetActive(false);
        switchCharacterButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Called when a guest arrives; swaps the invite panel for guest info and exposes the kick
    /// button.
    /// </summary>
    public void OnGuestJoined()
    {
        inviteCodePanel.SetActive(false);
        guestInfoPanel.SetActive(true);
        guestCharacterImage.gameObject.SetActive(true);
        kickGuestButton.gameObject.SetActive(true); // Enable Kick button when guest joins
        Debug.Log("Guest has joined the game.");
    }
    
    /// <summary>
    /// Guest layout: sees both portraits and a ready button, but cannot switch characters or kick.
    /// </summary>
    void SetupGuestUI()
    {
        rightPanel.SetActive(true);
        inviteCodePanel.SetActive(false);
        guestInfoPanel.SetActive(true);
        hostCharacterImage.gameObject.SetActive(true);
        guestCharacterImage.gameObject.SetActive(true);
        readyButton.gameObject.SetActive(true);
        switchCharacterButton.gameObject.SetActive(false);
        kickGuestButton.gameObject.SetActive(false);
    }
    
    void SetGuestReady()
    {
        isGuestReady = true;
        Debug.Log("Guest is ready!");
        startGameButton.interactable = true;
    }

    /// <summary>
    /// Host and guest always hold opposite sprites; one press swaps both so they never show the
    /// same character.
    /// </summary>
    void SwitchHostCharacter()
    {
        // Switch between character 1 and character 2 for host
        if (isHostUsingCharacter1)
        {
            hostCharacterImage.sprite = character2Sprite;
            guestCharacterImage.sprite = character1Sprite;
        }
        else
        {
            hostCharacterImage.sprite = character1Sprite;
            guestCharacterImage.sprite = character2Sprite;
        }
        isHostUsingCharacter1 = !isHostUsingCharacter1;
        Debug.Log("Host switched character. Host now using: " + (isHostUsingCharacter1 ? "Character 1" : "Character 2"));
    }
    
    /// <summary>
    /// Returns the host to the waiting state and clears readiness, so a later guest must press
    /// ready again before Start is enabled.
    /// </summary>
    void KickGuest()
    {
        Debug.Log("Guest has been kicked from the game.");
        guestInfoPanel.SetActive(false);
        inviteCodePanel.SetActive(true);
        guestCharacterImage.gameObject.SetActive(false);
        readyButton.gameObject.SetActive(false);
        startGameButton.interactable = false;
        isGuestReady = false;
    }

    /// <summary>
    /// Requires both host and guest ready; with isHost true but the guest not ready, nothing is
    /// logged.
    /// </summary>
    void StartGame()
    {
        if (isHost && isGuestReady)
        {
            Debug.Log("Starting multiplayer game in host mode.");
        }
        else if (!isHost)
        {
            Debug.Log("Guest cannot start the game.");
        }
    }
}

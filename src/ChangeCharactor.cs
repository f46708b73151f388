using UnityEngine;
using UnityEngine.UI;

public class ChangeCharactor : MonoBehaviour
{
    public Button _SunButton;
    public Button _MoonButton;

    /// <summary>
    /// These are indexed by the selection constants below, so the sprite sheet must hold at least
    /// four frames in that order, or the lookups go out of range.
    /// </summary>
    Sprite[] multiSprites;
    private LobbyManager _lobbyManager;
    
    // 캐릭터 선택 상태
    private const int HOST_SELECTED_YELLOW = 0;  // 호스트가 선택한 캐릭터 (노란색)
    private const int GUEST_SELECTED_PURPLE = 1; // 게스트가 선택한 캐릭터 (보라색)
    /// <summary>
    /// This value is declared but never used as an index here.
    /// </summary>
    private const int BOTH_SELECTED = 2;         // 둘 다 선택한 캐릭터 (합본)
    private const int NOT_SELECTED = 3;          // 선택되지 않은 상태
    
    private const int SUN_CHARACTER = 0;         // 쿠루루쿠 (Sun)
    private const int MOON_CHARACTER = 1;        // 루루룩 (Moon)

    void Start()
    {
        // 캐릭터 선택 스프라이트 로드
        multiSprites = Resources.LoadAll<Sprite>("캐릭터_선택프레임");

        // 로비 매니저 찾기
        _lobbyManager = FindObjectOfType<LobbyManager>();

        // 버튼 이벤트 등록
        _SunButton.onClick.AddListener(() => SelectedCharactor(SUN_CHARACTER));
        _MoonButton.onClick.AddListener(() => SelectedCharactor(MOON_CHARACTER));
        
        // 초기 UI 설정
        UpdateCharacterUI();
    }

    private void SelectedCharactor(int characterType)
    {
        if (_lobbyManager == null)
        {
            return;
        }
        
        // LobbyManager에 선택을 전송
        _lobbyManager.UpdateCharacterSelection(characterType);
        
        // The UI is redrawn right after sending, from the LobbyManager's current values. If the
        // selection is applied later, the frame lags until OnLobbyDataUpdated is called.
        UpdateCharacterUI();
    }
    
    /// <summary>
    /// 캐릭터 선택 UI 업데이트
    /// </summary>
    private void UpdateCharacterUI()
    {
        if (_lobbyManager == null) return;
        
        bool isHost = _lobbyManager.IsHost;
        int hostCharacter = _lobbyManager.HostCharacter;
        int guestCharacter = _lobbyManager.GuestCharacter;
        
        // 각 캐릭터 버튼의 상태에 따라 스프라이트 설정
        if (isHost)
        {
            UpdateButtonUI(_SunButton, SUN_CHARACTER, hostCharacter, guestCharacter, true);
            UpdateButtonUI(_MoonButton, MOON_CHARACTER, hostCharacter, guestCharacter, true);
        }
        else
        {
            UpdateButtonUI(_SunButton, SUN_CHARACTER, hostCharacter, guestCharacter, false);
            UpdateButtonUI(_MoonButton, MOON_CHARACTER, hostCharacter, guestCharacter, false);
        }
    }
    
    /// <summary>
    /// 개별 버튼 UI 업데이트
    /// </summary>
    private void UpdateButtonUI(Button button, int characterType, int hostCharacter, int guestCharacter, bool isHost)
    {
        // The local player's own pick takes priority. If both players chose the same character, it
        // shows the local player's colour, never a combined frame.
        if (isHost)
        {
            // 호스트 시점
            if (hostCharacter == characterType)
            {
                // 내가 선택한 캐릭터 - 노란색 테두리
                button.image.sprite = multiSprites[HOST_SELECTED_YELLOW];
            }
            else if (guestCharacter == characterType)
            {
                // 상대가 선택한 캐릭터 - 보라색 테두리
                button.image.sprite = multiSprites[GUEST_SELECTED_PURPLE];
            }
            else
            {
                // 선택되지 않은 캐릭터
                button.image.sprite = multiSprites[NOT_SELECTED];
            }
        }
        else
        {
            // 게스트 시점
            if (guestCharacter == characterType)
            {
                // 내가 선택한 캐릭터 - 보라색 테두리
                button.image.sprite = multiSprites[GUEST_SELECTED_PURPLE];
            }
            else if (hostCharacter == characterType)
            {
                // 상대가 선택한 캐릭터 - 노란색 테두리
                button.image.sprite = multiSprites[HOST_SELECTED_YELLOW];
            }
            else
            {
                // 선택되지 않은 캐릭터
                button.image.sprite = multiSprites[NOT_SELECTED];
            }
        }
    }
    
    /// <summary>
    /// 로비 데이터 업데이트시 호출되는 메서드
    /// </summary>
    public void OnLobbyDataUpdated()
    {
        UpdateCharacterUI();
    }
}

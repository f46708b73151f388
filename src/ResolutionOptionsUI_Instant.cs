/*
 * Fills a dropdown from MainCamera's resolution list, picks and applies a starting entry, then
 * applies each later user choice. The start comes from DataManager's resolution type when syncing,
 * else from a saved PlayerPrefs index, else from the camera's initialIndex. A type maps to the
 * entry nearest 1366×768 or 1920×1080 by squared distance, and an entry maps back to whichever of
 * those two sizes is closer. _suppressCallbacks blocks OnOptionChanged while the dropdown is
 * filled or set from code.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ResolutionOptionsUI_Instant : MonoBehaviour
{
    [Header("참조")]
    public MainCamera mainCameraCtrl;   // 해상도 적용기
    public TMP_Dropdown resolutionDropdown;

    [Header("DataManager 연동")]
    public bool syncWithDataManager = true;  // getTypeOfResolution/SetTypeOfResolution 사용

    [Header("선택 저장 (선택)")]
    public bool usePlayerPrefs = false;      // syncWithDataManager=false일 때만 사용
    const string PREF_RES_INDEX = "res_index";

    bool _suppressCallbacks;

    void Awake()
    {
        if (mainCameraCtrl == null)
            mainCameraCtrl = Camera.main?.GetComponent<MainCamera>();
    }

    void Start()
    {
        BuildDropdownOptions();
        LoadInitialSelection();     // 초기값에 따라 적용

        // The listener is attached only after the first selection is applied, so setup never runs
        // the change handler.
        resolutionDropdown.onValueChanged.AddListener(_ => OnOptionChanged());
    }

    /* ============ 드롭다운 옵션/초기화 ============ */

    void BuildDropdownOptions()
    {
        _suppressCallbacks = true;

        resolutionDropdown.ClearOptions();
        var options = new List<string>();

        var list = mainCameraCtrl != null ? mainCameraCtrl.resolutions : null;
        // With no camera or an empty list, a single placeholder option is shown.
        if (list == null || list.Length == 0)
        {
            options.Add("No Resolutions");
            resolutionDropdown.AddOptions(options);
            _suppressCallbacks = false;
            return;
        }

        for (int i = 0; i < list.Length; i++)
        {
            // "이름  1920×1080"
            options.Add($"{list[i].name}  {list[i].width}×{list[i].height}");
        }

        resolutionDropdown.AddOptions(options);
        _suppressCallbacks = false;
    }

    void LoadInitialSelection()
    {
        int idx = 0;

        // The DataManager type comes first, then the saved index, then the camera's initialIndex;
        // both index paths are clamped to the list.
        if (syncWithDataManager && DataManager.Instance != null)
        {
            // 해상도 타입(0/1/2) 읽기 → 인덱스 결정
            int type = DataManager.Instance.GetTypeOfResolution();
            idx = FindIndexForType(type);
        }
        else if (usePlayerPrefs && PlayerPrefs.HasKey(PREF_RES_INDEX))
        {
            idx = Mathf.Clamp(PlayerPrefs.GetInt(PREF_RES_INDEX), 0, mainCameraCtrl.resolutions.Length - 1);
        }
        else
        {
            idx = Mathf.Clamp(mainCameraCtrl.initialIndex, 0, mainCameraCtrl.resolutions.Length - 1);
        }

        _suppressCallbacks = true;
        resolutionDropdown.SetValueWithoutNotify(idx);   // 드롭다운엔 무음으로
        _suppressCallbacks = false;

        // 실제 카메라에 적용
        mainCameraCtrl.ApplyResolution(idx);

        // (선택) 해상도 타입과 드롭다운 상태를 정합성있게 맞추고 싶다면:
        if (syncWithDataManager && DataManager.Instance != null)
        {
            // Writes the type back only when the chosen entry maps to a different type; because
            // InferTypeFromIndex returns only 1 or 2, a stored 0 is replaced here.
            var type = InferTypeFromIndex(idx);
            if (type != DataManager.Instance.GetTypeOfResolution())
                DataManager.Instance.SetTypeOfResolution(type); // ← 저장 동기화(선택)
        }
    }

    /* ============ 변경 핸들러 ============ */

    void OnOptionChanged()
    {
        if (_suppressCallbacks) return;

        // Clamped to the camera list's index range before use.
        int idx = Mathf.Clamp(resolutionDropdown.value, 0, mainCameraCtrl.resolutions.Length - 1);
        mainCameraCtrl.ApplyResolution(idx);

        if (syncWithDataManager && DataManager.Instance != null)
        {
            int type = InferTypeFromIndex(idx);     // 0: 네이티브, 1: 저사양, 2: 고사양
            DataManager.Instance.SetTypeOfResolution(type);
        }

        if (usePlayerPrefs)
        {
            PlayerPrefs.SetInt(PREF_RES_INDEX, idx);
            PlayerPrefs.Save();
        }
    }

    /* ============ 타입 ↔ 동적 목표의 매핑/근사 ============ */

    // 0: native(현재 모니터) / 1: 저사양(1366×768) / 2: 고사양(1920×1080)
    int FindIndexForType(int type)
    {
        // Type 1 targets 1366×768; every other type, including 0, targets 1920×1080.
        Vector2Int target = (type == 1)
            ? new Vector2Int(1366, 768)
            : new Vector2Int(1920, 1080);

        return FindClosestIndex(target);
    }

    int InferTypeFromIndex(int idx)
    {
        var opt = mainCameraCtrl.resolutions[idx];
        var wh = new Vector2Int(opt.width, opt.height);

        // For example, 1600×900 is 72180 from the low target and 134800 from the high one, so it
        // becomes type 1; ties also go to 1.
        float dLow = DistanceSq(wh, new Vector2Int(1366, 768));
        float dHigh = DistanceSq(wh, new Vector2Int(1920, 1080));
        return (dLow <= dHigh) ? 1 : 2; // 가까운 쪽으로 분류(필요시 threshold 추가 가능)
    }

    int FindClosestIndex(Vector2Int targetWH)
    {
        int best = 0;
        long bestD = long.MaxValue;

        for (int i = 0; i < mainCameraCtrl.resolutions.Length; i++)
        {
            var r = mainCameraCtrl.resolutions[i];
            // Distances use long so squaring large pixel differences cannot overflow; strict <
            // keeps the first of equally close entries, and an empty list returns 0.
            long dx = r.width - targetWH.x;
            long dy = r.height - targetWH.y;
            long d = dx * dx + dy * dy;
            if (d < bestD) { bestD = d; best = i; }
        }
        return best;
    }

    static long DistanceSq(Vector2Int a, Vector2Int b)
    {
        long dx = a.x - b.x, dy = a.y - b.y;
        return dx * dx + dy * dy;
    }
}

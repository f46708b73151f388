/*
 * Turns mouse and key input into changes on the current pilot's MapModel and redraws MapView. Each
 * frame it first checks that the player is not teleporting and that no blocking canvas is open. It
 * then runs the handlers for left click (preview), R (discover), E (toggle carve) and F (clear
 * carves). Each handler gets pilot, MapData and MapModel from TryGetCurrentMap, reads the pilot's
 * cell, changes the model, redraws one tile or all overlays and plays a sound. The preview is also
 * refreshed when a teleport ends, through Player's OnTileClicked event.
 */
using UnityEngine;

public class MapController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private MapView mapView;
    [SerializeField] private CelestialCanvasToggle cKeyToggle;
    [SerializeField] private TipCanvasToggle imageSequencer;

    private SettingManager settingManager;

    private void Awake()
    {
        if (mapView == null)
        {
            mapView = GetComponent<MapView>();
        }

        // May stay null; every sound call uses ?. so a missing SettingManager only silences
        // feedback.
        settingManager = FindAnyObjectByType<SettingManager>();
    }

    private void Start()
    {
        RenderCurrentPilotMap();
        // Player.Awake sets Player.Instance before Start runs; the matching unsubscribe is in
        // OnDestroy.
        if (Player.Instance != null)
            Player.Instance.OnTileClicked += RefreshPreviewAtCurrentTile;
    }

    private void OnDestroy()
    {
        if (Player.Instance != null)
            Player.Instance.OnTileClicked -= RefreshPreviewAtCurrentTile;
    }

    private void Update()
    {
        if (!CanHandleMapInput())
        {
            return;
        }

        // All four handlers run in the same frame and each tests its own key, so several keys
        // pressed together each take effect.
        HandlePreviewInput();
        HandleDiscoverInput();
        HandleCarvedToggleInput();
        HandleClearCarvedInput();
    }

    public void RenderCurrentPilotMap()
    {
        int pilot;
        MapData mapData;
        MapModel mapModel;

        if (!TryGetCurrentMap(out pilot, out mapData, out mapModel))
        {
            return;
        }

        // Clearing first means nothing drawn for the previously shown pilot remains after a
        // switch.
        mapView.ClearAll();
        mapView.Render(mapData, mapModel, pilot);
    }

    private void RefreshPreviewAtCurrentTile()
    {
        UpdatePreviewAtCurrentTile();
    }

    private void HandlePreviewInput()
    {
        if (!Input.GetMouseButtonDown(0))
        {
            return;
        }

        UpdatePreviewAtCurrentTile();
    }

    private void UpdatePreviewAtCurrentTile()
    {
        int pilot;
        MapData mapData;
        MapModel mapModel;

        if (!TryGetCurrentMap(out pilot, out mapData, out mapModel))
        {
            return;
        }

        // x holds the row and y the column.
        Vector2Int playerCoord = GetCurrentPlayerCoord(pilot);
        mapModel.UpdateDiscoveredForMouseClick(mapData, playerCoord.x, playerCoord.y);
        mapView.RefreshStateOverlays(mapData, mapModel, pilot);
    }

    private void HandleDiscoverInput()
    {
        if (!Input.GetKeyDown(KeyCode.R))
        {
            return;
        }

        // Discovering is turned off in hidden stages; a missing DataManager counts as a normal
        // stage.
        if (DataManager.Instance != null && DataManager.Instance.IsHiddenStage())
        {
            return;
        }

        int pilot;
        MapData mapData;
        MapModel mapModel;

        if (!TryGetCurrentMap(out pilot, out mapData, out mapModel))
        {
            return;
        }

        Vector2Int playerCoord = GetCurrentPlayerCoord(pilot);
        bool isDiscovered = mapModel.DiscoverTile(mapData, playerCoord.x, playerCoord.y);

        if (!isDiscovered)
        {
            settingManager?.PlayWarning1();
            return;
        }

        // Only the discovered cell is redrawn.
        mapView.PlayDiscoverAnimation(playerCoord.x, playerCoord.y);
        mapView.RefreshTileAt(mapData, mapModel, pilot, playerCoord.x, playerCoord.y);
        settingManager?.PlayRecord();
    }

    private void HandleCarvedToggleInput()
    {
        if (!Input.GetKeyDown(KeyCode.E))
        {
            return;
        }

        int pilot;
        MapData mapData;
        MapModel mapModel;

        if (!TryGetCurrentMap(out pilot, out mapData, out mapModel))
        {
            return;
        }

        Vector2Int playerCoord = GetCurrentPlayerCoord(pilot);
        CarveToggleResult result = mapModel.ToggleCarvedTile(mapData, playerCoord.x, playerCoord.y);

        switch (result)
        {
            case CarveToggleResult.Failed:
                settingManager?.PlayWarning1();
                break;
            case CarveToggleResult.Added:
            case CarveToggleResult.Removed:
                mapView.RefreshTileAt(mapData, mapModel, pilot, playerCoord.x, playerCoord.y);
                settingManager?.PlayMark();
                break;
        }
    }

    private void HandleClearCarvedInput()
    {
        if (!Input.GetKeyDown(KeyCode.F))
        {
            return;
        }

        int pilot;
        MapData mapData;
        MapModel mapModel;

        if (!TryGetCurrentMap(out pilot, out mapData, out mapModel))
        {
            return;
        }

        // False means nothing was cleared, so there is no redraw or sound.
        if (!mapModel.ClearCarvedTiles())
        {
            return;
        }

        // Carves can be on any cell, so all overlays are refreshed instead of one tile.
        mapView.RefreshStateOverlays(mapData, mapModel, pilot);
        settingManager?.PlayMark();
    }

    /// <summary>
    /// Returns false when a needed singleton is missing, the model is null or the map has no Tiles
    /// array; on the early exits the outputs keep their defaults.
    /// </summary>
    private bool TryGetCurrentMap(out int pilot, out MapData mapData, out MapModel mapModel)
    {
        pilot = 0;
        mapData = default(MapData);
        mapModel = null;

        if (Player.Instance == null)
        {
            return false;
        }

        if (StageContextManager.Instance == null || GameManager.Instance == null)
        {
            return false;
        }

        pilot = Player.Instance.pilot;
        mapData = StageContextManager.Instance.GetMapData(pilot);
        mapModel = GameManager.Instance.GetMapModel(pilot);

        return mapModel != null && mapData.Tiles != null;
    }

    /// <summary>
    /// Pilot 1 reads the Player's own row and column, and any other pilot reads ToPartner's.
    /// Returns (-1, -1) when there is no player.
    /// </summary>
    private Vector2Int GetCurrentPlayerCoord(int pilot)
    {
        if (Player.Instance == null)
        {
            return new Vector2Int(-1, -1);
        }

        if (pilot == 1)
        {
            return new Vector2Int(Player.Instance.playerRow, Player.Instance.playerColumn);
        }

        return new Vector2Int(ToPartner.instance.toPlayerRow, ToPartner.instance.toPlayerColumn);
    }

    private bool CanHandleMapInput()
    {
        if (Player.Instance == null)
        {
            return false;
        }

        if (Player.Instance.isTeleporting)
        {
            return false;
        }

        // True only if the canvas at initiallyDisabledIndex exists and is enabled; each step
        // guards the next lookup against null or an out-of-range index.
        bool isCelestialCanvasOpen =
            cKeyToggle != null &&
            cKeyToggle.canvases != null &&
            cKeyToggle.initiallyDisabledIndex >= 0 &&
            cKeyToggle.initiallyDisabledIndex < cKeyToggle.canvases.Length &&
            cKeyToggle.canvases[cKeyToggle.initiallyDisabledIndex] != null &&
            cKeyToggle.canvases[cKeyToggle.initiallyDisabledIndex].enabled;

        bool isTipCanvasOpen =
            imageSequencer != null &&
            imageSequencer.imageCanvas != null &&
            imageSequencer.imageCanvas.enabled;

        return !isCelestialCanvasOpen && !isTipCanvasOpen;
    }
}

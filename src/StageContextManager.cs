/*
 * Keeps one instance alive across scene loads and holds both pilots' map data for the current
 * stage, parsed from CSV by LoadStage. Reading the data before LoadStage gives a default MapData
 * with null arrays.
 */
using UnityEngine;

public class StageContextManager : MonoBehaviour
{
    public static StageContextManager Instance { get; private set; }

    // A plain class is not serialized by Unity, so the parser is created here.
    private CSVParsing _csvParsing = new CSVParsing();
    public MapData Pilot1MapData { get; private set; }
    public MapData Pilot2MapData { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void LoadStage(int stageIndex)
    {
        Pilot1MapData = _csvParsing.Parse("Pilot1", stageIndex);
        Pilot2MapData = _csvParsing.Parse("Pilot2", stageIndex);
    }

    /// <summary>
    /// Any pilot value other than 1 returns pilot 2's data.
    /// </summary>
    public MapData GetMapData(int pilot) => pilot == 1 ? Pilot1MapData : Pilot2MapData;
}

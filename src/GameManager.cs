/*
 * Singleton that loads a stage into StageContextManager, builds one MapModel per pilot from that
 * stage's data and zeroes the carve and discover counters.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    private MapModel Pilot1MapModel { get; set; }
    private MapModel Pilot2MapModel { get; set; }

    public int CarveUse { get; private set; }
    public int DiscoverUse { get; private set; }

    private void Awake()
    {
        // A second instance destroys its own GameObject, leaving Instance on the first.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void Start()
    {
        InitializeStage(DataManager.Instance.nowPlayer.currentStage);
    }

    public void InitializeStage(int stageIndex)
    {
        // Must run first, because both models are built from the map data of the stage loaded
        // here.
        StageContextManager.Instance.LoadStage(stageIndex);

        Pilot1MapModel = new MapModel();
        Pilot2MapModel = new MapModel();

        Pilot1MapModel.Initialize(StageContextManager.Instance.Pilot1MapData);
        Pilot2MapModel.Initialize(StageContextManager.Instance.Pilot2MapData);

        CarveUse = 0;
        DiscoverUse = 0;
    }

    public MapModel GetMapModel(int pilot)
    {
        // Any value other than 1, such as 0, returns pilot 2's model.
        return pilot == 1 ? Pilot1MapModel : Pilot2MapModel;
    }
}

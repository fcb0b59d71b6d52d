using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The run's state, kept across level loads: the map seed, the map and the node the player is on.
/// </summary>
public class GameStateManager : MonoBehaviour
{
    public static GameStateManager instance;

    public List<MapObject> mapObjects = new List<MapObject>();

    private MapObject level;
    private int mapSeed;

    /// <summary>
    /// The start node once the map exists, until an exit portal leads on.
    /// </summary>
    public MapObject currentLevel
    {
        get { return level ?? (mapObjects.Count > 0 ? mapObjects[0] : null); }
        set { level = value; }
    }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        mapSeed = Random.Range(0, int.MaxValue);
    }

    public int GetMapSeed()
    {
        return mapSeed;
    }

    public void LoadNextLevel()
    {
        SceneManager.LoadScene(currentLevel.level.name);
    }
}

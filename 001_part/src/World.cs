using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//A themed section of the game: the levels it can play.
[CreateAssetMenu(fileName = "World", menuName = "World")]
public class World : ScriptableObject
{
    [SerializeField]
    public List<Level> levels;

    public Level getStartLevel()
    {
        return levels.FirstOrDefault(level => level.type == Level.LevelType.Start);
    }

    public Level getFinalLevel()
    {
        return levels.FirstOrDefault(level => level.type == Level.LevelType.Boss);
    }

    /// <summary>
    /// A random level of the type, made for any location or for this one, whose portals fit the
    /// exits; null when none fits.
    /// </summary>
    public Level getLevel(Level.LevelType type, List<System.Tuple<Level.LevelType, Vector2Int>> exits, Level.LevelLocation levelLocal)
    {
        List<Level> fitting = levels.Where(level => level.type == type
            && (level.location == Level.LevelLocation.Any || level.location == levelLocal)
            && level.hasDesiredExits(exits)).ToList();

        if (fitting.Count == 0)
        {
            return null;
        }
        return fitting[Random.Range(0, fitting.Count)];
    }
}

/*
 * Picks a Level for a requested type. Start and Boss map to the first world's start and final
 * levels. Every other type goes to that world's getLevel, with the exits and location passed
 * through. Only worlds[0] is ever used, so an empty list throws.
 */
using System.Collections.Generic;
using UnityEngine;

//This class represents a collection of Worlds
[CreateAssetMenu(fileName = "GameWorld", menuName = "Game World")]
public class GameWorlds : ScriptableObject
{
    //Name of group 
    [SerializeField]
    public string name;
    //Collection of world sections themed
    [SerializeField]
    public List<World> worlds;

    private Level getGameStartLevel()
    {
        return worlds[0].getStartLevel();
    }

    private Level getGameLevel(Level.LevelType type, List<System.Tuple<Level.LevelType, Vector2Int>> exits, Level.LevelLocation levelLocal)
    {
        return worlds[0].getLevel(type, exits, levelLocal);
    }

    private Level getGameFinalLevel()
    {
        return worlds[0].getFinalLevel();
    }

    public Level getLevel(Level.LevelType type, List<System.Tuple<Level.LevelType, Vector2Int>> exits, Level.LevelLocation levelLocal)
    {
        // Boss, not a separate final type, selects the final level.
        if (type == Level.LevelType.Start)
        {
            return getGameStartLevel();
        }
        else if (type == Level.LevelType.Boss)
        {
            return getGameFinalLevel();
        }

        return getGameLevel(type, exits, levelLocal);
    }
}

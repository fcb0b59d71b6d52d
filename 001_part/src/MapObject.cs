/*
 * Each map node is built from a placed prefab. Its level type is Start for the start level;
 * otherwise it is parsed from the prefab tag, unless the tag names a reward. Exits are path
 * neighbours above the node, and reward nodes take a reward type. A midpoint is stored for each
 * exit, and a matching Level is fetched from gameWorlds by type, exits and location.
 * GetNextLevelLocation later picks the left or right exit by x.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SyveZo.DataStructures;
public class MapObject
{
    public Vector2Int location { get; set; }
    public List<Tuple<Level.LevelType, Vector2Int>> exits { get; set; }
    public List<Vector2Int> rewards { get; set; }
    public Level level { get; set; }

    public Level.LevelType levelType { get; set; }
    public RewardType rewardType { get; set; }

    public GameObject preFab { get; set; }
    public MapObject(GameObject mapItem, Pair<Vector2Int>[] paths, List<GameObject> children, GameWorlds gameWorlds, bool isStartLevel, Level.LevelLocation levelLocal)
    {
        preFab = mapItem;
        // Casting truncates toward zero, so a prefab at (2.7, -1.5) gets (2, -1). Paths and child
        // positions are compared against this value.
        location = new Vector2Int((int)preFab.transform.position.x, (int)preFab.transform.position.y);

        if (isStartLevel) {
            levelType = Level.LevelType.Start;
        }
        else {
            // Reward-tagged nodes, and tags that fail to parse (logged), keep the default None,
            // which later skips the level lookup.
            if (!preFab.tag.Contains("Reward")) {
                try {
                    levelType = (Level.LevelType)Enum.Parse(typeof(Level.LevelType), preFab.tag);
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
        

        exits = new List<Tuple<Level.LevelType, Vector2Int>>();
        // Each path pair is checked in both orientations. Only neighbours with a greater y become
        // exits, and only if a child object sits exactly at that position.
        foreach (Pair<Vector2Int> p in paths) {
            if (p.First == location) {
                if (p.Second.y > location.y) {
                    GameObject exit = children.FirstOrDefault(obj => obj.transform.position.x == p.Second.x && obj.transform.position.y == p.Second.y);
                    if (exit != null) {
                        Level.LevelType exitType = Level.LevelType.Basic;
                        // Any tag other than "Hard" gives a Basic exit.
                        if (exit.tag == "Hard") {
                            exitType = Level.LevelType.Hard;
                        }
                        exits.Add(Tuple.Create(exitType, p.Second));
                    }
                           
                }
            }
            if (p.Second == location) {
                if (p.First.y > location.y) {
                    GameObject exit = children.FirstOrDefault(obj => obj.transform.position.x == p.First.x && obj.transform.position.y == p.First.y);
                    if (exit != null) {
                        Level.LevelType exitType = Level.LevelType.Basic;
                        if (exit.tag == "Hard") {
                            exitType = Level.LevelType.Hard;
                        }
                        exits.Add(Tuple.Create(exitType, p.First));
                    }
                        
                }
            }
        }

        // A tag such as "RewardX" has "Reward" stripped and "X" parsed. On failure, the error is
        // logged and rewardType stays at its default.
        if (exits.Count == 0 && levelType != Level.LevelType.Boss) {
            try {
                rewardType = (RewardType)Enum.Parse(typeof(RewardType), preFab.tag.Replace("Reward", ""));
            }
            catch (Exception e) {
                Debug.Log(e.ToString());
               
            }
        }

        // The midpoint of each exit's path, where a reward node can stand.
        rewards = new List<Vector2Int>();
        foreach (Tuple<Level.LevelType, Vector2Int> exit in exits) {
            rewards.Add(rewardLocation(exit.Item2));
        }

        // None here means a reward node or an unparsed tag, so level stays unset.
        if (levelType != Level.LevelType.None) {
            level = gameWorlds.getLevel(levelType, exits, levelLocal);
        }

      
        

    }
    public Vector2Int rewardLocation(Vector2Int level)
    {
        // This uses integer division per component, so location (0,0) with an exit at (3,4) gives
        // (1,2).
        return (location + level) / 2;
    }
    public Vector2Int GetNextLevelLocation(bool useLeftPortal)
    {
        // One exit is always returned. Otherwise only the first two exits are compared, and equal
        // x values return exits[1] for either side.
        if (exits.Count==1)
        {
            return exits[0].Item2;
        }
        else if (useLeftPortal)
        {
            if (exits[0].Item2.x < exits[1].Item2.x)
            {
                return exits[0].Item2;
            }
            else
            {
                return exits[1].Item2;
            }
        }
        else
        {
            if (exits[0].Item2.x > exits[1].Item2.x)
            {
                return exits[0].Item2;
            }
            else
            {
                return exits[1].Item2;
            }
        }
    }
    public override string ToString()
    {
        
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("MapObject at" + location.ToString());
        sb.AppendLine("Level Type:" + levelType.ToString());
        exits.ForEach(x => { sb.AppendLine("Exit: " + x.Item1.ToString() + ", " + x.Item2.ToString()); });
        sb.AppendLine("Reward:" + rewardType.ToString());

        return sb.ToString();
    }

}

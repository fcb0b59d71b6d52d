/*
 * A level asset records its difficulty type, where on the map it may appear, and the level type
 * each of its two portals leads to. hasDesiredExits tells whether those portals match a node's
 * exit list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "StumbleLevel", menuName = "Stumble Level", order = 0)]

public class Level : ScriptableObject {

    [SerializeField]
    public string name;

    public enum LevelType
    {
        None,
        Basic,
        Hard,
        Boss,
        Start
    };
    [SerializeField]
    public LevelType type;

    public enum LevelLocation
    {
        Any,
        First,
        Second
    };
    [SerializeField]
    public LevelLocation location;

    [SerializeField]
    public LevelType portalOne;
    [SerializeField]
    public LevelType portalTwo;

    public bool hasDesiredExits(List<Tuple<LevelType, Vector2Int>> exits)
    {
        if (exits.Count == 0)
            return false;
        else if (exits.Count == 1) {
            // One exit matches only when portalOne has that exit's type and portalTwo is None.
            return portalOne == exits[0].Item1 && portalTwo == LevelType.None;
        }
        else {
            // Exits are ordered left to right by x, so portalOne pairs with the leftmost. If there
            // are more than two, only the two leftmost are compared.
            List<Tuple<LevelType, Vector2Int>> sorted = exits.OrderBy(x => x.Item2.x).ToList();
            return (portalOne == sorted[0].Item1 && portalTwo == sorted[1].Item1);
        }
            
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace CardGame
{
    public enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// A movement card: the steps it walks, what it lets the player do on the way, and the material
    /// its path is drawn in.
    /// </summary>
    [CreateAssetMenu(fileName = "Card", menuName = "Card")]
    public class Card : ScriptableObject
    {
        public List<Direction> directions;
        public bool jump;
        public bool sturdy;
        public bool climb;
        public Material pathMaterial;
    }
}

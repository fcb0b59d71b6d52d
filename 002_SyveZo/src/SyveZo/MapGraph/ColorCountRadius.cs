/*
 * Immutable value that groups a colour with a count and a radius, all set once through the
 * constructor.
 */
using UnityEngine;

namespace SyveZo.MapGraph
{
    public struct ColorCountRadius
    {
        public Color32 Color { get; }
        public int Count { get; }
        public int Radius { get; }

        public ColorCountRadius(Color32 color, int count, int radius)
        {
            Color = color;
            Count = count;
            Radius = radius;
        }
    }
}

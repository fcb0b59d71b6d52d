// Replaces the ScriptGraph framework's texture, mask, area and BSP data, written from their callers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SyveZo
{
    /// <summary>
    /// Pixels in rows from the bottom: the pixel (x, y) is Colors[y * Width + x].
    /// </summary>
    public class TextureData
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public Color32[] Colors { get; private set; } = new Color32[0];

        /// <summary>
        /// Makes a clear texture of this size.
        /// </summary>
        public void Set(int width, int height)
        {
            Width = width;
            Height = height;
            Colors = new Color32[width * height];
        }

        public void Resize(int width, int height) => Set(width, height);

        public void Clone(TextureData target)
        {
            target.Set(Width, Height);
            Array.Copy(Colors, target.Colors, Colors.Length);
        }

        public void DrawPoint(Vector2Int point, Color32 color)
        {
            if (point.x >= 0 && point.y >= 0 && point.x < Width && point.y < Height)
            {
                Colors[point.y * Width + point.x] = color;
            }
        }

        /// <summary>
        /// The rectangle's outline.
        /// </summary>
        public void DrawRect(RectInt rect, Color32 color)
        {
            for (int x = rect.xMin; x < rect.xMax; x++)
            {
                for (int y = rect.yMin; y < rect.yMax; y++)
                {
                    if (x == rect.xMin || y == rect.yMin || x == rect.xMax - 1 || y == rect.yMax - 1)
                    {
                        DrawPoint(new Vector2Int(x, y), color);
                    }
                }
            }
        }

        public void DrawRectFill(RectInt rect, Color32 color)
        {
            for (int x = rect.xMin; x < rect.xMax; x++)
            {
                for (int y = rect.yMin; y < rect.yMax; y++)
                {
                    DrawPoint(new Vector2Int(x, y), color);
                }
            }
        }

        public void DrawRectsFill(IEnumerable<RectInt> rects, Color32 color)
        {
            foreach (var rect in rects)
            {
                DrawRectFill(rect, color);
            }
        }

        /// <summary>
        /// A straight line, each of its points drawn as a square thickness pixels wide.
        /// </summary>
        public void DrawLine(Vector2Int from, Vector2Int to, Color32 color, int thickness)
        {
            int dx = Math.Abs(to.x - from.x), dy = -Math.Abs(to.y - from.y);
            int sx = from.x < to.x ? 1 : -1, sy = from.y < to.y ? 1 : -1;
            int error = dx + dy;
            int low = -(thickness / 2), high = low + Math.Max(thickness, 1);
            var p = from;
            while (true)
            {
                for (int ox = low; ox < high; ox++)
                {
                    for (int oy = low; oy < high; oy++)
                    {
                        DrawPoint(new Vector2Int(p.x + ox, p.y + oy), color);
                    }
                }
                if (p == to)
                {
                    return;
                }
                int e2 = 2 * error;
                if (e2 >= dy)
                {
                    error += dy;
                    p.x += sx;
                }
                if (e2 <= dx)
                {
                    error += dx;
                    p.y += sy;
                }
            }
        }

        /// <summary>
        /// Fills a disc around each centre; the pixels drawn are added to drawnPoints.
        /// </summary>
        public void DrawCircles(IEnumerable<Vector2Int> centers, int radius, Color32 color, List<Vector2Int> drawnPoints)
        {
            foreach (var center in centers)
            {
                for (int x = -radius; x <= radius; x++)
                {
                    for (int y = -radius; y <= radius; y++)
                    {
                        var p = new Vector2Int(center.x + x, center.y + y);
                        if (x * x + y * y <= radius * radius && p.x >= 0 && p.y >= 0 && p.x < Width && p.y < Height)
                        {
                            DrawPoint(p, color);
                            drawnPoints.Add(p);
                        }
                    }
                }
            }
        }

        public Texture2D ToTexture2D()
        {
            var texture = new Texture2D(Width, Height);
            texture.SetPixels32(Colors);
            texture.Apply();
            return texture;
        }

        public static void CreateFromTexture(TextureData target, Texture2D texture)
        {
            target.Set(texture.width, texture.height);
            target.Colors = texture.GetPixels32();
        }
    }

    /// <summary>
    /// The set of unmasked pixel indexes.
    /// </summary>
    public class Mask
    {
        private readonly HashSet<int> unmasked = new HashSet<int>();

        public IEnumerable<int> UnmaskedPoints => unmasked;

        public void UnmaskPoint(int index) => unmasked.Add(index);
        public void MaskPoint(int index) => unmasked.Remove(index);

        public void Clone(Mask target)
        {
            target.unmasked.Clear();
            target.unmasked.UnionWith(unmasked);
        }

        /// <summary>
        /// The result holds the points unmasked both here and in the other mask.
        /// </summary>
        public void Merge(Mask other, Mask result)
        {
            result.unmasked.Clear();
            result.unmasked.UnionWith(unmasked.Where(other.unmasked.Contains));
        }
    }

    /// <summary>
    /// A set of points, in the order they were added. Its border (the points with a neighbour up,
    /// down, left or right outside it) is found when the area is made; Remove takes a point out of
    /// every list.
    /// </summary>
    public class Area
    {
        private readonly List<Vector2Int> points;
        private readonly HashSet<Vector2Int> set;

        public Area(IEnumerable<Vector2Int> points)
        {
            set = new HashSet<Vector2Int>();
            this.points = points.Where(set.Add).ToList();
            BorderPoints = this.points.Where(p => Neighbours(p).Any(n => !set.Contains(n))).ToList();
            PointsWithoutBorders = this.points.Except(BorderPoints).ToList();
        }

        public static Area CreateFromRect(RectInt rect)
        {
            var points = new List<Vector2Int>();
            for (int y = rect.yMin; y < rect.yMax; y++)
            {
                for (int x = rect.xMin; x < rect.xMax; x++)
                {
                    points.Add(new Vector2Int(x, y));
                }
            }
            return new Area(points);
        }

        public IReadOnlyList<Vector2Int> Points => points;
        public List<Vector2Int> BorderPoints { get; }
        public List<Vector2Int> PointsWithoutBorders { get; }

        public Vector2Int Centroid => new Vector2Int(
            Mathf.RoundToInt((float)points.Average(p => p.x)),
            Mathf.RoundToInt((float)points.Average(p => p.y)));

        public Area Except(Area other) => new Area(points.Where(p => !other.set.Contains(p)));

        public void Remove(Vector2Int point)
        {
            if (set.Remove(point))
            {
                points.Remove(point);
                BorderPoints.Remove(point);
                PointsWithoutBorders.Remove(point);
            }
        }

        private static IEnumerable<Vector2Int> Neighbours(Vector2Int p)
        {
            yield return new Vector2Int(p.x + 1, p.y);
            yield return new Vector2Int(p.x - 1, p.y);
            yield return new Vector2Int(p.x, p.y + 1);
            yield return new Vector2Int(p.x, p.y - 1);
        }
    }

    /// <summary>
    /// Leafs holds every node in the order it was set, the root first.
    /// </summary>
    public class BspTree
    {
        private readonly List<BspNode> leafs = new List<BspNode>();

        public BspNode Root { get; private set; }
        public IReadOnlyList<BspNode> Leafs => leafs;

        public void Set(BspNode root, RectInt bounds)
        {
            leafs.Clear();
            Root = root;
            root.Set(this, null, bounds);
        }

        internal void Add(BspNode node) => leafs.Add(node);
    }

    public class BspNode
    {
        public BspNode Parent { get; private set; }
        public RectInt Bounds { get; private set; }

        public void Set(BspTree tree, BspNode parent, RectInt bounds)
        {
            Parent = parent;
            Bounds = bounds;
            tree.Add(this);
        }
    }
}

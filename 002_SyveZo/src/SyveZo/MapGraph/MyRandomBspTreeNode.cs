/*
 * Builds a BSP tree whose root spans the whole map texture and whose leaves are rectangular rooms
 * laid on a square grid of RoomsGridSize by RoomsGridSize cells. A 1×1 boss room is placed first.
 * Each row is then scanned left to right, skipping taken cells, and at each free cell a room of
 * random width and height is sized, added as a leaf and recorded in the rooms occupancy array.
 * Grid positions become pixel rectangles through a per-cell scale, and the tree and texture size
 * stay readable through the public properties.
 */
using System;
using System.Linq;
using SyveZo.ScriptGraph;
using SyveZo.Services;
using Plugins.SyveZo.MapGraph;
using UnityEngine;
using Random = System.Random;

namespace SyveZo.MapGraph
{
    [Serializable]
    [ScriptNode("My Random BSP Tree", "BSP")]
    public class MyRandomBspTreeNode : ProcessorNode
    {
        [SerializeReference] [InPort("MapGenerationSettings", typeof(MapGenerationSettings))] private InPort mapSettingsIn;
        [SerializeReference] [OutPort("BSP Tree", typeof(BspTree))] private OutPort treeOut;

        private BspTree bspTree;
        private Vector2Int size;

        public BspTree BspTree => bspTree;
        public Vector2Int Size => size;

        protected override void OnProcess()
        {
            var rng = Get<Rng>();
            var bspSourceService = Get<IInstanceProvider>();
            var mapSettings = mapSettingsIn.Get<MapGenerationSettings>();
            
            size = mapSettings.TextureSize;
            bspTree = bspSourceService.Get<BspTree>();
            var root = bspSourceService.Get<BspNode>();
            bspTree.Set(root, new RectInt(0, 0, size.x, size.y));
            // Cell size uses integer division, so leftover pixels fall outside the grid: a 100×80
            // texture with 8 cells per side gives a 12×10 scale and covers only 96×80.
            var rawRoomGridX = size.x / mapSettings.RoomsGridSize;
            var rawRoomGridY = size.y / mapSettings.RoomsGridSize;
            var scale = new Vector2Int(rawRoomGridX, rawRoomGridY);
            var count = mapSettings.RoomsGridSize;
            var maxLeafSize = mapSettings.RoomsMaxSize;

            // rooms is indexed [x, y] in grid cells; a non-zero entry marks the left column of a
            // room and holds that room's width.
            var rooms = new int[count, count];
            // The boss room takes the cell at column 0 of the last row, so the scan of that row
            // starts at column 1.
            var bossRect = new RectInt(0, count - 1, 1, 1);
            
            CreateBossLeaf(scale, rooms, bossRect);

            for (var y = 0; y < count; y++)
            {
                var x = 0;
                while (x < count)
                {
                    SkipBusyRooms(rooms, ref x, y, count);
                    if (x >= count) 
                        break;
                    
                    var boundsResult = CalculateRoomBounds(rng, count, x, y, rooms, maxLeafSize);
                    
                    CreateLeaf(x, y, scale ,boundsResult.x, boundsResult.y);
                    
                    FillRooms(ref x, y, boundsResult.x, boundsResult.y, rooms);
                }
            }

            bspTree.Leafs.ToList().RemoveAt(0);

            treeOut.Set(() => bspTree);
        }

        private void CreateBossLeaf(Vector2Int scale, int[,] rooms, RectInt bossRect)
        {
            var bossLeaf = new BspNode();
            var bounds = GetRoomBounds(bossRect.x, bossRect.y, scale, bossRect.width, bossRect.height);
            bossLeaf.Set(bspTree, bspTree.Root, bounds);
            rooms[bossRect.x, bossRect.y] = bossRect.width;
        }

        private void SkipBusyRooms(int[,] rooms, ref int x, int y, int count)
        {
            // Each marked entry is a room width, so x jumps to the cell after that room; an entry
            // of 2 at x = 0 moves x to 2. The break keeps x from indexing past the last column.
            while (rooms[x, y] > 0)
            {
                x += rooms[x, y];
                if (x >= count) 
                    break;
            }
        }

        private int CalculateRoomWidth(Rng rng, int count, int x, int y, int[,] rooms, Vector2Int maxLeafSize)
        {
            var width = rng.Next(1, Mathf.Clamp(count - x + 1, 1, maxLeafSize.x + 1));
            
            for (var i = 1; i < width; i++)
            {
                if (rooms[x + i, y] > 0)
                    width = i;
            }
            
            if(width == 0) 
                width = 1;

            return width;
        }
        
        private int CalculateRoomHeight(Rng rng, int count, int x, int y, int[,] rooms, Vector2Int maxLeafSize)
        {
            var height = rng.Next(1, Mathf.Clamp(count - y + 1, 1, maxLeafSize.y + 1));
            
            for (var i = 1; i < height; i++)
            {
                if (rooms[x, y + i] > 0)
                    height = i;
            }
            
            if(height == 0) 
                height = 1;

            return height;
        }
        
        private Vector2Int CalculateRoomBounds(Rng rng, int count, int x, int y, int[,] rooms, Vector2Int maxLeafSize)
        {
            // The random upper bounds are capped by the cells left in the row or column and by the
            // configured maximum plus one, with a floor of 1; count 8, x 6 and maximum width 4
            // give Clamp(3, 1, 5) = 3.
            var width = rng.Next(1, Mathf.Clamp(count - x + 1, 1, maxLeafSize.x + 1));
            
            var height = rng.Next(1, Mathf.Clamp(count - y + 1, 1, maxLeafSize.y + 1));
            
            // Width shrinks to the first marked cell to its right; after shrinking, i equals width
            // and the loop ends.
            for (var i = 1; i < width; i++)
            {
                if (rooms[x + i, y] > 0)
                    width = i;
            }
            
            if(width == 0) 
                width = 1;
            
            // Height is cut to the first marked row under any column of the chosen width, so it
            // can only shrink as columns are checked.
            for (var i = 0; i < width; i++)
            {
                for (var j = 1; j < height; j++)
                {
                    if (rooms[x + i, y + j] > 0)
                        height = j;
                }
                
                if(height == 0) 
                    height = 1;
            }

            return new Vector2Int(width, height);
        }

        private void CreateLeaf(int x, int y, Vector2Int scale, int countX, int countY)
        {
            var leaf = new BspNode();
            leaf.Set(bspTree, bspTree.Root, GetRoomBounds(x, y, scale, countX, countY));
        }

        private void FillRooms(ref int x, int y, int countX, int countY, int[,] rooms)
        {
            // Each row the room spans gets the width at its left column, then x moves past the
            // room so the scan continues after it.
            for (var j = y; j < y + countY; j++)
            {
                rooms[x, j] = countX;
            }
            
            x += countX;
        }

        /// <summary>
        /// Converts grid cells to pixels: cell (2, 1) spanning 2×3 cells with scale (12, 10) gives
        /// a rectangle at (24, 10) of size 24×30.
        /// </summary>
        private RectInt GetRoomBounds(int x, int y, Vector2Int scale, int countX, int countY)
            => new(x * scale.x, y * scale.y, scale.x * countX, scale.y * countY);
    }
}

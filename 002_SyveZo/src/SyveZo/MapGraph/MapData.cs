/*
 * Describes a generated map: its pixel size, the grid count and margin used to lay out rooms, the
 * room list and an inversion flag, plus mutable slots for the current room and its texture. Step
 * and GetRoomSize both derive grid-cell measures from Size and GridCount.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SyveZo.MapGraph
{
    public class MapData
    {
        public readonly Vector2Int Size;
        public readonly int GridCount;
        public readonly int Margin;
        public readonly bool IsInversed;
        public readonly List<MapRoom> Rooms;
        public MapRoom CurrentRoom;
        public TextureData CurrentTexture;
        /// <summary>
        /// Half of a grid cell's pixels after the margin: size 180, grid 6 and margin 2 give (30 -
        /// 2) / 2 = 14.
        /// </summary>
        public int Step => (Size.x / GridCount - Margin) / 2;

        public MapData(Vector2Int size, int gridCount, int margin, List<MapRoom> rooms, bool isInversed)
        {
            Size = size;
            GridCount = gridCount;
            Margin = margin;
            Rooms = rooms;
            IsInversed = isInversed;
        }

        /// <summary>
        /// Counts the grid cells a room covers by stepping through its margin-padded size in
        /// cell-sized strides. Bounds 58×28 with margin 2 and 30-pixel cells become 60×30, which
        /// visits columns 0 and 30 in row 0, giving 2.
        /// </summary>
        public int GetRoomSize(MapRoom mapRoom)
        {
            var roomWidth = mapRoom.Bounds.width + Margin;
            var roomHeight  = mapRoom.Bounds.height + Margin;
            var squareHeight = (Size.y / GridCount);
            var squareWidth = (Size.x / GridCount);

            var area = 0;
            
            for (var i = 0; i < roomHeight; i += squareHeight)
            {
                for (var j = 0; j < roomWidth; j += squareWidth)
                {
                    area++;
                }
            }
            
            return area;
        }
    }
}

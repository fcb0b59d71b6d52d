/*
 * Builds a MapData from a graph node's inputs: each input rectangle becomes a MapRoom, and each
 * crossing pair with an end inside a room becomes an exit from that room toward the room holding
 * the crossing's other end. A room is marked as having a teleport when any teleport point lies
 * within its bounds. The output port receives a lambda, so the MapData is built only when that
 * output is requested.
 */
using SyveZo.DataStructures;
using SyveZo.ScriptGraph;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SyveZo.MapGraph
{
    /// <summary>
    /// Constructs new <see cref="MapData"/> from given input
    /// </summary>
    [Serializable]
    [ScriptNode("Map Data", "Map", true)]
    public class MapDataCreation : ProcessorNode
    {
        /// <summary>
        /// Defines if map is inversed
        /// </summary>
        [SerializeReference]
        [InPort("IsInverse", typeof(bool), true)]
        private InPort isInverse;

        /// <summary>
        /// Distance between rooms
        /// </summary>
        [SerializeReference]
        [InPort("Margin", typeof(int), true)]
        private InPort marginIn;

        /// <summary>
        /// Size of whole map
        /// </summary>
        [SerializeReference]
        [InPort("MapSize", typeof(Vector2Int), true)]
        private InPort mapSizeIn;

        /// <summary>
        /// Cells count of map grid
        /// </summary>
        [SerializeReference]
        [InPort("RoomsGridCount", typeof(int), true)]
        private InPort roomsGridCountIn;

        /// <summary>
        /// All rooms of map
        /// </summary>
        [SerializeReference]
        [InPort("Rooms", typeof(RectInt[]), true)]
        private InPort roomsIn;

        /// <summary>
        /// All crossings between rooms
        /// </summary>
        [SerializeReference]
        [InPort("Crossings", typeof(Pair<Vector2Int>[]), true)]
        private InPort crossingsIn;

        /// <summary>
        /// All teleports of map
        /// </summary>
        [SerializeReference]
        [InPort("Teleports", typeof(Vector2Int[]), true)]
        private InPort teleportsIn;


        /// <summary>
        /// Constructed MapData
        /// </summary>
        [SerializeReference]
        [OutPort("MapData", typeof(MapData))]
        private OutPort mapDataOut;

        protected override void OnProcess()
        {
            bool isInverse = this.isInverse.Get<bool>();
            RectInt[] roomRects = roomsIn.Get<RectInt[]>();
            Pair<Vector2Int>[] roomCrossings = crossingsIn.Get<Pair<Vector2Int>[]>();
            Vector2Int[] teleports = teleportsIn.Get<Vector2Int[]>();

            List<MapRoom> rooms = roomRects
                .Select(rect => new MapRoom(rect))
                .ToList();

            int margin = marginIn.Get<int>();

            foreach (var room in rooms)
            {
                // For each crossing touching this room, the exit point is the end outside it
                // (Second when First is inside), the enter point is the other end, and the exit
                // room is the first room containing the exit point. Example: room (0,0,4,4) with
                // crossing (4,2)-(6,2) gives enter (4,2) and exit (6,2). If no room contains the
                // exit point, First throws.
                var roomExits = roomCrossings
                    .Where(crossing => Contains(room.Bounds, crossing.First) || Contains(room.Bounds, crossing.Second))
                    .ToList()
                    .Select(roomCrossing => new { roomCrossing, exitPoint = Contains(room.Bounds, roomCrossing.First) ? roomCrossing.Second : roomCrossing.First })
                    .Select(a => new { a, enterPoint = a.roomCrossing.First == a.exitPoint ? a.roomCrossing.Second : a.roomCrossing.First })
                    .Select(a => new { a, exitRoom = rooms.First(room => Contains(room.Bounds, a.a.exitPoint)) })
                    .Select(a => new MapRoom.Exit(a.a.enterPoint, a.a.a.exitPoint, a.exitRoom))
                    .ToList();

                // Uses the same edge-inclusive test, so a teleport on a room's border counts for
                // that room.
                bool hasTeleport = teleports.Any(teleport => Contains(room.Bounds, teleport));

                room.Init(roomExits, hasTeleport);

            }

            // Map size and grid count are read from their ports when the lambda runs, not during
            // OnProcess; the rooms list is passed as is.
            mapDataOut.Set(() => new MapData(mapSizeIn.Get<Vector2Int>(), roomsGridCountIn.Get<int>(), margin, rooms, isInverse));
        }

        /// <summary>
        /// Unlike RectInt.Contains, which excludes xMax and yMax, this includes all four edges, so
        /// crossing ends placed on a room's right or top border still count as inside that room.
        /// </summary>
        private bool Contains(RectInt bounds, Vector2Int position) 
            => position.x >= bounds.xMin
            && position.y >= bounds.yMin
            && position.x <= bounds.xMax
            && position.y <= bounds.yMax;
    }
}

using SyveZo.ScriptGraph;
using System;
using System.Linq;
using UnityEngine;

namespace SyveZo.MapGraph
{
    /// <summary>
    /// Adds connections between two rooms that doesnt have any and are close to each other
    /// Should be used after <see cref="MapDataCreation"/>
    /// </summary>
    [Serializable]
    [ScriptNode("Map Connection Settings", "Map", true)]
    public class MapDataConnectionsSetter : ProcessorNode
    {
        /// <summary>
        /// MapData to set connections on
        /// </summary>
        [SerializeReference]
        [InPort("MapData", typeof(MapData), true)]
        private InPort mapDataIn;

        /// <summary>
        /// MapData with added connections
        /// </summary>
        [SerializeReference]
        [OutPort("MapData", typeof(MapData))]
        private OutPort mapDataOut;

        /// <summary>
        /// Runs once per graph evaluation. It only adds exits to rooms that have at most one exit
        /// and no POB, so rooms that are already well connected are left as they are.
        /// </summary>
        protected override void OnProcess()
        {
            MapData mapData = mapDataIn.Get<MapData>();
            var rooms = mapData.Rooms;

            // The copy gets a new MapData, but it shares the same room list and MapRoom objects as
            // the input. Exits added below therefore also show up on the upstream MapData.
            var mapDataCopy = new MapData(
                    mapData.Size,
                    mapData.GridCount,
                    mapData.Margin,
                    rooms,
                    mapData.IsInversed);

            // The output is set whether or not any room qualifies below.
            mapDataOut.Set(() => mapDataCopy);

            // The filter is evaluated lazily, one room at a time. A room that gains exits earlier
            // in the loop (as a neighbour) is checked with its updated exit count.
            foreach (var room in mapDataCopy.Rooms
                .Where(room => room.Exits.Count <= 1 && room.POB == null))
            {
                // This may add exits to neighbours that have more exits or are not yet visited.
                // Every link is written on both rooms so the connection stays two-way.
                ConnectRoomWithOthers(room, mapDataCopy);
            }
        }

        /// <summary>
        /// Checks the four sides in a fixed order: below, left, right, top. Each side adds at most
        /// one link, and it is skipped if the two rooms are already linked in either direction.
        /// </summary>
        public static void ConnectRoomWithOthers(MapRoom room, MapData mapData)
        {
            // Find the nearest room below the current one
            if (room.Bounds.y > 0)
            {
                // A neighbour counts only when it sits exactly Margin cells away. For example,
                // with room.y = 20 and Margin = 2, only a room with yMax = 18 matches. The two
                // range checks require the x spans to touch or overlap. FirstOrDefault takes the
                // first match in list order, not the closest one.
                MapRoom nearestToBot = mapData.Rooms.FirstOrDefault(r =>
                r.Bounds.yMax == room.Bounds.y - mapData.Margin //below
                    && (room.Bounds.x >= r.Bounds.x || room.Bounds.xMax >= r.Bounds.x) // one of x edges is in between
                    && (r.Bounds.x >= room.Bounds.x || r.Bounds.xMax >= room.Bounds.x) // one of x edges is in between
                    && r.POB == null); //doesnt have POB
                // A link is refused if it already exists on either side. It is also refused if an
                // exit already starts at the midpoint of this edge.
                if (nearestToBot is not null
                    && room.Exits.All(exit => exit.ExitRoom != nearestToBot) // doesnt contradict existing connections
                    && nearestToBot.Exits.All(exit => exit.ExitRoom != room)
                    && room.Exits.All(exit => exit.EnterPosition != new Vector2Int(room.Bounds.x + room.Bounds.width / 2, room.Bounds.y))) // don't contradict other connections
                {
                    // add connection along the x axis
                    int x = nearestToBot.Bounds.x >= room.Bounds.x ?
                        nearestToBot.Bounds.x + mapData.Step
                        : room.Bounds.x + mapData.Step;

                    // The corridor x is Step past the larger of the two left edges, so it starts
                    // inside both x ranges. For example, with room.x = 10, neighbour.x = 14 and
                    // Step = 1, x = 15.
                    var exit1 = new MapRoom.Exit
                        (new Vector2Int(x, room.Bounds.y),
                        new Vector2Int(x, nearestToBot.Bounds.yMax),
                        nearestToBot);

                    var exit2 = new MapRoom.Exit
                        (new Vector2Int(x, nearestToBot.Bounds.yMax),
                        new Vector2Int(x, room.Bounds.y),
                        room);

                    // Both exits are added together. Adding only one would make a one-way link and
                    // break the check that stops duplicate links.
                    room.Exits.Add(exit1);
                    nearestToBot.Exits.Add(exit2);
                }
            }
            // Find the nearest room to the left of current one
            if (room.Bounds.x > 0)
            {
                // Same test as for below, mirrored on x: the neighbour's xMax must equal room.x −
                // Margin, and the y spans must touch.
                MapRoom nearestToLeft = mapData.Rooms.FirstOrDefault(r =>
                    r.Bounds.xMax == room.Bounds.x - mapData.Margin //on the left
                    && (room.Bounds.y >= r.Bounds.y || room.Bounds.yMax >= r.Bounds.y) // one of y edges is in between
                    && (r.Bounds.y >= room.Bounds.y || r.Bounds.yMax >= room.Bounds.y) // one of y edges is in between
                    && r.POB == null); //doesnt have POB
                if (nearestToLeft is not null
                    && room.Exits.All(exit => exit.ExitRoom != nearestToLeft) // doesnt contradict existing connections
                    && nearestToLeft.Exits.All(exit => exit.ExitRoom != room)
                    && room.Exits.All(exit => exit.EnterPosition != new Vector2Int(room.Bounds.x, room.Bounds.y + room.Bounds.height / 2)))  // or other connections
                {
                    // add connection along the y axis
                    int y = nearestToLeft.Bounds.y >= room.Bounds.y ?
                        nearestToLeft.Bounds.y + mapData.Step
                        : room.Bounds.y + mapData.Step;

                    // The corridor y is Step past the larger bottom edge, so it lies on both
                    // facing walls.
                    var exit1 = new MapRoom.Exit
                        (new Vector2Int(room.Bounds.x, y),
                        new Vector2Int(nearestToLeft.Bounds.xMax, y),
                        nearestToLeft);

                    var exit2 = new MapRoom.Exit
                        (new Vector2Int(nearestToLeft.Bounds.xMax, y),
                        new Vector2Int(room.Bounds.x, y),
                        room);

                    room.Exits.Add(exit1);
                    nearestToLeft.Exits.Add(exit2);
                }
            }
            // Find the nearest room to the right of current one
            if (room.Bounds.xMax < mapData.Rooms[mapData.Rooms.Count - 1].Bounds.xMax) // the right edge is not the right edge of whole map
            {
                // The last room in the list is treated as the one reaching the map's right and top
                // edges. This relies on the order in which rooms were built.
                MapRoom nearestToRight = mapData.Rooms.FirstOrDefault(r =>
                    r.Bounds.x == room.Bounds.xMax + mapData.Margin //on the right
                    && (room.Bounds.y >= r.Bounds.y || room.Bounds.yMax >= r.Bounds.y) // one of y edges is in between
                    && (r.Bounds.y >= room.Bounds.y || r.Bounds.yMax >= room.Bounds.y) // one of y edges is in between
                    && r.POB == null); //doesnt have POB
                if (nearestToRight is not null
                    && room.Exits.All(exit => exit.ExitRoom != nearestToRight) // doesnt contradict existing connections
                    && nearestToRight.Exits.All(exit => exit.ExitRoom != room)
                    && room.Exits.All(exit => exit.EnterPosition != new Vector2Int(room.Bounds.xMax, room.Bounds.y + room.Bounds.height / 2)))  // or other connections
                {
                    // add connection along the y axis
                    int y = nearestToRight.Bounds.y >= room.Bounds.y ?
                        nearestToRight.Bounds.y + mapData.Step
                        : room.Bounds.y + mapData.Step;

                    // Mirror of the left case: the link runs from this room's xMax to the
                    // neighbour's x.
                    var exit1 = new MapRoom.Exit
                        (new Vector2Int(room.Bounds.xMax, y),
                        new Vector2Int(nearestToRight.Bounds.x, y),
                        nearestToRight);

                    var exit2 = new MapRoom.Exit
                        (new Vector2Int(nearestToRight.Bounds.x, y),
                        new Vector2Int(room.Bounds.xMax, y),
                        room);

                    room.Exits.Add(exit1);
                    nearestToRight.Exits.Add(exit2);
                }
            }
            // Find the nearest room to the top of current one
            if (room.Bounds.yMax < mapData.Rooms[mapData.Rooms.Count - 1].Bounds.yMax) // the top edge is not the top edge of whole map
            {
                // The neighbour's bottom edge must equal this room's yMax + Margin.
                MapRoom nearestToTop = mapData.Rooms.FirstOrDefault(r =>
                    r.Bounds.y == room.Bounds.yMax + mapData.Margin //on the top
                    && (room.Bounds.x >= r.Bounds.x || room.Bounds.xMax >= r.Bounds.x) // one of x edges is in between
                    && (r.Bounds.x >= room.Bounds.x || r.Bounds.xMax >= room.Bounds.x) // one of x edges is in between
                    && r.POB == null); //doesnt have POB
                if (nearestToTop is not null &&
                    room.Exits.All(exit => exit.ExitRoom != nearestToTop) // doesnt contradict existing connections
                    && nearestToTop.Exits.All(exit => exit.ExitRoom != room)
                    && room.Exits.All(exit => exit.EnterPosition != new Vector2Int(room.Bounds.x + room.Bounds.width / 2, room.Bounds.yMax))) // or other connections
                {
                    // add connection along the x axis
                    int x = nearestToTop.Bounds.x >= room.Bounds.x ?
                        nearestToTop.Bounds.x + mapData.Step
                        : room.Bounds.x + mapData.Step;

                    // Mirror of the bottom case: the link runs from this room's yMax to the
                    // neighbour's y.
                    var exit1 = new MapRoom.Exit
                        (new Vector2Int(x, room.Bounds.yMax),
                        new Vector2Int(x, nearestToTop.Bounds.y),
                        nearestToTop);

                    var exit2 = new MapRoom.Exit
                        (new Vector2Int(x, nearestToTop.Bounds.y),
                        new Vector2Int(x, room.Bounds.yMax),
                        room);

                    room.Exits.Add(exit1);
                    nearestToTop.Exits.Add(exit2);
                }
            }
        }
    }
}

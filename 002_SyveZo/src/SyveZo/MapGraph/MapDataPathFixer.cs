/*
 * Tries to add links between map rooms until a depth-first walk from a start room reaches a room
 * that has a POB, then paints the result into a texture when no current room is set and passes the
 * same MapData on. OnProcess first gives rooms with at most one exit a link to an adjacent room
 * through TryConnectRoomWithSingleOther. It then alternates ConnectRoomWithOthers with GoInRoom,
 * stepping downward with NearestToBot and then rightward with NearestToRight. GoInRoom shares
 * isFinished and visitedRooms with OnProcess, so both must be reset before each walk. Rooms and
 * exits carry IsTest flags during the run to mark the found path and new links for drawing, and
 * the room flags are cleared before output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyveZo.ScriptGraph;
using UnityEngine;

namespace SyveZo.MapGraph {
    [Serializable]
    [ScriptNode("Map Path Fixer", "Map")]
    public class MapDataPathFixer : ProcessorNode {
        [InPort("MapData", typeof(MapData))] [SerializeReference]
        private InPort mapDataIn;

        [OutPort("MapData", typeof(MapData))] [SerializeReference]
        private OutPort mapDataOut;

        [InPort("Default Room Color", typeof(Color32), false)] [SerializeReference]
        private InPort currentColorIn;

        [InPort("Path Room Color", typeof(Color32), false)] [SerializeReference]
        private InPort pathColorIn;

        [InPort("Started Room Color", typeof(Color32), false)] [SerializeReference]
        private InPort startedColorIn;

        [InPort("Exit Color", typeof(Color32), false)] [SerializeReference]
        private InPort exitColorIn;

        [InPort("New Exit Color", typeof(Color32), false)] [SerializeReference]
        private InPort newExitColorIn;

        /// <summary>
        /// Set by GoInRoom when it reaches a POB room; both while loops in OnProcess stop on it.
        /// </summary>
        private bool isFinished = false;
        private TextureData textureData;
        /// <summary>
        /// Rooms already entered by the current GoInRoom walk; only the keys are used. It must be
        /// cleared before each walk because GoInRoom uses Dictionary.Add, which throws on a room
        /// already present.
        /// </summary>
        private Dictionary<MapRoom, bool> visitedRooms = new();

        protected override void OnProcess() {
            var mapData = mapDataIn.Get<MapData>();

            // Rooms with no POB and zero or one exit get at most one extra link to a neighbour.
            // They are flagged IsTest whether or not a link was added, so they are also filled
            // with the path colour later.
            foreach (var room in mapData.Rooms
                         .Where(x => x.POB == null && x.Exits.Count <= 1)) {
                TryConnectRoomWithSingleOther(room, mapData);
                room.IsTest = true;
            }

            MapRoom startRoom;
            MapRoom otherStartRoom;
            // Inversed maps start from the room with the largest y, taking the smallest x among
            // ties; otherwise from the room at y 0 with the largest x. First throws if no room
            // matches.
            if (mapData.IsInversed) {
                var heighestRoomY = mapData.Rooms.Max(x => x.Bounds.y);
                startRoom = mapData.Rooms.Where(x => x.Bounds.y == heighestRoomY).OrderBy(x => x.Bounds.x).First();
            }
            else {
                startRoom = mapData.Rooms.Where(x => x.Bounds.y == 0).OrderBy(x => x.Bounds.x).Last();
            }

            // The first room with a POB; First throws if no room has one. In non-inversed maps
            // this room, not startRoom, is the one that gets new links in the loops below.
            otherStartRoom = mapData.Rooms.First(x => x.POB != null);

            // Depth-first walk from startRoom sets isFinished once any room with a POB is reached,
            // and marks every room on that route with IsTest. Each run starts it afresh.
            isFinished = false;
            visitedRooms.Clear();
            GoInRoom(startRoom);

            // Downward pass: link the chosen room to the room below it, rerun the walk from
            // startRoom, then move the chosen room one step down. In inversed maps startRoom
            // itself moves, so each walk also begins lower; otherwise startRoom stays fixed and
            // the POB room moves down.
            while (!isFinished) {
                ConnectRoomWithOthers(mapData.IsInversed ? startRoom : otherStartRoom, mapData, true);
                // A new link may open a route, so the walk is repeated from scratch with an empty
                // visited set.
                visitedRooms?.Clear();
                GoInRoom(startRoom);
                // This check comes after the link attempt, so the last room that has a neighbour
                // below still gets its link before the loop ends.
                if (NearestToBot(mapData.IsInversed ? startRoom : otherStartRoom, mapData) == null) break;
                if (mapData.IsInversed)
                    startRoom = NearestToBot(startRoom, mapData);
                else
                    otherStartRoom = NearestToBot(otherStartRoom, mapData);
            }


            // Rightward pass, the same as the downward one but using NearestToRight. It only runs
            // if the downward pass ended without reaching a POB room, and it starts from wherever
            // that pass left the chosen room.
            while (!isFinished) {
                ConnectRoomWithOthers(mapData.IsInversed ? startRoom : otherStartRoom, mapData, false, true);
                visitedRooms?.Clear();
                GoInRoom(startRoom);
                if (NearestToRight(mapData.IsInversed ? startRoom : otherStartRoom, mapData) == null) break;
                if (mapData.IsInversed)
                    startRoom = NearestToRight(startRoom, mapData);
                else
                    otherStartRoom = NearestToRight(otherStartRoom, mapData);
            }


            // A texture is drawn only when no current room is set; either way IsTest is cleared on
            // every room and the same MapData object is passed on.
            if (mapData.CurrentRoom == null) {
                var currentColor = currentColorIn.Get<Color32>();
                var pathColor = pathColorIn.Get<Color32>();
                var startedColor = startedColorIn.Get<Color32>();
                var exitColor = exitColorIn.Get<Color32>();
                var newExitColor = newExitColorIn.Get<Color32>();

                var instanceProvider = Get<IInstanceProvider>();
                textureData = instanceProvider.Get<TextureData>();
                textureData.Resize(mapData.Size.x, mapData.Size.y);

                // Each later fill paints over earlier ones, so a POB room shows magenta even when
                // it is also the start room or on the path.
                textureData.DrawRectsFill(mapData.Rooms.Select(room => room.Bounds), currentColor);
                foreach (var room in mapData.Rooms) {
                    var exits = room.Exits;
                    foreach (var roomExit in exits) {
                        // Every link is drawn as a 6-wide line in the exit colour. Links added in
                        // this file are stored once in each room with swapped endpoints, so each
                        // is drawn twice.
                        textureData.DrawLine(roomExit.EnterPosition, roomExit.ExitPosition, exitColor, 6);
                    }
                }

                // Rooms on the found path get the path colour, along with those flagged in the
                // first loop.
                textureData.DrawRectsFill(
                    mapData.Rooms.Where(room => room.IsTest).Select(room => room.Bounds),
                    pathColor
                );

                textureData.DrawRectsFill(
                    mapData.Rooms.Where(room => room == startRoom).Select(room => room.Bounds),
                    startedColor
                );
                textureData.DrawRectsFill(
                    mapData.Rooms.Where(room => room.POB != null).Select(room => room.Bounds),
                    Color.magenta
                );


                // Exits of rooms reached by the last walk are drawn again so the room fills above
                // do not hide them.
                foreach (var room in visitedRooms.Keys.Select(room => room.Exits)) {
                    foreach (var roomExit in room) {
                        textureData.DrawLine(roomExit.EnterPosition, roomExit.ExitPosition, exitColor, 6);
                    }
                }

                // Among exits of visited rooms, those added by ConnectRoomWithOthers carry IsTest
                // and are drawn last in the new-exit colour; links from
                // TryConnectRoomWithSingleOther do not.
                foreach (var exit in visitedRooms.Keys
                             .Select(room => room.Exits)
                             .SelectMany(roomExits => roomExits.Where(x => x.IsTest))) {
                    textureData.DrawLine(exit.EnterPosition, exit.ExitPosition, newExitColor, 6);
                }


                mapData.Rooms.ForEach(x => x.IsTest = false);
                mapDataOut.Set(() => mapData);
            }
            else {
                mapData.Rooms.ForEach(x => x.IsTest = false);
                mapDataOut.Set(() => mapData);
            }
        }

        /// <summary>
        /// Recursive depth-first search that returns true once a POB room is reached. On the way
        /// back each room on that route gets IsTest, and exits are tried in list order with the
        /// search stopping at the first success, so only one route is flagged. A POB room is not
        /// searched past, and recursion depth can reach the number of connected rooms.
        /// </summary>
        private bool GoInRoom(MapRoom room) {
            // Neighbours are filtered by ContainsKey before each recursive call, so within one
            // walk Add never meets a duplicate.
            visitedRooms.Add(room, true);

            if (room.POB != null) {
                isFinished = true;
                room.IsTest = true;
                return true;
            }

            foreach (var roomExit in room.Exits
                         .Where(x => !visitedRooms.ContainsKey(x.ExitRoom))) {
                if (GoInRoom(roomExit.ExitRoom)) {
                    room.IsTest = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes every link touching room: first the back-links held by each neighbour, then
        /// room's own list. The order matters because neighbours are found through room.Exits,
        /// which the final Clear empties.
        /// </summary>
        private void RemoveExitsForRoom(MapRoom room) {
            var rooms = room.Exits.Select(roomExit => roomExit.ExitRoom);
            foreach (var roomNear in rooms) {
                roomNear.Exits.RemoveAll(x => x.ExitRoom == room);
            }

            room.Exits.Clear();
        }

        /// <summary>
        /// Adds a two-way link from room to the adjacent room below (bottom) and/or to the right
        /// (right). The new exits carry IsTest so OnProcess draws them in the new-exit colour.
        /// </summary>
        public static void ConnectRoomWithOthers(MapRoom room, MapData mapData, bool bottom = false, bool right = false) {
            if (bottom) {
                // Rooms at y 0 have nothing below. The link is skipped if the two rooms are
                // already linked either way, or if room already has an exit entering at the middle
                // of its y edge, e.g. x 10, width 8, y 20 gives (14, 20).
                if (room.Bounds.y > 0) {
                    var r = NearestToBot(room, mapData);
                    if (r != null && room.Exits.All(exit => exit.ExitRoom != r) &&
                        r.Exits.All(exit => exit.ExitRoom != room) &&
                        room.Exits.All(exit
                            => exit.EnterPosition != new Vector2Int(room.Bounds.x + room.Bounds.width / 2,
                                room.Bounds.y))) {
                        // The link runs vertically at the larger of the two x edges plus Step,
                        // e.g. room x 10, r x 4, Step 2 gives mapX 12. exit1 leads from room.y to
                        // r.yMax, and exit2 is the reverse.
                        var mapX = r.Bounds.x >= room.Bounds.x
                            ? r.Bounds.x + mapData.Step
                            : room.Bounds.x + mapData.Step;

                        var exit1 = new MapRoom.Exit(
                            new Vector2Int(mapX, room.Bounds.y),
                            new Vector2Int(mapX, r.Bounds.yMax),
                            r);
                        exit1.IsTest = true;

                        var exit2 = new MapRoom.Exit(
                            new Vector2Int(mapX, r.Bounds.yMax),
                            new Vector2Int(mapX, room.Bounds.y),
                            room);
                        exit2.IsTest = true;

                        room.Exits.Add(exit1);
                        r.Exits.Add(exit2);
                    }
                }
            }

            if (right) {
                // Allowed while room's xMax is within the map width. The checks match the bottom
                // case, with the middle of the right edge at (xMax, y + height / 2).
                if (room.Bounds.xMax <= mapData.Size.x) {
                    var r = NearestToRight(room, mapData);
                    if (r != null && room.Exits.All(exit => exit.ExitRoom != r) &&
                        r.Exits.All(exit => exit.ExitRoom != room) &&
                        room.Exits.All(exit
                            => exit.EnterPosition != new Vector2Int(room.Bounds.xMax,
                                room.Bounds.y + room.Bounds.height / 2)))
                    {
                        // The link runs horizontally at the larger of the two y edges plus Step,
                        // from room.xMax to r.x.
                        var mapY = r.Bounds.y >= room.Bounds.y
                            ? r.Bounds.y + mapData.Step
                            : room.Bounds.y + mapData.Step;

                        var exit1 = new MapRoom.Exit(
                            new Vector2Int(room.Bounds.xMax, mapY),
                            new Vector2Int(r.Bounds.x, mapY),
                            r);
                        exit1.IsTest = true;

                        var exit2 = new MapRoom.Exit(
                            new Vector2Int(r.Bounds.x, mapY),
                            new Vector2Int(room.Bounds.xMax, mapY),
                            room);
                        exit2.IsTest = true;

                        room.Exits.Add(exit1);
                        r.Exits.Add(exit2);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first room in list order whose yMax lies exactly Margin below room.y and whose
        /// x range overlaps or touches room's; e.g. ranges 10..20 and 20..30 match. The room itself
        /// and POB rooms are excluded, and null is returned if none fits.
        /// </summary>
        private static MapRoom NearestToBot(MapRoom room, MapData mapData) =>
            mapData.Rooms.FirstOrDefault(r => {
                return r.Bounds.yMax == room.Bounds.y - mapData.Margin &&
                       (room.Bounds.x >= r.Bounds.x || room.Bounds.xMax >= r.Bounds.x) &&
                       (r.Bounds.x >= room.Bounds.x || r.Bounds.xMax >= room.Bounds.x) &&
                       room != r && r.POB == null;
            });

        /// <summary>
        /// Same search to the right: r.x must equal room.xMax + Margin, with y ranges overlapping
        /// or touching. Unlike NearestToBot, POB rooms are not excluded.
        /// </summary>
        private static MapRoom NearestToRight(MapRoom room, MapData mapData) =>
            mapData.Rooms.FirstOrDefault(r => {
                return r.Bounds.x == room.Bounds.xMax + mapData.Margin &&
                       (room.Bounds.y >= r.Bounds.y || room.Bounds.yMax >= r.Bounds.y) &&
                       (r.Bounds.y >= room.Bounds.y || r.Bounds.yMax >= room.Bounds.y);
            });

        /// <summary>
        /// Tries neighbours below, left, right, then above, and adds one two-way link to the first
        /// one found that has no POB and no link to room either way, returning after that link.
        /// Unlike ConnectRoomWithOthers, these exits are not flagged IsTest.
        /// </summary>
        public static void TryConnectRoomWithSingleOther(MapRoom room, MapData mapData) {
            if (room.Bounds.y > 0) {
                var r = mapData.Rooms.FirstOrDefault(r => {
                    return r.Bounds.yMax == room.Bounds.y - mapData.Margin &&
                           (room.Bounds.x >= r.Bounds.x || room.Bounds.xMax >= r.Bounds.x) &&
                           (r.Bounds.x >= room.Bounds.x || r.Bounds.xMax >= room.Bounds.x) &&
                           r.POB == null;
                });

                if (r != null && room.Exits.All(exit => exit.ExitRoom != r) &&
                    r.Exits.All(exit => exit.ExitRoom != room)) {
                    var mapX = r.Bounds.x >= room.Bounds.x ? r.Bounds.x + mapData.Step : room.Bounds.x + mapData.Step;

                    var exit1 = new MapRoom.Exit(
                        new Vector2Int(mapX, room.Bounds.y),
                        new Vector2Int(mapX, r.Bounds.yMax),
                        r);

                    var exit2 = new MapRoom.Exit(
                        new Vector2Int(mapX, r.Bounds.yMax),
                        new Vector2Int(mapX, room.Bounds.y),
                        room);

                    room.Exits.Add(exit1);
                    r.Exits.Add(exit2);

                    return;
                }
            }


            // Left neighbour: r.xMax must be exactly Margin short of room.x, with overlapping or
            // touching y ranges; the link runs at the larger y plus Step.
            if (room.Bounds.x > 0) {
                var r = mapData.Rooms.FirstOrDefault(r => {
                    return r.Bounds.xMax == room.Bounds.x - mapData.Margin &&
                           (room.Bounds.y >= r.Bounds.y || room.Bounds.yMax >= r.Bounds.y) &&
                           (r.Bounds.y >= room.Bounds.y || r.Bounds.yMax >= room.Bounds.y) &&
                           r.POB == null;
                });

                if (r != null && room.Exits.All(exit => exit.ExitRoom != r) &&
                    r.Exits.All(exit => exit.ExitRoom != room)) {
                    var mapY = r.Bounds.y >= room.Bounds.y
                        ? r.Bounds.y + mapData.Step
                        : room.Bounds.y + mapData.Step;

                    var exit1 = new MapRoom.Exit(
                        new Vector2Int(room.Bounds.x, mapY),
                        new Vector2Int(r.Bounds.xMax, mapY),
                        r);

                    var exit2 = new MapRoom.Exit(
                        new Vector2Int(r.Bounds.xMax, mapY),
                        new Vector2Int(room.Bounds.x, mapY),
                        room);

                    room.Exits.Add(exit1);
                    r.Exits.Add(exit2);

                    return;
                }
            }


            // Right and above are only tried while room's far edge is short of the matching edge
            // of the last room in the list.
            if (room.Bounds.xMax < mapData.Rooms[mapData.Rooms.Count - 1].Bounds.xMax) {
                var r = mapData.Rooms.FirstOrDefault(r => {
                    return r.Bounds.x == room.Bounds.xMax + mapData.Margin &&
                           (room.Bounds.y >= r.Bounds.y || room.Bounds.yMax >= r.Bounds.y) &&
                           (r.Bounds.y >= room.Bounds.y || r.Bounds.yMax >= room.Bounds.y) &&
                           r.POB == null;
                });

                if (r != null && room.Exits.All(exit => exit.ExitRoom != r) &&
                    r.Exits.All(exit => exit.ExitRoom != room)) {
                    var mapY = r.Bounds.y >= room.Bounds.y
                        ? r.Bounds.y + mapData.Step
                        : room.Bounds.y + mapData.Step;

                    var exit1 = new MapRoom.Exit(
                        new Vector2Int(room.Bounds.xMax, mapY),
                        new Vector2Int(r.Bounds.x, mapY),
                        r);

                    var exit2 = new MapRoom.Exit(
                        new Vector2Int(r.Bounds.x, mapY),
                        new Vector2Int(room.Bounds.xMax, mapY),
                        room);

                    room.Exits.Add(exit1);
                    r.Exits.Add(exit2);

                    return;
                }
            }

            // Above: r.y must equal room.yMax + Margin, and the link runs vertically from
            // room.yMax to r.y.
            if (room.Bounds.yMax < mapData.Rooms[mapData.Rooms.Count - 1].Bounds.yMax) {
                var r = mapData.Rooms.FirstOrDefault(r => {
                    return r.Bounds.y == room.Bounds.yMax + mapData.Margin &&
                           (room.Bounds.x >= r.Bounds.x || room.Bounds.xMax >= r.Bounds.x) &&
                           (r.Bounds.x >= room.Bounds.x || r.Bounds.xMax >= room.Bounds.x) &&
                           r.POB == null;
                });

                if (r != null && room.Exits.All(exit => exit.ExitRoom != r) &&
                    r.Exits.All(exit => exit.ExitRoom != room)) {
                    var mapX = r.Bounds.x >= room.Bounds.x ? r.Bounds.x + mapData.Step : room.Bounds.x + mapData.Step;

                    var exit1 = new MapRoom.Exit(
                        new Vector2Int(mapX, room.Bounds.yMax),
                        new Vector2Int(mapX, r.Bounds.y),
                        r);

                    var exit2 = new MapRoom.Exit(
                        new Vector2Int(mapX, r.Bounds.y),
                        new Vector2Int(mapX, room.Bounds.yMax),
                        room);

                    room.Exits.Add(exit1);
                    r.Exits.Add(exit2);
                }
            }
        }
    }
}

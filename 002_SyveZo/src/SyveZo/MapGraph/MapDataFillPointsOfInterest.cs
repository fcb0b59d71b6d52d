/*
 * Places a boss point, points of interest and fill points on a generated room map, and repairs
 * room links along the way. OnProcess reads MapData and MapGenerationSettings from its input ports
 * and picks a one-cell room in the last grid row (row 0 when the map is inversed) for the boss. It
 * cuts every link that room has and reattaches it through a single neighbouring room. It then
 * links lone rooms, closed pairs and closed triangles to a room below them, and scatters POIs at
 * random so that no two picks in a row share a type. Each room also gets a random number of fill
 * points based on its size, and the same MapData instance, changed in place, is set on the output
 * port.
 */
using SyveZo.ScriptGraph;
using Plugins.SyveZo.MapGraph;
using Plugins.SyveZo.MapGraph.DataSets;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SyveZo.MapGraph
{
    [Serializable]
    [ScriptNode("Map Fill Points Of Interest", "Map", true)]
    public class MapDataFillPointsOfInterest : ProcessorNode
    {
        [InPort("MapData", typeof(MapData), true), SerializeReference]
        private InPort mapDataIn = null;

        [InPort("MapGenerationSettings", typeof(MapGenerationSettings), true), SerializeReference]
        private InPort mapGenerationSettingsIn = null;

        [OutPort("MapData", typeof(MapData)), SerializeReference]
        private OutPort mapDataOut = null;

        /// <summary>
        /// Type of the most recent POI handed out. GetRandomPOI sets it and the POI filters exclude
        /// it, so the same type is never picked twice in a row. It is not reset between OnProcess
        /// calls, so the first pick of a run also avoids the previous run's last type.
        /// </summary>
        private POIKeyStorage lastPOIType;

        protected override void OnProcess()
        {
            var mapData = mapDataIn.Get<MapData>();
            var generationSettings = mapGenerationSettingsIn.Get<MapGenerationSettings>();
            var poiCount = generationSettings.POICount;
            // Working copies of the POI settings. GetRandomPOI decrements MaxCount on these new
            // objects, so the settings' own entries keep their limits.
            List<MapGenerationSettings.POISettings> poiSes = new List<MapGenerationSettings.POISettings>();
            generationSettings.POISettingses.ForEach(poi => poiSes.Add(new MapGenerationSettings.POISettings(poi.POIType, poi.Icon, poi.MaxCount)));
            // Coordinate of the last grid cell: Size.y 100 with GridCount 10 gives 90.
            var lastY = mapData.Size.y - mapData.Size.y / mapData.GridCount;
            var lastX = mapData.Size.x - mapData.Size.x / mapData.GridCount;
            // The boss candidate is the first room in the boss row that is not in column 0 and
            // spans exactly one cell (GetRoomSides == 2).
            var pobRoom = mapData.IsInversed ? mapData.Rooms.Where(x => x.Bounds.y == 0 && x.Bounds.x != 0).FirstOrDefault(room => GetRoomSides(room, mapData) == 2)
                : mapData.Rooms.Where(x => x.Bounds.y == lastY && x.Bounds.x != 0).FirstOrDefault(room => GetRoomSides(room, mapData) == 2);

            // Falls back to a corner room when there is no candidate or the candidate sits in the
            // last column. First throws if that corner holds no room.
            if (pobRoom == null || pobRoom.Bounds.x == lastX)
            {
                pobRoom = mapData.IsInversed ? mapData.Rooms.First(x => x.Bounds.y == 0 && x.Bounds.x == lastX)
                : mapData.Rooms.First(x => x.Bounds.y == lastY && x.Bounds.x == 0);
            }

            pobRoom.POB = new MapRoom.PointOfBoss(generationSettings.BossSprite);

            // Walks backwards because exits are removed from pobRoom.Exits inside the loop.
            for (int i = pobRoom.Exits.Count - 1; i >= 0; i--)
            {
                var exit = pobRoom.Exits[i];
                var room = exit.ExitRoom;
                // Every link is assumed to be two-way; First throws if the neighbour has no exit
                // leading back.
                var removingExit = room.Exits.First(x => x.ExitRoom == pobRoom);
                room.Exits.Remove(removingExit);

                // A neighbour left with no exits after losing the boss link is reconnected to the
                // nearest room away from the boss, below it or, on an inversed map, above it, so it
                // stays reachable.
                if(room.Exits.Count == 0)
                {
                    var nextRoom = mapData.IsInversed ? FindUpperRoom(mapData, room) : FindLowerRoom(mapData, room);

                    if(nextRoom != null && mapData.IsInversed)
                        ConnectToUpperRoom(room, nextRoom, mapData);
                    else if(nextRoom != null)
                        ConnectToLowerRoom(room, nextRoom, mapData);
                }

                pobRoom.Exits.Remove(exit);
            }

            if (mapData.IsInversed)
            {
                // The room above the boss becomes its only gateway. All of its old links are cut,
                // it is linked to the boss, and it is then handed to ConnectRoomWithOthers. If no
                // room lies above, this is null and the loop throws.
                var upperPobRoom = FindUpperRoom(mapData, pobRoom);

                for (int i = upperPobRoom.Exits.Count - 1; i >= 0; i--)
                {
                    var upperExit = upperPobRoom.Exits[i];
                    upperExit.ExitRoom.Exits.Remove(upperExit.ExitRoom.Exits.First(x => x.ExitRoom == upperPobRoom));
                    upperPobRoom.Exits.Remove(upperExit);
                }

                ConnectToUpperRoom(pobRoom, upperPobRoom, mapData);

                // Rooms[0] may have lost its only link when the gateway was cleared, so it is
                // relinked unless it lies at y 0.
                if(mapData.Rooms[0].Exits.Count == 0 && mapData.Rooms[0].Bounds.y != 0)
                    ConnectToUpperRoom(mapData.Rooms[0], FindUpperRoom(mapData, mapData.Rooms[0]), mapData);

                MapDataConnectionsSetter.ConnectRoomWithOthers(upperPobRoom, mapData);
            }
            else
            {
                // Mirror of the inversed branch, using the room below the boss as the gateway.
                var lowerPobRoom = FindLowerRoom(mapData, pobRoom);

                for (int i = lowerPobRoom.Exits.Count - 1; i >= 0; i--)
                {
                    var lowerExit = lowerPobRoom.Exits[i];
                    lowerExit.ExitRoom.Exits.Remove(lowerExit.ExitRoom.Exits.First(x => x.ExitRoom == lowerPobRoom));
                    lowerPobRoom.Exits.Remove(lowerExit);
                }

                ConnectToLowerRoom(pobRoom, lowerPobRoom, mapData);

                if(mapData.Rooms[0].Exits.Count == 0 && mapData.Rooms[0].Bounds.y != 0)
                    ConnectToLowerRoom(mapData.Rooms[0], FindLowerRoom(mapData, mapData.Rooms[0]), mapData);

                MapDataConnectionsSetter.ConnectRoomWithOthers(lowerPobRoom, mapData);
            }

            // Finds two rooms linked only to each other and ties the one with the smaller y to the
            // nearest room below. The Where runs lazily, so once one room of a pair gains an exit
            // the other no longer matches, and each pair is joined only once. All three repair
            // passes run only when Rooms[0] is not at y 0, and they search downwards whether or
            // not the map is inversed.
            foreach (var mapRoom in mapData.Rooms.Where(x => x.Exits.Count == 1))
            {
                if (mapData.Rooms[0].Bounds.y != 0)
                {
                    var room2Exit = mapRoom.Exits[0].ExitRoom;
                    if (room2Exit.Exits.Count == 1 && room2Exit.Exits[0].ExitRoom == mapRoom)
                    {
                        var lowerRoom = mapRoom.Bounds.y <= room2Exit.Bounds.y ? mapRoom : room2Exit;
                        var room3 = FindLowerRoom(mapData, lowerRoom);
                        if(room3 != null)
                            ConnectToLowerRoom(lowerRoom, room3, mapData);
                    }
                }
            }

            // Same repair for a closed triangle: three rooms, each with two exits, all linked to
            // one another. The room with the smallest y among the three gets the extra link.
            foreach (var mapRoom in mapData.Rooms.Where(x => x.Exits.Count == 2))
            {
                if (mapData.Rooms[0].Bounds.y != 0)
                {
                    var room2Exit1 = mapRoom.Exits[0].ExitRoom;
                    var room2Exit2 = mapRoom.Exits[1].ExitRoom;

                    if (room2Exit1.Exits.Count == 2 && room2Exit1.Exits.Any(x => x.ExitRoom == mapRoom) && room2Exit1.Exits.Any(x => x.ExitRoom == room2Exit2)
                        && room2Exit2.Exits.Count == 2 && room2Exit2.Exits.Any(x => x.ExitRoom == mapRoom) && room2Exit2.Exits.Any(x => x.ExitRoom == room2Exit1))
                    {
                        var lowerRoom = (mapRoom.Bounds.y <= room2Exit1.Bounds.y && mapRoom.Bounds.y <= room2Exit2.Bounds.y)
                        ? mapRoom : (room2Exit1.Bounds.y <= mapRoom.Bounds.y && room2Exit1.Bounds.y <= room2Exit2.Bounds.y)
                        ? room2Exit1 : room2Exit2;

                        if(lowerRoom != null)
                        {
                            var room3 = FindLowerRoom(mapData, lowerRoom);
                            if(room3 != null)
                                ConnectToLowerRoom(lowerRoom, room3, mapData);
                        }
                    }
                }
            }

            // Rooms still without any exit get one link down.
            foreach (var mapRoom in mapData.Rooms.Where(x => x.Exits.Count == 0))
            {
                // FindLowerRoom returns null for a room in the bottom row, which gets no link.
                var lowerRoom = FindLowerRoom(mapData, mapRoom);
                if (mapData.Rooms[0].Bounds.y != 0 && lowerRoom != null)
                    ConnectToLowerRoom(mapRoom, lowerRoom, mapData);
            }

            // Each pass fills at most one room. A pass needs at least two free non-boss rooms, so
            // the last free room never gets a POI. pois is already filtered to MaxCount > 0, so
            // the All check only tests that it is non-empty.
            for (int i = 0; i < poiCount; i++)
            {
                var rooms = mapData.Rooms.Where(room => room.InterestPoints.Count == 0 && room.POB == null).ToArray();
                var pois = poiSes.Where(poi => poi.MaxCount > 0 && poi.POIType != lastPOIType).ToArray();
                if (rooms.Length > 1)
                {
                    if (!pois.All(poi => poi.MaxCount <= 0))
                    {
                        var room = rooms[UnityEngine.Random.Range(0, rooms.Length)];

                        // A room with at least POIExtraSize sides gets a first POI here, and every
                        // picked room gets one more below, so rooms end up with one or two POIs.
                        if (GetRoomSides(room, mapData) >= generationSettings.POIExtraSize)
                            room.InterestPoints.Add(GetRandomPOI(pois));

                        // Rebuilt because GetRandomPOI has just changed lastPOIType and one
                        // MaxCount.
                        pois = poiSes.Where(poi => poi.MaxCount > 0 && poi.POIType != lastPOIType).ToArray();

                        if (rooms.Length > 1)
                        {
                            if (!pois.All(poi => poi.MaxCount <= 0))
                            {
                                room.InterestPoints.Add(GetRandomPOI(pois));
                            }
                        }
                    }
                }
            }

            // The break means only the first POFExtraSize entry whose Sides range (both ends
            // included) holds the room's side count is used.
            foreach (var room in mapData.Rooms.Where(room => room.POB == null))
            {
                var roomSides = GetRoomSides(room, mapData);
                foreach (var POFSizeSetting in generationSettings.POFExtraSize)
                {
                    if (IsInRange(roomSides, POFSizeSetting.Sides))
                    {
                        // Float Random.Range includes both ends, and i < count runs ceil(count)
                        // times. For example, Count (1, 2) gives a value in [1, 3], so 1.0 yields
                        // one fill point, 1.5 yields two and 3.0 yields three.
                        float count = UnityEngine.Random.Range(POFSizeSetting.Count.x, POFSizeSetting.Count.y + 1f);

                        for (int i = 0; i < count; i++)
                        {
                            var pob = GetRandomPOF(generationSettings.POFSettingses.ToArray());
                            room.FillPoints.Add(pob);
                        }

                        break;
                    }
                }
            }

            // The getter returns the same mapData object that was changed above.
            mapDataOut.Set(() => mapData);
        }

        /// <summary>
        /// Counts the grid cells a room spans across plus the cells it spans up, adding Margin back
        /// to the size before integer division. With Size.x 100, GridCount 10 and Margin 2, a width
        /// of 8 gives 1 and a width of 18 gives 2, so a one-cell room scores 2.
        /// </summary>
        private int GetRoomSides(MapRoom room, MapData mapData)
        {
            int xSteps = (room.Bounds.width + mapData.Margin) / (mapData.Size.x / mapData.GridCount);
            int ySteps = (room.Bounds.height + mapData.Margin) / (mapData.Size.y / mapData.GridCount);

            return xSteps + ySteps;
        }

        /// <summary>
        /// Both ends are inclusive; the int is compared against the Vector2's float components.
        /// </summary>
        private bool IsInRange(int sidesCount, Vector2 range) => sidesCount >= range.x && sidesCount <= range.y;

        /// <summary>
        /// Takes a random entry (the int Range excludes its max), records its type in lastPOIType
        /// and lowers its MaxCount, which is why OnProcess filters the list again after each call.
        /// The array must not be empty.
        /// </summary>
        private MapRoom.PointOfInterest GetRandomPOI(MapGenerationSettings.POISettings[] POIses)
        {
            var result = POIses[UnityEngine.Random.Range(0, POIses.Length)];

            lastPOIType = result.POIType;

            result.MaxCount -= 1;
            return new MapRoom.PointOfInterest(result.POIType, result.Icon);
        }

        /// <summary>
        /// Uniform pick; the array needs at least one entry or the index is out of range.
        /// </summary>
        private MapRoom.PointOfFill GetRandomPOF(MapGenerationSettings.POFSettings[] POFses)
        {
            var result = POFses[UnityEngine.Random.Range(0, POFses.Length)];
            return new MapRoom.PointOfFill(result.POFType);
        }

        /// <summary>
        /// Returns the nearest room with a smaller y whose horizontal span touches or overlaps the
        /// given room's span, with shared edges counting. Ordering by y distance makes the nearest
        /// row win, and ties keep list order. Returns null if no room qualifies.
        /// </summary>
        private MapRoom FindLowerRoom(MapData mapData, MapRoom enterRoom)
        {
            return mapData.Rooms.Where(x => x.Bounds.y < enterRoom.Bounds.y)
                .OrderBy(x => enterRoom.Bounds.y - x.Bounds.y)
                .FirstOrDefault(x => x.Bounds.x + x.Bounds.width >= enterRoom.Bounds.x && !(x.Bounds.x > enterRoom.Bounds.x + enterRoom.Bounds.width));
        }

        /// <summary>
        /// Mirror of FindLowerRoom for rooms with a greater y. Ordering the negative difference in
        /// descending order puts the nearest room first.
        /// </summary>
        private MapRoom FindUpperRoom(MapData mapData, MapRoom enterRoom)
        {
            return mapData.Rooms.Where(x => x.Bounds.y > enterRoom.Bounds.y)
                .OrderByDescending(x => enterRoom.Bounds.y - x.Bounds.y)
                .FirstOrDefault(x => x.Bounds.x + x.Bounds.width >= enterRoom.Bounds.x && !(x.Bounds.x > enterRoom.Bounds.x + enterRoom.Bounds.width));
        }

        /// <summary>
        /// Adds a pair of exits, one in each room, so links stay two-way; it does not check for an
        /// existing link. The door x is the larger of the two left edges plus Step, so enter.x 20,
        /// lower.x 10 and Step 3 give 23. The exit runs from the entering room's bottom edge (y) to
        /// the lower room's top edge (y + height).
        /// </summary>
        private void ConnectToLowerRoom(MapRoom enterRoom, MapRoom lowerRoom, MapData mapData)
        {
            var exitOnLeftWall = lowerRoom.Bounds.x >= enterRoom.Bounds.x ? lowerRoom.Bounds.x + mapData.Step : enterRoom.Bounds.x + mapData.Step;

            var exitNode = new MapRoom.Exit(new Vector2Int(exitOnLeftWall, enterRoom.Bounds.y), new Vector2Int(exitOnLeftWall, lowerRoom.Bounds.y + lowerRoom.Bounds.height), lowerRoom);
            var exitNode1 = new MapRoom.Exit(new Vector2Int(exitOnLeftWall, lowerRoom.Bounds.y + lowerRoom.Bounds.height), new Vector2Int(exitOnLeftWall, enterRoom.Bounds.y), enterRoom);

            enterRoom.Exits.Add(exitNode);
            lowerRoom.Exits.Add(exitNode1);
        }

        /// <summary>
        /// Same pairing as ConnectToLowerRoom, but the exit runs from the entering room's top edge
        /// (y + height) to the upper room's bottom edge (y).
        /// </summary>
        private void ConnectToUpperRoom(MapRoom enterRoom, MapRoom upperRoom, MapData mapData)
        {
            var exitOnLeftWall = upperRoom.Bounds.x >= enterRoom.Bounds.x ? upperRoom.Bounds.x + mapData.Step : enterRoom.Bounds.x + mapData.Step;

            var exitNode = new MapRoom.Exit(new Vector2Int(exitOnLeftWall, enterRoom.Bounds.y + enterRoom.Bounds.height), new Vector2Int(exitOnLeftWall, upperRoom.Bounds.y), upperRoom);
            var exitNode1 = new MapRoom.Exit(new Vector2Int(exitOnLeftWall, upperRoom.Bounds.y), new Vector2Int(exitOnLeftWall, enterRoom.Bounds.y + enterRoom.Bounds.height), enterRoom);

            enterRoom.Exits.Add(exitNode);
            upperRoom.Exits.Add(exitNode1);
        }
    }
}

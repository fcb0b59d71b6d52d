/*
 * These tests build SyveZo script graphs from map-generator nodes. Inputs are set by port name,
 * outputs are registered by name, and Run executes the graph, optionally with a seed. Some tests
 * run the whole RoomMapGraph. Others test single nodes on hand-made BSP trees or on a two-by-two
 * or three-by-three grid of 24-unit rooms spaced 30 apart, made by Data and Grid. Reachable and
 * Pixel check the connectivity and drawing of the results.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Plugins.SyveZo.MapGraph;
using SyveZo;
using SyveZo.DataStructures;
using SyveZo.Extensions;
using SyveZo.MapGraph;
using SyveZo.ScriptGraph;
using UnityEngine;
using Xunit;

/// <summary>
/// The room-map graph of the map-generator nodes, run through a ScriptGraphRunner.
/// </summary>
public class RoomMapTests : GameTest
{
    /// <summary>
    /// This is a breadth-first walk over exits. seen.Add inside the filter both tests and records
    /// each exit room, so every room is queued at most once even when exits form cycles.
    /// </summary>
    private static bool Reachable(MapRoom from, MapRoom to)
    {
        var seen = new HashSet<MapRoom> { from };
        var queue = new Queue<MapRoom>(seen);
        while (queue.Count > 0)
        {
            foreach (var exit in queue.Dequeue().Exits.Where(e => seen.Add(e.ExitRoom)))
            {
                queue.Enqueue(exit.ExitRoom);
            }
        }
        return seen.Contains(to);
    }

    /// <summary>
    /// Colors is read row by row, so the index is y * Width + x, with coordinates cut to whole
    /// numbers. For example, (3.5, 2) on a width of 180 reads index 363.
    /// </summary>
    private static Color32 Pixel(TextureData texture, Vector2 point) => texture.Colors[(int)point.y * texture.Width + (int)point.x];

    private static MapData MapData(int seed)
    {
        // Runs the whole default graph under the given seed and returns its map data.
        return (MapData)Run(RoomMapGraph.Build(RoomMapGraph.Settings()), seed)["MapData"];
    }

    [Fact]
    public void WholeGraphDrawsAMapWhoseBossCanBeReachedFromTheStart()
    {
        var output = Run(RoomMapGraph.Build(RoomMapGraph.Settings()), 3);
        var texture = (TextureData)output["Texture"];
        var map = (MapData)output["MapData"];

        // A width of 180 is six grid cells of 30.
        Assert.Equal(180, texture.Width);
        MapRoom boss = map.Rooms.Single(room => room.POB != null);
        // The start room is the rightmost room in the bottom row.
        MapRoom start = map.Rooms.Where(room => room.Bounds.y == 0).OrderBy(room => room.Bounds.x).Last();
        Assert.True(Reachable(start, boss));
        // The boss room's centre is drawn magenta, and exits appear in ExitColor somewhere on the
        // texture.
        Assert.True(Pixel(texture, boss.Bounds.center).IsEqualTo(Color.magenta));
        Assert.Contains(texture.Colors, c => c.IsEqualTo(RoomMapGraph.ExitColor));
    }

    [Fact]
    public void SmallGridRunsThroughTheWholeGraphWithEveryRoomDrawn()
    {
        // A three-cell grid with rooms at most two cells wide and a margin of 4. The pixel one
        // step inside each room's corner must be non-transparent.
        var settings = RoomMapGraph.Settings().Set("RoomsGridSize", 3).Set("RoomsMaxSize", new Vector2Int(2, 2)).Set("MapMargin", 4);
        var output = Run(RoomMapGraph.Build(settings), 1);
        var texture = (TextureData)output["Texture"];

        Assert.All(((MapData)output["MapData"]).Rooms, room => Assert.NotEqual(0, Pixel(texture, room.Bounds.position + Vector2Int.one).a));
    }

    [Fact]
    public void PathFixerPreviewShowsTheRouteToTheBossInThePathColour()
    {
        var graph = new Graph();
        var fixer = graph.Add(new MapDataPathFixer());
        graph.SetValue(fixer, "MapData", MapData(3));
        graph.SetValue(fixer, "Path Room Color", RoomMapGraph.VisitedColor);
        Run(graph);
        Run(graph);

        // The preview texture is private, so it is read through reflection.
        var preview = (TextureData)typeof(MapDataPathFixer).GetField("textureData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fixer);
        Assert.Contains(preview.Colors, c => c.IsEqualTo(RoomMapGraph.VisitedColor));
    }

    private static BspTree Tree(int seed)
    {
        var graph = new Graph();
        var tree = graph.Add(new MyRandomBspTreeNode());
        graph.SetValue(tree, "MapGenerationSettings", RoomMapGraph.Settings());
        graph.Output("Tree", tree, "BSP Tree");
        return (BspTree)Run(graph, seed)["Tree"];
    }

    [Fact]
    public void BspLeavesCoverTheGridWithBoundedRoomsAndTheBossCellFirst()
    {
        BspTree tree = Tree(5);
        // Leafs[0] is the root itself, so the real leaves start at index 1. The first real leaf is
        // the boss cell (0, 150, 30, 30), the top-left cell of the six-by-six grid.
        var leaves = tree.Leafs.Skip(1).ToList();

        Assert.Same(tree.Root, tree.Leafs[0]);
        Assert.Equal(new RectInt(0, 150, 30, 30), leaves[0].Bounds);
        // Each leaf is one to three cells of 30 in each direction, and every cell of the
        // six-by-six grid is covered exactly once, so the leaves split the grid without overlap.
        var covered = new int[6, 6];
        foreach (var leaf in leaves)
        {
            Assert.InRange(leaf.Bounds.width, 30, 90);
            Assert.InRange(leaf.Bounds.height, 30, 90);
            for (int x = leaf.Bounds.x / 30; x < leaf.Bounds.xMax / 30; x++)
            {
                for (int y = leaf.Bounds.y / 30; y < leaf.Bounds.yMax / 30; y++)
                {
                    covered[x, y]++;
                }
            }
        }
        Assert.All(covered.Cast<int>(), count => Assert.Equal(1, count));

        // Seed 5 gives the same leaves again, while seed 6 gives different ones.
        Assert.Equal(leaves.Select(l => l.Bounds), Tree(5).Leafs.Skip(1).Select(l => l.Bounds));
        Assert.NotEqual(leaves.Select(l => l.Bounds), Tree(6).Leafs.Skip(1).Select(l => l.Bounds));
    }

    [Fact]
    public void RoomsAreTheLeavesLessTheMarginAndTooSmallLeavesAreDropped()
    {
        var tree = new BspTree();
        // Root 90 x 60 with leaves 60 x 30 and 12 x 30. Taking 6 off each side length turns the
        // first leaf into a 54 x 24 room. The 12-wide leaf would become only 6 wide and is
        // dropped.
        tree.Set(new BspNode(), new RectInt(0, 0, 90, 60));
        new BspNode().Set(tree, tree.Root, new RectInt(0, 0, 60, 30));
        new BspNode().Set(tree, tree.Root, new RectInt(60, 0, 12, 30));
        var settings = RoomMapGraph.Settings();
        var graph = new Graph();
        var rooms = graph.Add(new MyRandomBspRoomsNode());
        graph.SetValue(rooms, "BSP Tree", tree);
        graph.SetValue(rooms, "MapGenerationSettings", settings);
        graph.Output("Rooms", rooms, "Rectangles");

        Assert.Equal(new[] { new RectInt(0, 0, 54, 24) }, (RectInt[])Run(graph)["Rooms"]);
    }

    /// <summary>
    /// A map-data node on a square map of count by count cells of 30, rooms 6 apart.
    /// </summary>
    private static MapDataCreation Data(Graph graph, bool inverse, int count, RectInt[] rooms, Pair<Vector2Int>[] crossings, Vector2Int[] teleports)
    {
        var data = graph.Add(new MapDataCreation());
        graph.SetValue(data, "IsInverse", inverse);
        graph.SetValue(data, "Margin", 6);
        graph.SetValue(data, "MapSize", new Vector2Int(30 * count, 30 * count));
        graph.SetValue(data, "RoomsGridCount", count);
        graph.SetValue(data, "Rooms", rooms);
        graph.SetValue(data, "Crossings", crossings);
        graph.SetValue(data, "Teleports", teleports);
        return data;
    }

    /// <summary>
    /// Rooms are, in order: bottom-left, bottom-right, top-left and top-right. The one teleport at
    /// (24, 5) lies on room 0's right edge. With connect set, a connections setter runs after the
    /// data node.
    /// </summary>
    private static MapData Grid(bool connect, params Pair<Vector2Int>[] crossings)
    {
        var graph = new Graph();
        var data = Data(graph, false, 2, new[] { new RectInt(0, 0, 24, 24), new RectInt(30, 0, 24, 24), new RectInt(0, 30, 24, 24), new RectInt(30, 30, 24, 24) }, crossings, new[] { new Vector2Int(24, 5) });
        if (connect)
        {
            var connections = graph.Add(new MapDataConnectionsSetter());
            graph.Connect(data, "MapData", connections, "MapData");
            graph.Output("MapData", connections, "MapData");
        }
        else
        {
            graph.Output("MapData", data, "MapData");
        }
        return (MapData)Run(graph)["MapData"];
    }

    [Fact]
    public void CrossingsBecomeExitsOnBothRoomsAndTeleportsMarkTheirRooms()
    {
        // The crossing joins room 0's right edge at x = 24 to room 1's left edge at x = 30. Each
        // room gets one exit whose ExitPosition is the far end.
        var map = Grid(false, new Pair<Vector2Int>(new Vector2Int(24, 12), new Vector2Int(30, 12)));

        MapRoom.Exit there = map.Rooms[0].Exits.Single();
        MapRoom.Exit back = map.Rooms[1].Exits.Single();
        Assert.Same(map.Rooms[1], there.ExitRoom);
        Assert.Equal(new Vector2Int(30, 12), there.ExitPosition);
        Assert.Same(map.Rooms[0], back.ExitRoom);
        Assert.Equal(new Vector2Int(24, 12), back.ExitPosition);
        Assert.True(map.Rooms[0].HaveTeleport);
        Assert.False(map.Rooms[1].HaveTeleport);
        Assert.Equal(12, map.Step);
    }

    [Fact]
    public void ConnectionsLinkNeighboursOfRoomsWithAtMostOneExit()
    {
        var map = Grid(true);
        // Lists a room's exits as the indexes of their target rooms, joined by commas.
        string Links(MapRoom room) => string.Join(",", room.Exits.Select(e => map.Rooms.IndexOf(e.ExitRoom)));

        // With no crossings, each room is linked to its horizontal and vertical neighbours. Room
        // 0's first exit crosses at y = 12, halfway up the 24-unit edge, from x = 24 to x = 30.
        Assert.Equal(new[] { "1,2", "0,3", "0,3", "1,2" }, map.Rooms.Select(Links));
        MapRoom.Exit right = map.Rooms[0].Exits[0];
        Assert.Equal(new Vector2Int(24, 12), right.EnterPosition);
        Assert.Equal(new Vector2Int(30, 12), right.ExitPosition);

        // Every room already has two exits: no room qualifies, and the map data is still handed on.
        map = Grid(true, new Pair<Vector2Int>(new Vector2Int(24, 12), new Vector2Int(30, 12)), new Pair<Vector2Int>(new Vector2Int(12, 24), new Vector2Int(12, 30)),
            new Pair<Vector2Int>(new Vector2Int(42, 24), new Vector2Int(42, 30)), new Pair<Vector2Int>(new Vector2Int(24, 42), new Vector2Int(30, 42)));
        // The same links come out with no duplicates added, so existing exits are kept as they
        // were.
        Assert.Equal(new[] { "1,2", "0,3", "0,3", "1,2" }, map.Rooms.Select(Links));
    }

    [Fact]
    public void FillPlacesTheBossPointsOfInterestAndFillPointsBySideSums()
    {
        var settings = RoomMapGraph.Settings();
        // Over seeds 1 to 6 there is exactly one boss room. The count of rooms holding points of
        // interest lies between one and POICount, and no type goes beyond its own MaxCount.
        for (int seed = 1; seed <= 6; seed++)
        {
            MapData map = MapData(seed);
            Assert.Single(map.Rooms, room => room.POB != null);
            var pois = map.Rooms.SelectMany(room => room.InterestPoints).ToList();
            Assert.NotEmpty(pois);
            Assert.InRange(map.Rooms.Count(room => room.InterestPoints.Count > 0), 1, settings.POICount);
            Assert.All(settings.POISettingses, poi => Assert.True(pois.Count(p => p.POIType == poi.POIType) <= poi.MaxCount));
            foreach (var room in map.Rooms.Where(room => room.POB == null))
            {
                // A room's size plus the margin of 6, divided by 30, gives its width and height in
                // cells. A 54 x 24 room gives 2 + 1 = 3 and needs one to three fill points. A 54 x
                // 54 room gives 4 and needs two to four.
                int sides = (room.Bounds.width + 6) / 30 + (room.Bounds.height + 6) / 30;
                var range = sides <= 3 ? (1, 3) : (2, 4);
                Assert.InRange(room.FillPoints.Count, range.Item1, range.Item2);
            }
            MapRoom start = map.Rooms.Where(room => room.Bounds.y == 0).OrderBy(room => room.Bounds.x).Last();
            Assert.True(Reachable(start, map.Rooms.Single(room => room.POB != null)));
        }

        // An inversed map, the boss at (30, 0): its neighbour (60, 0) loses its only exit and is
        // linked up to the room above it.
        var graph = new Graph();
        var data = Data(graph, true, 3, new[] { new RectInt(0, 0, 24, 24), new RectInt(0, 60, 54, 24), new RectInt(60, 60, 24, 24), new RectInt(0, 30, 54, 24), new RectInt(60, 30, 24, 24), new RectInt(30, 0, 24, 24), new RectInt(60, 0, 24, 24) },
            new Pair<Vector2Int>[0], new Vector2Int[0]);
        var connections = graph.Add(new MapDataConnectionsSetter());
        graph.Connect(data, "MapData", connections, "MapData");
        var fill = graph.Add(new MapDataFillPointsOfInterest());
        graph.Connect(connections, "MapData", fill, "MapData");
        graph.SetValue(fill, "MapGenerationSettings", settings);
        graph.Output("MapData", fill, "MapData");
        var inversed = (MapData)Run(graph)["MapData"];
        Assert.Equal(new RectInt(30, 0, 24, 24), inversed.Rooms.Single(room => room.POB != null).Bounds);
        // Room 6 is the one at (60, 0) and room 4 is the one at (60, 30).
        Assert.Same(inversed.Rooms[4], inversed.Rooms[6].Exits.Single().ExitRoom);
    }

    [Fact]
    public void DrawingShowsTheOverviewOrTheVisitedSeenAndCurrentRooms()
    {
        MapData map = MapData(2);
        // Before any room is current, the overview draws a point of interest in yellow at the
        // room's centre and the room body in RoomColor.
        MapRoom poi = map.Rooms.First(room => room.InterestPoints.Count > 0);
        var graph = new Graph();
        var draw = graph.Add(new DrawRoomsInPoint());
        graph.SetValue(draw, "MapData", map);
        graph.SetValue(draw, "Current Room Color", RoomMapGraph.RoomColor);
        graph.SetValue(draw, "Visited Room Color", RoomMapGraph.VisitedColor);
        graph.SetValue(draw, "Not Visited Room Color", RoomMapGraph.NotVisitedColor);
        graph.SetValue(draw, "Exit Color", RoomMapGraph.ExitColor);
        graph.Output("Texture", draw, "Texture");

        var overview = (TextureData)Run(graph)["Texture"];
        Assert.True(Pixel(overview, poi.Bounds.center).IsEqualTo(Color.yellow));
        Assert.True(Pixel(overview, poi.Bounds.position + Vector2Int.one).IsEqualTo(RoomMapGraph.RoomColor));

        // Room 1 is current and its first exit's room is marked visited. seen is the first room
        // not linked to room 1, and unknown is another such room, which may not exist on a small
        // map.
        MapRoom current = map.Rooms[1];
        MapRoom visited = current.Exits[0].ExitRoom;
        MapRoom seen = map.Rooms.First(room => room != current && room != visited && current.Exits.All(e => e.ExitRoom != room));
        MapRoom unknown = map.Rooms.FirstOrDefault(room => room != seen && room != current && room != visited && current.Exits.All(e => e.ExitRoom != room));
        map.CurrentRoom = current;
        current.SetVisited();
        visited.SetVisited();
        seen.SetSeened();
        var view = (TextureData)Run(graph)["Texture"];

        // Each state gets its own colour, the current room's first exit is drawn at its enter
        // position, and a room that is neither seen nor visited stays fully transparent.
        Assert.True(Pixel(view, current.Bounds.position + Vector2Int.one).IsEqualTo(RoomMapGraph.RoomColor));
        Assert.True(Pixel(view, visited.Bounds.position + Vector2Int.one).IsEqualTo(RoomMapGraph.VisitedColor));
        Assert.True(Pixel(view, seen.Bounds.position + Vector2Int.one).IsEqualTo(RoomMapGraph.NotVisitedColor));
        Assert.True(Pixel(view, current.Exits[0].EnterPosition).IsEqualTo(RoomMapGraph.ExitColor));
        if (unknown != null)
        {
            Assert.Equal(0, Pixel(view, unknown.Bounds.position + Vector2Int.one).a);
        }
    }

    [Fact]
    public void ReverseRectanglesMirrorsWithinTheSetsExtent()
    {
        var graph = new Graph();
        var reverse = graph.Add(new ReverseRectangles());
        graph.SetValue(reverse, "IsInverseX", true);
        graph.SetValue(reverse, "IsInverseY", true);
        // With both axes inverted, the set spans x = 0..30 and y = 0..10. (0, 0, 10, 5) moves to x
        // = 30 - 0 - 10 = 20 and y = 10 - 0 - 5 = 5. (10, 0, 20, 10) moves to (0, 0).
        graph.SetValue(reverse, "Rectangles", new[] { new RectInt(0, 0, 10, 5), new RectInt(10, 0, 20, 10) });
        graph.Output("Rectangles", reverse, "Rectangles");

        Assert.Equal(new[] { new RectInt(20, 5, 10, 5), new RectInt(0, 0, 20, 10) }, (RectInt[])Run(graph)["Rectangles"]);
    }

    [Fact]
    public void TestGraphLinksTouchingLeaves()
    {
        var tree = new BspTree();
        // Leaves at (0, 0) and (30, 0) share the edge at x = 30 and become neighbours. The leaf at
        // (0, 60) touches neither, leaving a gap from y = 30 to y = 60, so it has no neighbours.
        tree.Set(new BspNode(), new RectInt(0, 0, 90, 90));
        new BspNode().Set(tree, tree.Root, new RectInt(0, 0, 30, 30));
        new BspNode().Set(tree, tree.Root, new RectInt(30, 0, 30, 30));
        new BspNode().Set(tree, tree.Root, new RectInt(0, 60, 30, 30));
        var graph = new Graph();
        var node = graph.Add(new TestGraphNode());
        graph.SetValue(node, "BSP Tree", tree);
        Run(graph);

        var vertices = node.MyGraph.Vertices;
        Assert.Equal(new[] { new Vector2Int(30, 0) }, vertices[0].Neighbors.Select(v => v.Position));
        Assert.Equal(new[] { new Vector2Int(0, 0) }, vertices[1].Neighbors.Select(v => v.Position));
        Assert.Empty(vertices[2].Neighbors);
    }
}

/*
 * These tests cover the level map. StartLevel reads the map runner graph's "Paths" output and the
 * tagged children of scene.map into scene.state.mapObjects, with the first node as the current
 * level. Other tests build MapObject or call gameWorlds.getLevel directly on a bare LevelScene,
 * drive the map camera through simulated input, redraw paths with the path drawer, or run a single
 * ConnectionCenterPointsNode through a Graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyveZo.DataStructures;
using SyveZo.ScriptGraph;
using UnityEngine;
using Xunit;

/// <summary>
/// The level map: built from the map graph's output, shown in the map view.
/// </summary>
public class MapTests : GameTest
{
    /// <summary>
    /// Shorthand for a node's exits as (level type, map location) pairs.
    /// </summary>
    private static List<Tuple<Level.LevelType, Vector2Int>> Exits(MapObject node) => node.exits;

    [Fact]
    public void MapIsBuiltFromTheGraphOutputAndTheTaggedNodes()
    {
        var scene = StartLevel();
        var map = scene.state.mapObjects;

        // The default map has five nodes: start, basic, hard, boss, and a shop reward node that
        // has level type None and no level.
        Assert.Equal(5, map.Count);
        Assert.Same(map[0], scene.state.currentLevel);
        Assert.Equal(new[] { Level.LevelType.Start, Level.LevelType.Basic, Level.LevelType.Hard, Level.LevelType.Boss, Level.LevelType.None }, map.Select(m => m.levelType));
        Assert.Equal(new[] { "Level_Start", "Level_Basic", "Level_Hard", "Level_Boss", null }, map.Select(m => m.level?.name));
        // The start node has two exits: a basic node up-left at (-2, 3) and a hard node up-right
        // at (2, 3).
        Assert.Equal(new[] { Tuple.Create(Level.LevelType.Basic, new Vector2Int(-2, 3)), Tuple.Create(Level.LevelType.Hard, new Vector2Int(2, 3)) }, Exits(map[0]));
        Assert.Equal(new[] { Tuple.Create(Level.LevelType.Basic, new Vector2Int(0, 6)) }, Exits(map[1]));
        // The boss node has no exits.
        Assert.Empty(Exits(map[3]));
        Assert.Equal(RewardType.Shop, map[4].rewardType);
        Assert.Contains(log, line => line.StartsWith("Game Map"));
        // With a single exit, both the true and the false argument return that exit.
        Assert.Equal(new Vector2Int(0, 6), map[1].GetNextLevelLocation(true));
        Assert.Equal(new Vector2Int(0, 6), map[1].GetNextLevelLocation(false));
    }

    [Fact]
    public void MapViewGrowsTheCurrentNodeShowsHoveredCoordinatesAndScrolls()
    {
        var scene = StartLevel();
        // The map camera is switched on so that hovering, scrolling and zooming act on the map
        // view.
        scene.mainCamera.enabled = false;
        scene.mapCamera.enabled = true;
        Engine.RunFrame();

        var nodes = Enumerable.Range(0, scene.map.transform.childCount).Select(i => scene.map.transform.GetChild(i)).ToList();
        // The current node is scaled to 6 on every axis, and every other node to (2, 2, 1).
        Assert.Equal(new Vector3(6, 6, 6), nodes[0].localScale);
        Assert.All(nodes.Skip(1), node => Assert.Equal(new Vector3(2, 2, 1), node.localScale));

        // Hovering node 2 puts its coordinates into the title, and moving the pointer to a screen
        // corner clears the title again.
        Input.mousePosition = scene.mapCamera.WorldToScreenPoint(nodes[2].position);
        Engine.RunFrame();
        Assert.Equal("(2, 3)", scene.mapTitle.text);
        Input.mousePosition = new Vector3(5, 5, 0);
        Engine.RunFrame();
        Assert.Equal("", scene.mapTitle.text);

        Transform camera = scene.mapCamera.transform;
        Input.SetKey(KeyCode.UpArrow, true);
        Frames(300);
        Input.SetKey(KeyCode.UpArrow, false);
        // Holding the up key for 300 frames leaves the camera near y = 90, and holding down for
        // 300 frames leaves it near y = 10.
        Assert.InRange(camera.localPosition.y, 90f, 90.6f);
        Input.SetKey(KeyCode.DownArrow, true);
        Frames(300);
        Input.SetKey(KeyCode.DownArrow, false);
        Assert.InRange(camera.localPosition.y, 9.4f, 10f);

        // The first Z press sets the field of view to 60, and a second press sets it to 30.
        Input.SetKey(KeyCode.Z, true);
        Engine.RunFrame();
        Input.SetKey(KeyCode.Z, false);
        Assert.Equal(60, scene.mapCamera.fieldOfView);
        Input.SetKey(KeyCode.Z, true);
        Engine.RunFrame();
        Assert.Equal(30, scene.mapCamera.fieldOfView);
    }

    [Fact]
    public void ExitsAreThePathsGoingUpFromEitherEndAndSidesPickThem()
    {
        var scene = new LevelScene();
        // Tags on these nodes choose a level type or, for RewardTrinket, a reward.
        GameObject Node(int x, int y, string tag) => new GameObject("Node") { tag = tag, transform = { position = new Vector3(x, y, 0) } };
        var node = Node(1, 1, "Basic");
        var children = new List<GameObject> { node, Node(3, 4, "Basic"), Node(-1, 4, "Hard"), Node(0, 0, "Basic") };
        // The paths touch the node from both ends. Their far ends at (3, 4) and (-1, 4) lie above
        // it and become exits, while (0, 0) lies below it and is left out.
        var paths = new[]
        {
            new Pair<Vector2Int>(new Vector2Int(3, 4), new Vector2Int(1, 1)),
            new Pair<Vector2Int>(new Vector2Int(1, 1), new Vector2Int(0, 0)),
            new Pair<Vector2Int>(new Vector2Int(1, 1), new Vector2Int(-1, 4))
        };
        var level = LevelScene.NewLevel("Basic", Level.LevelType.Basic, Level.LevelType.Hard, Level.LevelType.Basic);
        scene.gameWorlds.worlds[0].levels.Add(level);

        // The node's level must be the one added here: type Basic with portals Hard and Basic.
        var mapObject = new MapObject(node, paths, children, scene.gameWorlds, false, Level.LevelLocation.First);

        Assert.Equal(new[] { Tuple.Create(Level.LevelType.Basic, new Vector2Int(3, 4)), Tuple.Create(Level.LevelType.Hard, new Vector2Int(-1, 4)) }, mapObject.exits);
        Assert.Same(level, mapObject.level);
        // The true argument picks (-1, 4) and the false argument picks (3, 4).
        Assert.Equal(new Vector2Int(-1, 4), mapObject.GetNextLevelLocation(true));
        Assert.Equal(new Vector2Int(3, 4), mapObject.GetNextLevelLocation(false));

        // A reward tag gives a reward type instead of a level, so the level type is None and level
        // is null.
        var reward = new MapObject(Node(7, 7, "RewardTrinket"), paths, children, scene.gameWorlds, false, Level.LevelLocation.First);
        Assert.Equal(RewardType.Trinket, reward.rewardType);
        Assert.Equal(Level.LevelType.None, reward.levelType);
        Assert.Null(reward.level);
    }

    [Fact]
    public void LevelIsChosenByTypeLocationAndPortals()
    {
        var scene = new LevelScene();
        // Each level is named after its type.
        Level Make(Level.LevelType type, Level.LevelLocation location, Level.LevelType one, Level.LevelType two) => LevelScene.NewLevel(type.ToString(), type, one, two, location);
        var fits = Make(Level.LevelType.Hard, Level.LevelLocation.Second, Level.LevelType.Basic, Level.LevelType.Hard);
        var alsoFits = Make(Level.LevelType.Hard, Level.LevelLocation.Any, Level.LevelType.Basic, Level.LevelType.Hard);
        var world = scene.gameWorlds.worlds[0];
        world.levels.AddRange(new[]
        {
            fits, alsoFits,
            Make(Level.LevelType.Hard, Level.LevelLocation.First, Level.LevelType.Basic, Level.LevelType.Hard),
            Make(Level.LevelType.Hard, Level.LevelLocation.Second, Level.LevelType.Hard, Level.LevelType.Basic),
            Make(Level.LevelType.Basic, Level.LevelLocation.Second, Level.LevelType.Basic, Level.LevelType.Hard)
        });
        // Exits: Hard at x = 3 and Basic at x = 1.
        var exits = new List<Tuple<Level.LevelType, Vector2Int>> { Tuple.Create(Level.LevelType.Hard, new Vector2Int(3, 1)), Tuple.Create(Level.LevelType.Basic, new Vector2Int(1, 1)) };

        // Forty random draws, reduced to the distinct results. Only the two Hard levels with
        // location Second or Any and portals Basic then Hard ever appear. The candidates with
        // location First, with the portals reversed, or with type Basic are never chosen.
        var chosen = Enumerable.Range(0, 40).Select(i => scene.gameWorlds.getLevel(Level.LevelType.Hard, exits, Level.LevelLocation.Second)).Distinct().ToList();

        // Both lists are ordered by hash code so they compare as sets.
        Assert.Equal(new[] { alsoFits, fits }.OrderBy(l => l.GetHashCode()), chosen.OrderBy(l => l.GetHashCode()));
        // Start and Boss resolve to the fixed start and boss levels whatever the exits are.
        Assert.Equal("Level_Start", scene.gameWorlds.getLevel(Level.LevelType.Start, exits, Level.LevelLocation.Second).name);
        Assert.Equal("Level_Boss", scene.gameWorlds.getLevel(Level.LevelType.Boss, exits, Level.LevelLocation.Second).name);
        // With no exits and no fitting Basic level for location First, the result is null.
        Assert.Null(scene.gameWorlds.getLevel(Level.LevelType.Basic, new List<Tuple<Level.LevelType, Vector2Int>>(), Level.LevelLocation.First));
    }

    [Fact]
    public void NodesAfterTheFirst33AreInTheSecondLocation()
    {
        var scene = StartLevel(s =>
        {
            foreach (Transform child in s.map.transform)
            {
                // Unity's Destroy takes effect only at the end of the frame, so detaching first
                // keeps the old nodes out of the map's children right away.
                child.SetParent(null);
                UnityEngine.Object.Destroy(child.gameObject);
            }
            var paths = new List<Pair<Vector2Int>>();
            // This builds 36 nodes stacked at x = 0, y = 0..35, chained by paths from (0, i) to
            // (0, i + 1). The last node is tagged Boss.
            for (int i = 0; i < 36; i++)
            {
                var node = UnityEngine.Object.Instantiate(s.mapNodePrefab, s.map.transform);
                node.transform.localPosition = new Vector3(0, i, 0);
                node.tag = i == 35 ? "Boss" : "Basic";
                node.GetComponent<MapLevel>().Set("title", s.mapTitle);
                paths.Add(new Pair<Vector2Int>(new Vector2Int(0, i), new Vector2Int(0, i + 1)));
            }
            s.mapRunner.graph = new Graph();
            s.mapRunner.graph.Output("Paths", paths.ToArray());
            // One Basic level is added per location, named after it. The default Level_Basic is
            // removed, so each node's level name shows which location it was given.
            foreach (var location in new[] { Level.LevelLocation.First, Level.LevelLocation.Second })
            {
                s.gameWorlds.worlds[0].levels.Add(LevelScene.NewLevel(location.ToString(), Level.LevelType.Basic, Level.LevelType.Basic, Level.LevelType.None, location));
            }
            s.gameWorlds.worlds[0].levels.RemoveAll(l => l.name == "Level_Basic");
        });

        var map = scene.state.mapObjects;
        Assert.Equal(36, map.Count);
        // Nodes 1 to 32 get the First level and nodes 33 and 34 get the Second one. Node 0 is the
        // start and node 35 is the boss.
        Assert.All(map.Skip(1).Take(32), m => Assert.Equal("First", m.level.name));
        Assert.All(map.Skip(33).Take(2), m => Assert.Equal("Second", m.level.name));
    }

    [Fact]
    public void PathDrawerRedrawsOneLinePerPathOnEachRun()
    {
        var scene = StartLevel();
        // Running the graph again and waiting two frames makes the drawer rebuild its lines; their
        // count must equal the number of map paths, not grow.
        scene.mapRunner.RunAsync();
        Frames(2);

        var lines = scene.pathDrawer.transform.Cast<Transform>().Select(t => t.GetComponent<LineRenderer>()).ToList();
        Assert.Equal(LevelScene.MapPaths.Length, lines.Count);
        // The fourth line runs from the hard node at (2, 3) to (0, 6).
        Assert.Equal(new Vector3(2, 3, 0), lines[3].GetPosition(0));
        Assert.Equal(new Vector3(0, 6, 0), lines[3].GetPosition(1));
    }

    [Fact]
    public void ConnectionCenterPointsAreTheTruncatedMidpoints()
    {
        var graph = new Graph();
        var node = graph.Add(new ConnectionCenterPointsNode());
        // Midpoints are truncated toward zero. (0, 0)-(-3, 3) gives (-1.5, 1.5), which becomes
        // (-1, 1). (2, 3)-(4, 6) gives (3, 4.5), which becomes (3, 4). A pair with identical ends
        // gives that point.
        graph.SetValue(node, "Connections", new[] { new Pair<Vector2Int>(new Vector2Int(0, 0), new Vector2Int(-3, 3)), new Pair<Vector2Int>(new Vector2Int(2, 3), new Vector2Int(4, 6)), new Pair<Vector2Int>(new Vector2Int(1, 2), new Vector2Int(1, 2)) });
        graph.Output("Centers", node, "Center Points");
        var result = Run(graph);

        Assert.Equal(new[] { new Vector2Int(-1, 1), new Vector2Int(3, 4), new Vector2Int(1, 2) }, (Vector2Int[])result["Centers"]);
    }
}

/*
 * Makes the game's assets once and builds each level scene from them. The constructor makes
 * prefabs, six cards and a GameWorlds holding one four-level world. Build clears the block map and
 * makes a fresh scene, finishing with the GameManager so every field it reads is filled before its
 * Start runs. Program calls Build again on each scene load. MapNodes, MapTags and MapPaths belong
 * together by index and position.
 */
using System.Collections.Generic;
using CardGame;
using SyveZo.DataStructures;
using SyveZo.ScriptGraph;
using TMPro;
using UnityEngine;

/// <summary>
/// What the editor's assets and a level's scene hold: prefabs, cards, the worlds and their levels,
/// then the level itself (board, player, hand, world collider, map) built anew for each scene load.
/// </summary>
public class LevelScene
{
    // The reward node has no path: it stands on the centre point of the path Hard -> Boss.
    public static readonly Vector2Int[] MapNodes = { new Vector2Int(0, 0), new Vector2Int(-2, 3), new Vector2Int(2, 3), new Vector2Int(0, 6), new Vector2Int(1, 4) };
    /// <summary>
    /// Paired with MapNodes by index: (0,0) and (-2,3) are Basic, (2,3) Hard, (0,6) Boss and (1,4)
    /// RewardShop. BuildMap tags each node from this array, so both arrays need the same length and
    /// order.
    /// </summary>
    public static readonly string[] MapTags = { "Basic", "Basic", "Hard", "Boss", "RewardShop" };
    /// <summary>
    /// The start (0,0) links to (-2,3) and (2,3), and each of those links on to the Boss at (0,6).
    /// BuildMap gives these both as the graph's Connections value and as its Paths output.
    /// </summary>
    public static readonly Pair<Vector2Int>[] MapPaths =
    {
        new Pair<Vector2Int>(MapNodes[0], MapNodes[1]), new Pair<Vector2Int>(MapNodes[0], MapNodes[2]),
        new Pair<Vector2Int>(MapNodes[1], MapNodes[3]), new Pair<Vector2Int>(MapNodes[2], MapNodes[3])
    };

    // Assets
    public GameObject blockPrefab, wallPrefab, portalPrefab, respawnBlockPrefab, placeHolderPrefab, cardPrefab, lineRendererPrefab, mapNodePrefab;
    public GameObject activeMarker, invalidMarker, arrowMarker;
    public Card step, turn, leap, climber, brace, freeCard;
    public GameWorlds gameWorlds;
    public List<Card> startingCards;

    // The scene
    public GameStateManager state;
    public GameManager gameManager;
    public PlayerGuide guide;
    public HandManager hand;
    public WorldCollider worldCollider;
    public GameObject player, controller, map, rewardScreen;
    public Camera mainCamera, mapCamera;
    public ScriptGraphRunner mapRunner;
    public PathDrawer pathDrawer;
    public TextMeshProUGUI mapTitle;
    /// <summary>
    /// Keyed by each block's whole-number position; Build clears it so that after a rebuild it
    /// holds only the new scene's blocks.
    /// </summary>
    public Dictionary<Vector3, GameObject> blocks = new Dictionary<Vector3, GameObject>();

    public LevelScene()
    {
        blockPrefab = Block("Block", 1, "Untagged");
        wallPrefab = Block("Wall", 3, "Untagged");
        portalPrefab = Block("Portal", 3, "ExitPortal");
        respawnBlockPrefab = Block("RespawnBlock", 1, "Untagged");
        // Each respawn block carries a Respawn-tagged child at y 1, the top of its 1-high box.
        Child("Respawn", respawnBlockPrefab.transform, new Vector3(0, 1, 0)).tag = "Respawn";
        placeHolderPrefab = Block("PlaceHolderCube", 1, "Untagged");
        activeMarker = Marker("ActiveMarker");
        invalidMarker = Marker("InvalidMarker");
        arrowMarker = Marker("ArrowMarker");

        // CardDisplay takes the clicks; CardMovePathDraw draws inside a 1.6 by 1.6 clickable
        // PathArea, with PlaceMarker nested under PathSizer.
        cardPrefab = GameObject.CreatePrefab("Card");
        cardPrefab.AddComponent<CardDisplay>();
        var pathDraw = cardPrefab.AddComponent<CardMovePathDraw>();
        pathDraw.pathArea = Child("PathArea", cardPrefab.transform, Vector3.zero);
        pathDraw.pathArea.AddComponent<BoxCollider>().size = new Vector3(1.6f, 1.6f, 1f);
        pathDraw.pathSizer = Child("PathSizer", cardPrefab.transform, Vector3.zero);
        pathDraw.placeMarker = Child("PlaceMarker", pathDraw.pathSizer.transform, Vector3.zero);
        pathDraw.playerMarker = GameObject.CreatePrefab("PlayerMarker");
        pathDraw.pathMarker = GameObject.CreatePrefab("PathMarker");
        Child("Inside", pathDraw.pathMarker.transform, Vector3.zero).AddComponent<MeshRenderer>();
        Child("P1", pathDraw.pathMarker.transform, new Vector3(0, -0.1f, 0));
        Child("P2", pathDraw.pathMarker.transform, new Vector3(0, 0.1f, 0));

        lineRendererPrefab = GameObject.CreatePrefab("Line");
        lineRendererPrefab.AddComponent<LineRenderer>();
        mapNodePrefab = GameObject.CreatePrefab("MapNode");
        mapNodePrefab.AddComponent<BoxCollider>();
        mapNodePrefab.AddComponent<MapLevel>();

        var blue = new Material(Shader.Find("Standard")) { name = "Blue", color = Color.blue };
        // The flags are jump, sturdy and climb, followed by the steps: Leap jumps three Up,
        // Climber climbs two Up, and Brace is sturdy over three Up.
        step = NewCard("Step", blue, false, false, false, Direction.Up, Direction.Up);
        turn = NewCard("Turn", blue, false, false, false, Direction.Up, Direction.Right);
        leap = NewCard("Leap", blue, true, false, false, Direction.Up, Direction.Up, Direction.Up);
        climber = NewCard("Climber", blue, false, false, true, Direction.Up, Direction.Up);
        brace = NewCard("Brace", blue, false, true, false, Direction.Up, Direction.Up, Direction.Up);
        freeCard = NewCard("Free Step", blue, false, false, false, Direction.Up);
        // Program waits until the hand holds exactly this many cards.
        startingCards = new List<Card> { step, turn, leap };

        // The two types after each level's own type fill portalOne and portalTwo: Basic and Hard
        // each have one Basic portal, while Start and Boss have none.
        var world = ScriptableObject.CreateInstance<World>();
        world.levels.Add(NewLevel("Level_Start", Level.LevelType.Start, Level.LevelType.None, Level.LevelType.None));
        world.levels.Add(NewLevel("Level_Basic", Level.LevelType.Basic, Level.LevelType.Basic, Level.LevelType.None));
        world.levels.Add(NewLevel("Level_Hard", Level.LevelType.Hard, Level.LevelType.Basic, Level.LevelType.None));
        world.levels.Add(NewLevel("Level_Boss", Level.LevelType.Boss, Level.LevelType.None, Level.LevelType.None));
        gameWorlds = ScriptableObject.CreateInstance<GameWorlds>();
        gameWorlds.worlds.Add(world);
    }

    /// <summary>
    /// A level: a 5 by 7 board of blocks (x -2..2, z 0..6) with the spawn at (0, 1), respawn blocks
    /// at (0, 3) and (0, 5), and the exit portals beyond it at (-1, 7) and (1, 7).
    /// </summary>
    public void Build()
    {
        blocks.Clear();
        // Adding the component runs its Awake. The first GameStateManager is kept across loads,
        // and on a rebuild this new one destroys its own object, so state stays the kept instance
        // with the same seed and map.
        new GameObject("GameStateManager").AddComponent<GameStateManager>();
        state = GameStateManager.instance;

        var audio = new GameObject("AudioManager");
        // One-sample clips named Turn, Forward and Backward, the names PlaySFX looks up.
        var clips = new List<AudioClip> { AudioClip.Create("Turn", 1, 1, 44100, false), AudioClip.Create("Forward", 1, 1, 44100, false), AudioClip.Create("Backward", 1, 1, 44100, false) };
        audio.AddComponent<AudioManager>().Set("sfxSource", audio.AddComponent<AudioSource>()).Set("sfxClips", clips);

        mainCamera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        mainCamera.transform.position = new Vector3(0, 4, -3);
        mainCamera.fieldOfView = 90;

        // 5 columns by 7 rows gives 35 blocks at y 0; only (0,3) and (0,5) are respawn blocks.
        for (int x = -2; x <= 2; x++)
        {
            for (int z = 0; z <= 6; z++)
            {
                PlaceBlock(x == 0 && (z == 3 || z == 5) ? respawnBlockPrefab : blockPrefab, x, 0, z);
            }
        }
        // Marks the block under the player's start at (0,1,1) as the spawn.
        blocks[new Vector3(0, 0, 1)].GetComponent<Cube>().isSpawn = true;
        // The portals stand one row past the board, and their names tell left from right.
        PlaceBlock(portalPrefab, -1, 0, 7).name = "PortalExitLeft";
        PlaceBlock(portalPrefab, 1, 0, 7).name = "PortalExitRight";

        // The player and the controller start at y 1, the top of the spawn block, and the guide
        // starts one unit higher.
        player = new GameObject("Player") { layer = 9 };
        player.transform.position = new Vector3(0, 1, 1);
        // PlayerGuide.playerMesh is read as child 0, so PlayerMesh must stay the first child.
        Child("PlayerMesh", player.transform, Vector3.zero).AddComponent<Animator>();
        controller = new GameObject("MovementController") { layer = 10 };
        controller.transform.position = new Vector3(0, 1, 1);
        // The mesh goes on before the MeshCollider, which takes the filter's mesh when it is
        // added.
        controller.AddComponent<MeshFilter>().mesh = ControllerMesh();
        controller.AddComponent<MeshCollider>();

        var guideObject = new GameObject("PlayerGuide");
        guideObject.transform.position = new Vector3(0, 2, 1);
        guide = guideObject.AddComponent<PlayerGuide>();
        guide.player = player;
        guide.playerMesh = player.transform.GetChild(0).gameObject;
        guide.movementController = controller;
        guide.activeBlockPathObject = activeMarker;
        guide.invaildBlockPathObject = invalidMarker;
        guide.ArrowBlockPathObject = arrowMarker;
        guide.PlaceHolderCube = placeHolderPrefab;
        guide.movementSpeed = 5f;

        // Its transform spans 10 by 4 by 1, centred 2 units before row z 0. Mask 1 keeps only
        // layer 0, where the blocks are, and ExitPortal is given as an excluded tag.
        worldCollider = new GameObject("WorldCollider").AddComponent<WorldCollider>();
        worldCollider.transform.position = new Vector3(0, 1, -2);
        worldCollider.transform.localScale = new Vector3(10, 4, 1);
        worldCollider.m_LayerMask = 1;
        worldCollider.excludedTags = new[] { "ExitPortal" };

        var canvas = new GameObject("Canvas");
        canvas.transform.position = new Vector3(10000, 0, 0);
        var handObject = Child("Hand", canvas.transform, new Vector3(0, -300, 0));
        hand = handObject.AddComponent<HandManager>();
        // The draw point (600,-500) comes first, then the next-card point (0,-300), which is the
        // hand's own spot. The discard point is at (-600,-500) and the free card slot at
        // (700,-300), all relative to the canvas.
        hand.Set("cardPrefab", cardPrefab).Set("cardMovementSpeed", 2000f).Set("FreeCard", freeCard)
            .Set("cardMovePoints", new List<Transform> { Child("DrawPoint", canvas.transform, new Vector3(600, -500, 0)).transform, Child("NextCardPoint", canvas.transform, new Vector3(0, -300, 0)).transform })
            .Set("discardPointsForCard", new List<Transform> { Child("DiscardPoint", canvas.transform, new Vector3(-600, -500, 0)).transform })
            .Set("freeCardPos", Child("FreeCardSlot", canvas.transform, new Vector3(700, -300, 0)).transform);
        rewardScreen = Child("RewardScreen", canvas.transform, Vector3.zero);
        rewardScreen.AddComponent<Reward>();
        rewardScreen.SetActive(false);

        // Must come before the GameManager, because it creates mapCamera, which the manager is
        // given.
        BuildMap();

        // Its Start runs later, hands the guide this manager and the main camera, and draws
        // startingCards, so every field is set here first.
        gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        gameManager.playerGuide = guide;
        gameManager.hand = handObject;
        gameManager.worldCollider = worldCollider.gameObject;
        gameManager.mainCamera = mainCamera;
        gameManager.mapCamera = mapCamera;
        gameManager.rewardScreen = rewardScreen;
        gameManager.startingCards = startingCards;
        hand.gameManager = gameManager;
        guide.gameManager = gameManager;
    }

    /// <summary>
    /// The map view at z 500: the map graph (its connections given as a value, as the editor's value
    /// node gives them), the tagged map nodes, the path lines and the map camera, disabled.
    /// </summary>
    private void BuildMap()
    {
        // A single ConnectionCenterPointsNode is fed MapPaths; its Center Points output is read
        // when a runner processes the graph.
        var graph = new Graph();
        var centers = graph.Add(new ConnectionCenterPointsNode());
        graph.SetValue(centers, "Connections", MapPaths);
        graph.Output("Paths", MapPaths);
        graph.Output("Center Points", centers, "Center Points");
        mapRunner = new GameObject("MapGraphRunner").AddComponent<ScriptGraphRunner>();
        mapRunner.graph = graph;
        new GameObject("GameMap").AddComponent<GameMap>().Set("mapGraphRunner", mapRunner.gameObject);

        mapTitle = new GameObject("MapTitle").AddComponent<TextMeshProUGUI>();
        map = new GameObject("Map");
        map.transform.position = new Vector3(0, 0, 500);
        for (int i = 0; i < MapNodes.Length; i++)
        {
            var node = Object.Instantiate(mapNodePrefab, map.transform);
            // A node's x and y become local x and y, so the Boss at (0,6) ends up at world
            // (0,6,500).
            node.transform.localPosition = new Vector3(MapNodes[i].x, MapNodes[i].y, 0);
            node.tag = MapTags[i];
            node.GetComponent<MapLevel>().Set("title", mapTitle);
        }
        map.AddComponent<GetMapOutputParameters>().Set("scriptGraphRunner", mapRunner).Set("gameWorlds", gameWorlds);
        map.AddComponent<MapAnimations>();

        var lines = new GameObject("PathLines");
        lines.transform.position = new Vector3(0, 0, 500);
        pathDrawer = lines.AddComponent<PathDrawer>().Set("runner", mapRunner).Set("lineRendererPrefab", lineRendererPrefab.GetComponent<LineRenderer>());

        // Also tagged MainCamera and placed 15 up and 20 before the map. It is disabled so the
        // main camera shows, and isMapCameraVisible reports this flag.
        mapCamera = new GameObject("Map Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        mapCamera.transform.position = new Vector3(0, 15, 480);
        mapCamera.fieldOfView = 90;
        mapCamera.gameObject.AddComponent<ScrollMapCamera>().Set("mapCamera", mapCamera);
        mapCamera.enabled = false;
    }

    /// <summary>
    /// Placing twice on one spot replaces the dictionary entry, but the first object stays in the
    /// scene.
    /// </summary>
    public GameObject PlaceBlock(GameObject prefab, int x, int y, int z)
    {
        var block = Object.Instantiate(prefab, new Vector3(x, y, z), Quaternion.identity);
        blocks[new Vector3(x, y, z)] = block;
        return block;
    }

    /// <summary>
    /// The screen point over the movement controller at the given offset from its centre.
    /// </summary>
    public Vector3 ControllerPoint(float x, float z)
    {
        // The offset moves along world x and z only. With the controller at (0,1,1),
        // ControllerPoint(0.2, -0.5) projects the world point (0.2,1,0.5).
        return mainCamera.WorldToScreenPoint(controller.transform.position + new Vector3(x, 0, z));
    }

    /// <summary>
    /// A flat placeholder for the controller's mesh: the corners the guide reads (0 right, 10 bottom,
    /// 60 left, 110 top) around the middle vertex 120, and the four triangles from the middle, one a
    /// screen side.
    /// </summary>
    private static Mesh ControllerMesh()
    {
        // Unlisted slots stay zero, like the middle vertex. The corners form a 2 by 2 square at y
        // 0. The point (0.2, -0.5) falls in triangle 120, 10, 0 on the z -1 side, being 0.5 from
        // that edge and 0.8 from x 1.
        var vertices = new Vector3[121];
        vertices[0] = new Vector3(1, 0, -1);
        vertices[10] = new Vector3(-1, 0, -1);
        vertices[60] = new Vector3(-1, 0, 1);
        vertices[110] = new Vector3(1, 0, 1);
        vertices[120] = Vector3.zero;
        return new Mesh { vertices = vertices, triangles = new[] { 120, 0, 110, 120, 110, 60, 120, 60, 10, 120, 10, 0 } };
    }

    /// <summary>
    /// The box runs from y 0 up to the height, so blocks fill 0..1 and walls and portals fill 0..3.
    /// Crumble stays disabled until Cube.CrumbleCube enables it, and gravity is off.
    /// </summary>
    private static GameObject Block(string name, float height, string tag)
    {
        var block = GameObject.CreatePrefab(name);
        block.tag = tag;
        var box = block.AddComponent<BoxCollider>();
        box.center = new Vector3(0, height / 2, 0);
        box.size = new Vector3(1, height, 1);
        block.AddComponent<MeshRenderer>();
        block.AddComponent<Cube>();
        block.AddComponent<Crumble>().enabled = false;
        block.AddComponent<Rigidbody>().useGravity = false;
        return block;
    }

    private static GameObject Marker(string name)
    {
        var marker = GameObject.CreatePrefab(name);
        marker.layer = 10;
        marker.AddComponent<MeshRenderer>();
        return marker;
    }

    private static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>
    /// Appends the steps, in the order given, to the card's directions list.
    /// </summary>
    public static Card NewCard(string name, Material material, bool jump, bool sturdy, bool climb, params Direction[] directions)
    {
        var card = ScriptableObject.CreateInstance<Card>();
        card.name = name;
        card.directions.AddRange(directions);
        card.jump = jump;
        card.sturdy = sturdy;
        card.climb = climb;
        card.pathMaterial = material;
        return card;
    }

    /// <summary>
    /// Location defaults to Any, which World.getLevel accepts for every requested location.
    /// </summary>
    public static Level NewLevel(string name, Level.LevelType type, Level.LevelType portalOne, Level.LevelType portalTwo, Level.LevelLocation location = Level.LevelLocation.Any)
    {
        var level = ScriptableObject.CreateInstance<Level>();
        level.name = name;
        level.type = type;
        level.location = location;
        level.portalOne = portalOne;
        level.portalTwo = portalTwo;
        return level;
    }
}

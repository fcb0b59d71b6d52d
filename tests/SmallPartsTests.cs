/*
 * Tests small game components in isolation: game-event listeners, drag and drop between drop
 * areas, the skybox changer and rotator, the Y-axis rotator, camera depth mode, TreeNode and
 * PointConnections. Each test builds its objects directly, drives them through their public
 * handlers or through frames run by the GameTest base class, and then asserts the visible outcome.
 * The two drag tests share the Item and Names helpers. Item builds draggable children at chosen x
 * positions, and Names reads the resulting sibling order back as a comma-separated string.
 */
using System.Collections.Generic;
using System.Linq;
using SyveZo.DataStructures;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Game events, drag and drop, the skybox, the rotator, camera depth, TreeNode and PointConnections.
/// </summary>
public class SmallPartsTests : GameTest
{
    [Fact]
    public void GameEventReachesEnabledListenersLastRegisteredFirst()
    {
        // Three listeners share one event. The expected order "third", "second", "first" shows the
        // event calls the most recently registered listener first.
        var gameEvent = ScriptableObject.CreateInstance<GameEvent>();
        var heard = new List<string>();
        var listeners = new List<GameEventListener>();
        foreach (var name in new[] { "first", "second", "third" })
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var listener = go.AddComponent<GameEventListener>();
            listener.gameEvent = gameEvent;
            listener.response.AddListener(() => heard.Add(name));
            go.SetActive(true);
            listeners.Add(listener);
        }
        // The second listener gets an extra response that deactivates its own object. On the first
        // raise "second" is still heard, but on the second raise it is no longer reached, leaving
        // "third", "first".
        listeners[1].response.AddListener(() => listeners[1].gameObject.SetActive(false));

        gameEvent.OnEventRaised();
        Assert.Equal(new[] { "third", "second", "first" }, heard);

        heard.Clear();
        gameEvent.OnEventRaised();
        Assert.Equal(new[] { "third", "first" }, heard);
    }

    /// <summary>
    /// Builds one draggable child at world x. The CanvasGroup is what the drag toggles: the test
    /// expects blocksRaycasts to be false during a drag and true again afterwards.
    /// </summary>
    private static GameObject Item(string name, Transform parent, float x)
    {
        var item = new GameObject(name);
        item.transform.SetParent(parent);
        item.transform.position = new Vector3(x, 0, 0);
        item.AddComponent<LayoutElement>().preferredWidth = 100;
        item.AddComponent<CanvasGroup>();
        item.AddComponent<Draggable>();
        return item;
    }

    /// <summary>
    /// Enumerating a Transform yields its direct children in sibling order, so the string reflects
    /// the order the drag left behind.
    /// </summary>
    private static string Names(Transform parent) => string.Join(",", parent.Cast<Transform>().Select(t => t.name));

    [Fact]
    public void DraggingReordersByPointerXAndDroppingMovesToAnotherArea()
    {
        var canvas = new GameObject("Canvas").transform;
        var layout = new GameObject("Layout").AddComponent<DropArea>();
        layout.transform.SetParent(canvas);
        var other = new GameObject("Other").AddComponent<DropArea>();
        other.transform.SetParent(canvas);
        Item("A", layout.transform, 0);
        var b = Item("B", layout.transform, 100).GetComponent<Draggable>();
        var c = Item("C", layout.transform, 200).GetComponent<Draggable>();

        // B starts at x 100 and the pointer ends at 250, past C at 200, so B is expected to end
        // last, giving A,C,B.
        var drag = new PointerEventData(null) { pointerDrag = b.gameObject, position = new Vector2(250, 0) };
        b.OnBeginDrag(drag);
        Assert.False(b.GetComponent<CanvasGroup>().blocksRaycasts);
        b.OnDrag(drag);
        b.OnEndDrag(drag);
        Engine.RunFrame();

        Assert.Equal("A,C,B", Names(layout.transform));
        // The canvas still lists only the two areas after the drop, so the dragged item has not
        // been left under the canvas.
        Assert.Equal("Layout,Other", Names(canvas));
        Assert.True(b.GetComponent<CanvasGroup>().blocksRaycasts);

        // A pointer at -50 lies left of every item, so C moves to the front, giving C,A,B.
        drag = new PointerEventData(null) { pointerDrag = c.gameObject, position = new Vector2(-50, 0) };
        c.OnBeginDrag(drag);
        c.OnDrag(drag);
        c.OnEndDrag(drag);
        Engine.RunFrame();
        Assert.Equal("C,A,B", Names(layout.transform));

        // Pointer x 150 puts C between A and B again.
        drag.position = new Vector2(150, 0);
        c.OnBeginDrag(drag);
        c.OnDrag(drag);
        c.OnEndDrag(drag);
        Engine.RunFrame();
        Assert.Equal("A,C,B", Names(layout.transform));

        c.OnBeginDrag(drag);
        // Entering Other and dropping onto it moves C out of Layout into Other, and c.lastParent
        // then records Other as C's parent.
        other.OnPointerEnter(drag);
        c.OnDrag(drag);
        other.OnDrop(drag);
        c.OnEndDrag(drag);
        Engine.RunFrame();

        Assert.Equal("A,B", Names(layout.transform));
        Assert.Equal("C", Names(other.transform));
        Assert.Same(other.transform, c.lastParent);
        Assert.Equal("Layout,Other", Names(canvas));
    }

    [Fact]
    public void DraggingIntoASecondAreaPlacesTheItemByPointerX()
    {
        var canvas = new GameObject("Canvas").transform;
        var deck = new GameObject("Deck").AddComponent<DropArea>();
        deck.transform.SetParent(canvas);
        var trash = new GameObject("Trash").AddComponent<DropArea>();
        trash.transform.SetParent(canvas);
        var fire = Item("Fire", deck.transform, 0).GetComponent<Draggable>();
        Item("Ice", deck.transform, 100);
        var bolt = Item("Bolt", deck.transform, 200).GetComponent<Draggable>();
        Item("Heal", deck.transform, 300);
        Item("Old1", trash.transform, 500);
        Item("Old2", trash.transform, 600);

        // Fire at x 550 falls between Old1 at 500 and Old2 at 600. Bolt at 700 lies past Old2, so
        // the trash ends as Old1,Fire,Old2,Bolt.
        foreach (var (item, x) in new[] { (fire, 550f), (bolt, 700f) })
        {
            var drag = new PointerEventData(null) { pointerDrag = item.gameObject, position = new Vector2(x, 0) };
            item.OnBeginDrag(drag);
            trash.OnPointerEnter(drag);
            item.OnDrag(drag);
            trash.OnDrop(drag);
            item.OnEndDrag(drag);
            Engine.RunFrame();
        }

        Assert.Equal("Ice,Heal", Names(deck.transform));
        Assert.Equal("Old1,Fire,Old2,Bolt", Names(trash.transform));
    }

    [Fact]
    public void SkyboxIsPickedByTheDropdownAndTurnsWithTime()
    {
        var skyboxes = new[] { new Material(Shader.Find("Skybox")), new Material(Shader.Find("Skybox")) };
        var go = new GameObject("Skybox");
        // The dropdown on the same object has value 1, so ChangeSkybox picks skyboxes[1].
        go.AddComponent<Dropdown>().value = 1;
        var changer = go.AddComponent<SkyboxChanger>();
        changer.Skyboxes = skyboxes;
        // The rotation is set to 40 first so the assert at 145 can show that changing skybox
        // resets _Rotation to 0.
        skyboxes[1].SetFloat("_Rotation", 40);
        changer.ChangeSkybox();
        Assert.Same(skyboxes[1], RenderSettings.skybox);
        Assert.Equal(0, skyboxes[1].GetFloat("_Rotation"));

        var rotator = go.AddComponent<SkyboxRotator>();
        Frames(50);
        // With default settings the rotation tracks -Time.time, one degree per second of game
        // time. After the direction toggle it tracks +Time.time, and after ToggleSkyboxRotation it
        // stops changing.
        Assert.Equal(-Time.time, skyboxes[1].GetFloat("_Rotation"), 4);
        rotator.ToggleSkyboxRotationDirection();
        Engine.RunFrame();
        Assert.Equal(Time.time, skyboxes[1].GetFloat("_Rotation"), 4);
        rotator.ToggleSkyboxRotation();
        float stopped = skyboxes[1].GetFloat("_Rotation");
        Frames(10);
        Assert.Equal(stopped, skyboxes[1].GetFloat("_Rotation"));
    }

    [Fact]
    public void RotatorSpinsItsSpeedInDegreesASecondAboutY()
    {
        var rotator = new GameObject("Spinner").AddComponent<Rotator>();
        Frames(50);
        // After 50 frames the Y angle reads 50 degrees while X stays 0, so only the Y axis turns.
        Assert.Equal(50, rotator.transform.eulerAngles.y, 2);
        Assert.Equal(0, rotator.transform.eulerAngles.x, 2);
    }

    [Fact]
    public void CameraDepthIsRaisedFromNoneOnly()
    {
        // The test adds no Camera to Plain, yet one is read back at 177, so adding the component
        // gives the object a camera.
        var plain = new GameObject("Plain").AddComponent<EnableCameraDepthInForward>();
        var normals = new GameObject("Normals").AddComponent<Camera>();
        normals.depthTextureMode = DepthTextureMode.DepthNormals;
        normals.gameObject.AddComponent<EnableCameraDepthInForward>();
        Engine.RunFrame();

        Assert.Equal(DepthTextureMode.Depth, plain.GetComponent<Camera>().depthTextureMode);
        // A camera already set to DepthNormals is left as it is; only a mode of None is raised to
        // Depth.
        Assert.Equal(DepthTextureMode.DepthNormals, normals.depthTextureMode);
    }

    [Fact]
    public void TreeNodeHoldsItsValueAndChildren()
    {
        var root = new TreeNode<Vector2Int>(new Vector2Int(0, 0));
        var child = new TreeNode<Vector2Int>(new Vector2Int(1, 2)) { connection = TreeNode<Vector2Int>.ConnectionType.Shop };
        root.AddChild(child);

        Assert.Equal(new Vector2Int(0, 0), root.Value);
        Assert.Same(child, root.Children.Single());
        // A leaf's Children is an empty collection, not null.
        Assert.Empty(child.Children);
    }

    [Fact]
    public void ConnectionsSplitIntoOutgoingWhenTheOtherEndIsHigher()
    {
        var point = new Vector2Int(2, 2);
        // The point sits in the second slot of up, so the direction is judged by the other end
        // wherever it appears. (3,5) has y 5, above 2, so the pair counts as outgoing.
        var up = new Pair<Vector2Int>(new Vector2Int(3, 5), point);
        var level = new Pair<Vector2Int>(point, new Vector2Int(4, 2));
        var down = new Pair<Vector2Int>(point, new Vector2Int(1, 0));
        // The lists start with the wrong contents, up in incoming and down in outgoing. The
        // asserts show that neither keeps its earlier entries after the call.
        var incoming = new List<Pair<Vector2Int>> { up };
        var outgoing = new List<Pair<Vector2Int>> { down };

        PointConnections.FilterByDirection(point, new HashSet<Pair<Vector2Int>> { up, level, down }, ref incoming, ref outgoing);

        Assert.Equal(new[] { up }, outgoing);
        // A pair whose other end has the same y as the point, like level, goes to incoming
        // together with down.
        Assert.Equal(new[] { level, down }, incoming);
    }
}

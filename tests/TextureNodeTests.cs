/*
 * Tests the texture nodes that decorate a room map, each run inside a ScriptGraph Graph through
 * the base class's Run. The Run helper builds a one-node graph, sets each input by port name and
 * exposes the requested outputs under the same names. Textures are flat Color32 arrays indexed y *
 * width + x, and colors are compared with IsEqualTo. The tests trace placements, masks and painted
 * pixels back to the inputs that produced them.
 */
using System.Collections.Generic;
using System.Linq;
using SyveZo;
using SyveZo.Extensions;
using SyveZo.MapGraph;
using SyveZo.ScriptGraph;
using UnityEngine;
using Xunit;

/// <summary>
/// The texture nodes that decorate a room map, each run through a ScriptGraphRunner.
/// </summary>
public class TextureNodeTests : GameTest
{
    private static readonly Color32 Grass = new Color32(20, 120, 20, 255);
    private static readonly Color32 White = new Color32(255, 255, 255, 255);
    private static readonly Color32 Ring = new Color32(1, 2, 3, 255);

    /// <summary>
    /// Returns a width by height texture whose every pixel is the given color.
    /// </summary>
    private static TextureData Texture(int width, int height, Color32 color)
    {
        var texture = new TextureData();
        texture.Set(width, height);
        for (int i = 0; i < texture.Colors.Length; i++)
        {
            texture.Colors[i] = color;
        }
        return texture;
    }

    private static int Count(TextureData texture, Color32 color) => texture.Colors.Count(c => c.IsEqualTo(color));

    /// <summary>
    /// Each key of values names an input port of node, and each entry in outputs is both a port
    /// name and the key it is returned under.
    /// </summary>
    private static IReadOnlyDictionary<string, object> Run(ProcessorNode node, Dictionary<string, object> values, params string[] outputs)
    {
        var graph = new Graph();
        graph.Add(node);
        foreach (var value in values)
        {
            graph.SetValue(node, value.Key, value.Value);
        }
        foreach (var output in outputs)
        {
            graph.Output(output, node, output);
        }
        return Run(graph);
    }

    [Fact]
    public void AddTextureCopiesEveryNonTransparentPixel()
    {
        var baseTexture = Texture(3, 1, Grass);
        var added = Texture(3, 1, new Color32(5, 5, 5, 255));
        added.Colors[1] = new Color32(255, 0, 0, 255);
        // Pixel 2 of the added texture has alpha 0, so the base grass must show through there,
        // while the opaque pixels 0 and 1 are copied over.
        added.Colors[2] = new Color32(9, 9, 9, 0);

        var result = (TextureData)Run(new AddTextureNode(), new Dictionary<string, object> { ["Texture"] = baseTexture, ["Add texture"] = added }, "Texture")["Texture"];
        Assert.True(result.Colors[0].IsEqualTo(new Color32(5, 5, 5, 255)));
        Assert.True(result.Colors[1].IsEqualTo(new Color32(255, 0, 0, 255)));
        Assert.True(result.Colors[2].IsEqualTo(Grass));

        // The base is 2 wide and the added texture 3 wide. No white pixel appears in the result,
        // so textures of different sizes are not combined.
        var other = (TextureData)Run(new AddTextureNode(), new Dictionary<string, object> { ["Texture"] = Texture(2, 1, Grass), ["Add texture"] = Texture(3, 1, White) }, "Texture")["Texture"];
        Assert.Equal(0, Count(other, White));
    }

    [Fact]
    public void CirclesArePlacedOnUnmaskedPixelsApartFromEachOther()
    {
        var output = Run(new RandomlyFillTextureWithCirclesNode(), new Dictionary<string, object>
        {
            ["Texture"] = Texture(30, 30, Grass), ["Draw Color"] = White, ["Placements Count"] = 4, ["Circle Radius"] = 3, ["Circle Color"] = Ring
        }, "Texture", "Mask", "Placements");
        var placements = (Vector2Int[])output["Placements"];
        var texture = (TextureData)output["Texture"];
        var free = ((Mask)output["Mask"]).UnmaskedPoints.ToHashSet();

        Assert.Equal(4, placements.Length);
        // Each placement pixel at index p.y * 30 + p.x is painted with Draw Color, and at least
        // one horizontal neighbour carries Circle Color.
        Assert.All(placements, p => Assert.True(texture.Colors[p.y * 30 + p.x].IsEqualTo(White)));
        Assert.All(placements, p => Assert.True(p.x + 1 < 30 && texture.Colors[p.y * 30 + p.x + 1].IsEqualTo(Ring) || p.x > 0 && texture.Colors[p.y * 30 + p.x - 1].IsEqualTo(Ring)));
        foreach (var a in placements)
        {
            // A squared distance above 9 means every two centres are more than the radius of 3
            // apart.
            Assert.All(placements.Where(b => b != a), b => Assert.True((a - b).x * (a - b).x + (a - b).y * (a - b).y > 9));
            // The pixel just right of each centre is no longer in the output mask's unmasked
            // points, so drawn circles are masked off.
            Assert.DoesNotContain(a.y * 30 + a.x + 1, free);
        }

        var mask = new Mask();
        // Only indices 0 and 899 are unmasked, which are (0,0) and (29,29) in a 30 by 30 texture,
        // so these are the only places a circle can go even at 100 percent fill.
        mask.UnmaskPoint(0);
        mask.UnmaskPoint(899);
        var masked = Run(new RandomlyFillTextureWithCirclesNode(), new Dictionary<string, object>
        {
            ["Texture"] = Texture(30, 30, Grass), ["Mask"] = mask, ["Draw Color"] = White, ["Fill Percentage"] = 100f, ["Circle Radius"] = 3
        }, "Texture", "Placements");
        // The placements are sorted by x because only the set of positions is checked, not their
        // order.
        Assert.Equal(new[] { new Vector2Int(0, 0), new Vector2Int(29, 29) }, ((Vector2Int[])masked["Placements"]).OrderBy(p => p.x));
        // No Circle Color is given on this run, and no Ring pixel appears.
        Assert.Equal(0, Count((TextureData)masked["Texture"], Ring));
    }

    [Fact]
    public void ManyCirclesTakeTheirInputsInOrder()
    {
        var graph = new Graph();
        var many = graph.Add(new RandomlyFillTextureWithCirclesManyNode());
        var colors = new[] { new Color32(200, 0, 0, 255), new Color32(0, 0, 200, 255) };
        for (int i = 0; i < 2; i++)
        {
            var input = graph.Add(new ColorCountRadiusNode());
            graph.SetValue(input, "Color", colors[i]);
            // The first input asks for 2 circles and the second for 1, giving 3 placements in
            // total.
            graph.SetValue(input, "Count", 2 - i);
            graph.SetValue(input, "Radius", 1);
            graph.Connect(input, "Output", many, "Input " + (i + 1));
        }
        graph.SetValue(many, "Texture", Texture(30, 30, Grass));
        graph.SetValue(many, "Circle Offset Radius", 4);
        graph.SetValue(many, "Circle Draw Color", Ring);
        graph.Output("Texture", many, "Texture");
        graph.Output("Placements", many, "Placements");
        var output = Run(graph);
        var texture = (TextureData)output["Texture"];
        var placements = (Vector2Int[])output["Placements"];

        Assert.Equal(3, placements.Length);
        // The centre colors come out red, red, blue, so the inputs are consumed in port order,
        // Input 1 before Input 2.
        Assert.Equal(new[] { colors[0], colors[0], colors[1] }.Select(c => c.ToString()), placements.Select(p => texture.Colors[p.y * 30 + p.x].ToString()));
        // A squared distance above 16 keeps the centres more than the offset radius of 4 apart.
        Assert.All(placements, a => Assert.All(placements.Where(b => b != a), b => Assert.True((a - b).x * (a - b).x + (a - b).y * (a - b).y > 16)));
        // Across 3 placements this allows between one and four Ring pixels per placement.
        Assert.InRange(Count(texture, Ring), 3, 12);
    }

    [Fact]
    public void AlonePixelsOfTheFindColourAreReplaced()
    {
        var find = new Color32(9, 9, 9, 255);
        var texture = Texture(3, 4, Grass);
        // In the 3 by 4 texture the find color sits at (1,1), (0,1), (0,2) and (2,3).
        texture.Colors[1 * 3 + 1] = find;
        texture.Colors[1 * 3 + 0] = find;
        texture.Colors[2 * 3 + 0] = find;
        texture.Colors[3 * 3 + 2] = find;

        var result = (TextureData)Run(new ReplaceAlonePixel(), new Dictionary<string, object> { ["Texture"] = texture, ["Find"] = find, ["Replace"] = White }, "Texture")["Texture"];

        // Only (1,1), the one find pixel off the texture's edge, is replaced. The edge pixels
        // (0,1) and (2,3) keep the find color, so exactly one white pixel appears.
        Assert.True(result.Colors[1 * 3 + 1].IsEqualTo(White));
        Assert.True(result.Colors[1 * 3 + 0].IsEqualTo(find));
        Assert.True(result.Colors[3 * 3 + 2].IsEqualTo(find));
        Assert.Equal(1, Count(result, White));

        var same = Run(new ReplaceAlonePixel(), new Dictionary<string, object> { ["Texture"] = texture, ["Find"] = find, ["Replace"] = find }, "Texture")["Texture"];
        // When Find equals Replace the node hands back the very same texture object and logs a
        // message instead.
        Assert.Same(texture, same);
        Assert.Contains(log, line => line.StartsWith("Find and replace colors are the same"));
    }

    [Fact]
    public void BorderPointsAreMarkedOnTheirSidesAndAPositionOutOfRangeStops()
    {
        // Each position pairs a side from 0 to 3 with a value from 1 to 100, which is scaled onto
        // the 10 pixels of that side. For example, side 1 with value 50 maps to (4,0).
        var positions = new[] { new Vector2Int(0, 1), new Vector2Int(0, 100), new Vector2Int(1, 50), new Vector2Int(2, 100), new Vector2Int(3, 1) };
        var output = Run(new DrawBordersSpecificPoints(), new Dictionary<string, object> { ["Texture"] = Texture(10, 10, Grass), ["Point Positions"] = positions, ["Points Color"] = White }, "Texture", "Placements");

        Assert.Equal(new[] { new Vector2Int(0, 0), new Vector2Int(0, 9), new Vector2Int(4, 0), new Vector2Int(9, 9), new Vector2Int(0, 9) }, (Vector2Int[])output["Placements"]);
        // Five positions give only four white pixels because (0,100) and (3,1) both land on (0,9).
        Assert.Equal(4, Count((TextureData)output["Texture"], White));

        // Value 101 is out of range. The first point has already been drawn, so one white pixel
        // remains, but Placements comes back null and the range message is logged.
        var stopped = Run(new DrawBordersSpecificPoints(), new Dictionary<string, object> { ["Texture"] = Texture(10, 10, Grass), ["Point Positions"] = new[] { new Vector2Int(0, 1), new Vector2Int(1, 101) }, ["Points Color"] = White }, "Texture", "Placements");
        Assert.Null(stopped["Placements"]);
        Assert.Equal(1, Count((TextureData)stopped["Texture"], White));
        Assert.Contains("Side point out of range. The range is 1...100", log);
    }

    [Fact]
    public void CampClearsTheCentreAndPlacesTentsFillBordersAndAChestOnUnusedPoints()
    {
        // The area covers x and y from 2 to 11 of the 20 by 20 texture. Its outer edge of cells is
        // the ring checked in the loop below.
        var area = Area.CreateFromRect(new RectInt(2, 2, 10, 10));
        var tent = new Color32(1, 0, 0, 255);
        var fill = new Color32(2, 0, 0, 255);
        var border = new Color32(3, 0, 0, 255);
        var chest = new Color32(4, 0, 0, 255);
        var output = Run(new CampNode(), new Dictionary<string, object>
        {
            ["Texture"] = Texture(20, 20, Grass), ["Areas"] = new[] { area }, ["Center Color"] = White, ["Tent Color"] = tent, ["Fill Color"] = fill,
            ["Border Color"] = border, ["Chest Color"] = chest, ["Tent Percent"] = 10f
        }, "Texture");
        var texture = (TextureData)output["Texture"];
        Color32 At(int x, int y) => texture.Colors[y * 20 + x];

        Assert.True(At(6, 6).IsEqualTo(White));
        Assert.Equal(3, texture.Colors.Count(c => c.a == 0));
        // Ten tents match 10 percent of the area's 10 by 10 cells.
        Assert.Equal(10, Count(texture, tent));
        Assert.Equal(5, Count(texture, fill));
        Assert.Equal(8, Count(texture, border));
        Assert.Equal(1, Count(texture, chest));
        // Tents and the chest must lie off the area's edge, and every border pixel must lie on it.
        for (int x = 0; x < 20; x++)
        {
            for (int y = 0; y < 20; y++)
            {
                bool ring = x >= 2 && x <= 11 && y >= 2 && y <= 11 && (x == 2 || x == 11 || y == 2 || y == 11);
                if (At(x, y).IsEqualTo(tent) || At(x, y).IsEqualTo(chest))
                {
                    Assert.False(ring);
                }
                if (At(x, y).IsEqualTo(border))
                {
                    Assert.True(ring);
                }
            }
        }
    }
}

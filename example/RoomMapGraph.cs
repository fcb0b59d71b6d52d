/*
 * Makes generation settings and a graph for the runner, then reads the drawn texture back as text.
 * The colour constants tie the two ends together: Build hands them to the path fixer and the
 * drawer, and ToText maps the same values to characters. The one settings object is fed as a fixed
 * value to the converter, the BSP tree, the rooms and the points-of-interest node.
 */
using System.Collections.Generic;
using System.Text;
using Plugins.SyveZo.MapGraph;
using Plugins.SyveZo.MapGraph.DataSets;
using SyveZo;
using SyveZo.DataStructures;
using SyveZo.MapGraph;
using SyveZo.ScriptGraph;
using UnityEngine;

/// <summary>
/// The room-map graph as the editor would hold it: settings -> BSP tree -> rooms -> map data ->
/// connections -> points of interest -> path fixer -> drawing, whose texture is the output.
/// </summary>
public static class RoomMapGraph
{
    /// <summary>
    /// Given by value to both the fixer and the drawer. Each must stay distinct, since legend
    /// entries with equal keys overwrite one another.
    /// </summary>
    public static readonly Color32 RoomColor = new Color32(200, 200, 200, 255);
    public static readonly Color32 VisitedColor = new Color32(120, 120, 120, 255);
    public static readonly Color32 NotVisitedColor = new Color32(60, 60, 60, 255);
    public static readonly Color32 ExitColor = new Color32(150, 75, 0, 255);

    /// <summary>
    /// Fills private settings fields by name: a margin of 6, two size options, three POI entries,
    /// two POF types and a 1 by 1 boss sprite.
    /// </summary>
    public static MapGenerationSettings Settings()
    {
        var settings = ScriptableObject.CreateInstance<MapGenerationSettings>();
        var small = new MapGenerationSettings.POFSidesSettings { Sides = new Vector2(2, 3), Count = new Vector2(1, 2) };
        var large = new MapGenerationSettings.POFSidesSettings { Sides = new Vector2(4, 6), Count = new Vector2(2, 3) };
        settings.Set("MapMargin", 6);
        settings.Set("POFExtraSize", new List<MapGenerationSettings.POFSidesSettings> { small, large });
        settings.Set("POISettingses", new List<MapGenerationSettings.POISettings>
        {
            new MapGenerationSettings.POISettings(POIKeyStorage.Alchemist, null, 1),
            new MapGenerationSettings.POISettings(POIKeyStorage.Trader, null, 2),
            new MapGenerationSettings.POISettings(POIKeyStorage.Enchanter, null, 1)
        });
        settings.Set("POFSettingses", new List<MapGenerationSettings.POFSettings>
        {
            new MapGenerationSettings.POFSettings().Set("POFType", POFKeyStorage.CampfireSmall),
            new MapGenerationSettings.POFSettings().Set("POFType", POFKeyStorage.CampfireMedium)
        });
        settings.Set("BossSprite", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
        return settings;
    }

    /// <summary>
    /// SetValue fixes an in-port's value, and Connect joins ports by name. An unknown port name
    /// throws KeyNotFoundException from the port dictionary.
    /// </summary>
    public static Graph Build(MapGenerationSettings settings)
    {
        var graph = new Graph();
        var converter = graph.Add(new GenerationSettingsConverterNode());
        graph.SetValue(converter, "MapGenerationSettings", settings);
        var tree = graph.Add(new MyRandomBspTreeNode());
        graph.SetValue(tree, "MapGenerationSettings", settings);
        var rooms = graph.Add(new MyRandomBspRoomsNode());
        graph.Connect(tree, "BSP Tree", rooms, "BSP Tree");
        graph.SetValue(rooms, "MapGenerationSettings", settings);

        var data = graph.Add(new MapDataCreation());
        graph.SetValue(data, "IsInverse", false);
        graph.Connect(converter, "MapMargin", data, "Margin");
        graph.Connect(converter, "TextureSize", data, "MapSize");
        graph.Connect(converter, "RoomsGridSize", data, "RoomsGridCount");
        graph.Connect(rooms, "Rectangles", data, "Rooms");
        // Empty arrays rather than null, so each port counts as connected and reads back an empty
        // array.
        graph.SetValue(data, "Crossings", new Pair<Vector2Int>[0]);
        graph.SetValue(data, "Teleports", new Vector2Int[0]);

        var connections = graph.Add(new MapDataConnectionsSetter());
        graph.Connect(data, "MapData", connections, "MapData");
        var fill = graph.Add(new MapDataFillPointsOfInterest());
        graph.Connect(connections, "MapData", fill, "MapData");
        graph.SetValue(fill, "MapGenerationSettings", settings);
        var fixer = graph.Add(new MapDataPathFixer());
        graph.Connect(fill, "MapData", fixer, "MapData");
        graph.SetValue(fixer, "Default Room Color", RoomColor);
        graph.SetValue(fixer, "Path Room Color", VisitedColor);
        graph.SetValue(fixer, "Started Room Color", NotVisitedColor);
        graph.SetValue(fixer, "Exit Color", ExitColor);
        // Old and new exits share ExitColor, so ToText prints both as '#'.
        graph.SetValue(fixer, "New Exit Color", ExitColor);

        var draw = graph.Add(new DrawRoomsInPoint());
        graph.Connect(fixer, "MapData", draw, "MapData");
        graph.SetValue(draw, "Current Room Color", RoomColor);
        graph.SetValue(draw, "Visited Room Color", VisitedColor);
        graph.SetValue(draw, "Not Visited Room Color", NotVisitedColor);
        graph.SetValue(draw, "Exit Color", ExitColor);
        // Texture is read from the drawer and MapData from the fixer, both after the graph has
        // processed every node.
        graph.Output("Texture", draw, "Texture");
        graph.Output("MapData", fixer, "MapData");
        return graph;
    }

    /// <summary>
    /// The texture as text, top row first, one character a colour, every step-th pixel.
    /// </summary>
    public static string ToText(TextureData texture, int step)
    {
        // Transparent black prints as a space and any unlisted colour as '?'. The Color entries
        // convert to Color32, so a pixel must match those converted bytes exactly.
        var legend = new Dictionary<Color32, char>
        {
            [new Color32(0, 0, 0, 0)] = ' ', [RoomColor] = '.', [VisitedColor] = ':', [NotVisitedColor] = '-', [ExitColor] = '#',
            [Color.yellow] = 'i', [Color.magenta] = 'B', [Color.cyan] = 't'
        };
        var text = new StringBuilder();
        // Rows run from the top down and columns left to right in steps. With width 9 and step 3,
        // each line holds the pixels at x 0, 3 and 6, read at index y * Width + x.
        for (int y = texture.Height - 1; y >= 0; y -= step)
        {
            for (int x = 0; x < texture.Width; x += step)
            {
                text.Append(legend.TryGetValue(texture.Colors[y * texture.Width + x], out char c) ? c : '?');
            }
            text.AppendLine();
        }
        return text.ToString();
    }
}

/*
 * Script graph node that draws MapData rooms into a texture sized to the map, in one of two ways.
 * With no current room, it fills every room, draws every exit line and overlays markers for rooms
 * with interest points, rooms with a boss point and rooms flagged IsTest. With a current room, it
 * draws only what the visit state exposes: neighbours of the current room, seen rooms, visited
 * rooms, the current room and the exits of visited rooms. The texture comes from the graph's
 * IInstanceProvider and is resized before drawing.
 */
using System.Linq;
using SyveZo.ScriptGraph;
using UnityEngine;
using UnityEngine.Rendering;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace SyveZo.MapGraph
{
    [System.Serializable, ScriptNode("Draw Rooms In Point", "Map")]
    public class DrawRoomsInPoint : ProcessorNode
    {
        [SerializeReference, InPort("MapData", typeof(MapData))] 
        private InPort mapDataIn;
        [SerializeReference, InPort("Current Room Color", typeof(Color32))]
        private InPort currentColorIn;
        [SerializeReference, InPort("Visited Room Color", typeof(Color32))]
        private InPort visitedColorIn;
        [SerializeReference, InPort("Not Visited Room Color", typeof(Color32))]
        private InPort notVisitedColorIn;
        [SerializeReference, InPort("Exit Color", typeof(Color32))]
        private InPort exitColorIn;
        [SerializeReference, OutPort("Texture", typeof(TextureData))]
        private OutPort textureOut;

        private MapData mapData;
        private TextureData textureData;
        
        protected override void OnProcess()
        {
            mapData = mapDataIn.Get<MapData>();
            // With an empty room list the Texture output is not set at all on this pass.
            if (mapData.Rooms.Count > 0)
            {
                var currentRoomColor = currentColorIn.Get<Color32>();
                var visitedRoomColor = visitedColorIn.Get<Color32>();
                var notVisitedRoomColor = notVisitedColorIn.Get<Color32>();
                var exitRoomColor = exitColorIn.Get<Color32>();

                var provider = Get<IInstanceProvider>();
                textureData = provider.Get<TextureData>();
                textureData.Resize(mapData.Size.x, mapData.Size.y);

                if (mapData.CurrentRoom == null)
                {
                    // In this branch every room gets the current-room colour. The later fills
                    // overwrite parts of it, so their order decides what shows.
                    textureData.DrawRectsFill(mapData.Rooms.Select(room => room.Bounds), currentRoomColor);
                    
                    foreach (var exits in mapData.Rooms.Select(room => room.Exits))
                    {
                        foreach (var exit in exits)
                        {
                            // Each exit is drawn as a line from its enter position to its exit
                            // position, with 6 as the final argument.
                            textureData.DrawLine(exit.EnterPosition, exit.ExitPosition, exitRoomColor, 6);
                        }
                    }
                    
                    // Yellow 5×5 marker centred on each room with interest points. It starts two
                    // pixels before the centre, so for centre (40, 40) it spans 38..42 on both
                    // axes.
                    textureData.DrawRectsFill(mapData
                            .Rooms
                            .Where(room => room.InterestPoints.Count > 0)
                            .Select(room => new RectInt((int)room.Bounds.center.x - 2, (int)room.Bounds.center.y - 2, 5, 5)), 
                        Color.yellow);

                    // Magenta marker in the same 5×5 shape for rooms with a boss point, drawn over
                    // any yellow marker.
                    textureData.DrawRectsFill(mapData
                            .Rooms
                            .Where(room => room.POB != null)
                            .Select(room => new RectInt((int)room.Bounds.center.x - 2, (int)room.Bounds.center.y - 2, 5, 5)),
                        Color.magenta);

                    // Test rooms are filled over their whole bounds last, so they cover any
                    // markers drawn before.
                    textureData.DrawRectsFill(mapData
                            .Rooms
                            .Where(room => room.IsTest)
                            .Select(room => room.Bounds), 
                        Color.cyan);
                    
                    textureOut.Set(() => textureData);
                    return;
                }

                // The room is matched by position: the first room whose bounds contain the current
                // room's minimum corner is used, not CurrentRoom directly.
                var point = mapData.CurrentRoom.Bounds.position;
                var currentRoom = mapData.Rooms.FirstOrDefault(room => room.Bounds.Contains(point));

                // Rooms reached through the current room's exits get the not-visited colour even
                // if never seen. Seen rooms follow in the same colour, then visited rooms
                // overwrite them with their own colour.
                textureData.DrawRectsFill(currentRoom.Exits.Select(exit => exit.ExitRoom.Bounds), notVisitedRoomColor);
                textureData.DrawRectsFill(mapData.Rooms.Where(room => room.IsSeened).Select(room => room.Bounds), notVisitedRoomColor);
                textureData.DrawRectsFill(mapData.Rooms.Where(room => room.IsVisited).Select(room => room.Bounds), visitedRoomColor);
               
                // Drawn after the visited fill, so the current room's colour wins over it.
                textureData.DrawRectFill(currentRoom.Bounds, currentRoomColor);
                
                // Only exits of visited rooms are drawn, so lines out of rooms that are only seen
                // stay hidden.
                foreach (var exits in mapData.Rooms.Where(room => room.IsVisited).Select(room => room.Exits))
                {
                    foreach (var exit in exits)
                    {
                        textureData.DrawLine(exit.EnterPosition, exit.ExitPosition, exitRoomColor, 6);
                    }
                }

                textureOut.Set(() => textureData);
            }
        }
    }
}

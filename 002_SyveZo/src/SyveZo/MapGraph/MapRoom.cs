/*
 * Runtime state of one map room: its pixel bounds, the interest, fill and boss points placed in
 * it, its exits to other rooms, and flags for teleport, visits and sightings. The constructor
 * creates empty point lists. Exits and HaveTeleport stay unset until Init or the Exits setter
 * assigns them. Nested classes hold the data for each point kind and for an exit.
 */
using System.Collections.Generic;
using Plugins.SyveZo.MapGraph.DataSets;
using UnityEngine;

namespace SyveZo.MapGraph
{
    public class MapRoom
    {
        public readonly RectInt Bounds;
        public List<PointOfInterest> InterestPoints { get; set; }
        public List<PointOfFill> FillPoints { get; set; }
        /// <summary>
        /// Null when the room has no boss point; the map drawing node checks this to place a
        /// magenta marker.
        /// </summary>
        public PointOfBoss POB { get; set; }
        public List<Exit> Exits { get; set; }
        public bool HaveTeleport { get; private set; }
        public bool IsTest;
        public bool IsQuestRoom;
        
        public bool IsVisited { get; private set; }
        public bool IsSeened { get; private set; }

        public MapRoom(RectInt bounds)
        {
            Bounds = bounds;
            InterestPoints = new List<PointOfInterest>();
            FillPoints = new List<PointOfFill>();
        }

        /// <summary>
        /// Sets both exits and the teleport flag together; HaveTeleport can change only here.
        /// </summary>
        public void Init(List<Exit> exits, bool haveTeleport)
        {
            Exits = exits;
            HaveTeleport = haveTeleport;
        }

        /// <summary>
        /// Visiting also marks the room as seen. Since these methods are the only writers,
        /// IsVisited is never true while IsSeened is false.
        /// </summary>
        public void SetVisited()
        {
            IsVisited = true;
            SetSeened();
        }

        public void SetSeened()
        {
            IsSeened = true;
        }
        
        public class PointOfInterest
        {
            public readonly POIKeyStorage POIType;
            public readonly Sprite Icon;

            public PointOfInterest(POIKeyStorage poiType, Sprite icon)
            {
                POIType = poiType;
                Icon = icon;
            }
        }

        public class PointOfFill
        {
            public readonly POFKeyStorage POFType;

            public PointOfFill(POFKeyStorage pofType)
            {
                POFType = pofType;
            }
        }

        public class PointOfBoss
        {
            public readonly Sprite Icon;

            public PointOfBoss(Sprite icon)
            {
                Icon = icon;
            }
        }

        /// <summary>
        /// Links two positions with the room they lead to. The map drawing node draws a line from
        /// EnterPosition to ExitPosition and fills ExitRoom's bounds to show neighbours.
        /// </summary>
        public class Exit
        {
            public readonly Vector2Int EnterPosition;
            public readonly Vector2Int ExitPosition;
            public readonly MapRoom ExitRoom;
            public bool IsTest;
                
            public Exit(Vector2Int enterPosition, Vector2Int exitPosition, MapRoom exitRoom)
            {
                EnterPosition = enterPosition;
                ExitPosition = exitPosition;
                ExitRoom = exitRoom;
            }
        }
    }
}

/*
 * Serializable graph of positioned vertices. Edges exist only as each vertex's Neighbors list, and
 * nothing here keeps those lists symmetric.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SyveZo.MapGraph
{
    [System.Serializable]
    public class MyGraph
    {
        public List<GraphVertex> Vertices = new List<GraphVertex>();

        [System.Serializable]
        public class GraphVertex
        {
            public Vector2Int Position;
            public List<GraphVertex> Neighbors = new List<GraphVertex>();

            public GraphVertex(Vector2Int position)
            {
                Position = position;
            }
        }
    }
}

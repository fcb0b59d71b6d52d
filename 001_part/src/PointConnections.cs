/*
 * Splits connections at a point by the y of each connection's other end: a higher y goes to
 * outgoing, and an equal or lower y goes to incoming. Both lists are cleared first.
 */
using System.Collections.Generic;
using SyveZo.DataStructures;
using UnityEngine;

public static class PointConnections
{
    public static void FilterByDirection(Vector2Int point, HashSet<Pair<Vector2Int>> connections, ref List<Pair<Vector2Int>> incomingConnections,
        ref List<Pair<Vector2Int>> outgoingConnections)
    {
        incomingConnections.Clear();
        outgoingConnections.Clear();
        
        foreach (var connection in connections)
        {
            var first = connection.First;
            var second = connection.Second;
            // Example: at (2,1), ((2,1),(3,2)) is outgoing and ((1,0),(2,1)) is incoming.
            var other = first == point ? second : first;
            if (other.y > point.y)
            {
                outgoingConnections.Add(connection);
            }
            else
            {
                incomingConnections.Add(connection);
            }
        }
    }
    
}

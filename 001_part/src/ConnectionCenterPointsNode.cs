/*
 * Turns each connection pair of grid points from the Connections port into its midpoint. The
 * midpoints are collected in a list taken from the instance provider. The resulting array is
 * published through the Center Points port.
 */
using SyveZo.DataStructures;
using SyveZo.ScriptGraph;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[ScriptNode("Connection Center Points", "Custom", true)]
public class ConnectionCenterPointsNode : ProcessorNode
{
    [SerializeReference, InPort("Connections", typeof(Pair<Vector2Int>[]), true)]
    InPort connectionsIn = null;

    [SerializeReference, OutPort("Center Points", typeof(Vector2Int[]))]
    OutPort centerPointsOut = null;

    Pair<Vector2Int>[] connections;
    Vector2Int[] centerPoints;

    protected override void OnProcess()
    {
        var pool = Get<IInstanceProvider>();
        var pointsList = pool.Get<List<Vector2Int>>();

        connections = connectionsIn.Get<Pair<Vector2Int>[]>();

        foreach (var connection in connections)
        {
            var first = connection.First;
            var second = connection.Second;
            // Integer division truncates toward zero, so (1,4)-(2,7) gives (1,5), and a coordinate
            // sum of -3 gives -1 rather than -2.
            var centerPoint = new Vector2Int((first.x + second.x) / 2, (first.y + second.y) / 2);
            pointsList.Add(centerPoint);
        }

        centerPoints = pointsList.ToArray();
        centerPointsOut.Set(() => centerPoints);
    }
}

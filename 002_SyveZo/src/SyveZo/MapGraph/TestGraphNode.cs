/*
 * Turns the leaves of an incoming BSP tree, minus the first, into a graph with one vertex per leaf
 * at its bounds position, linked to leaves whose bounds touch or overlap its own. Results stay in
 * the public MyGraph and Tree fields; the node sets no output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyveZo.ScriptGraph;
using UnityEngine;

namespace SyveZo.MapGraph
{
    [Serializable]
    [ScriptNode("Test Graph Node", "BSP")]
    public class TestGraphNode : ProcessorNode
    {
        [SerializeReference] [InPort("BSP Tree", typeof(BspTree))] private InPort treeIn;

        public MyGraph MyGraph;

        public List<BspNode> Tree;

        protected override void OnProcess()
        {
            var tree = treeIn.Get<BspTree>().Leafs.ToList();
            
            tree.RemoveAt(0);

            MyGraph = new MyGraph();
            Tree = tree;

            foreach (var node in tree)
            {
                MyGraph.Vertices.Add(new MyGraph.GraphVertex(node.Bounds.position));
            }

            for (var i = 0; i < tree.Count; i++)
            {
                MyGraph.Vertices[i].Neighbors = FindNeighbors(tree[i].Bounds, tree);
            }
        }

        private List<MyGraph.GraphVertex> FindNeighbors(RectInt owner, IEnumerable<BspNode> nodes)
        {
            var pointsNearby = new List<BspNode>();
            var neighbors = new List<MyGraph.GraphVertex>();
            
            // Leaves at the owner's position are left out, and each neighbour is found by
            // position, so leaves sharing a position map to the first such vertex.
            pointsNearby.AddRange(nodes.Where(node => node.Bounds.position != owner.position && IsOverlapping(owner, node.Bounds)));

            foreach (var neighbor in pointsNearby)
            {
                neighbors.Add(MyGraph.Vertices.FirstOrDefault(vertex => vertex.Position == neighbor.Bounds.position));
            }

            return neighbors;
        }

        private bool IsOverlapping(RectInt first, RectInt second)
        {
            // Bounds are inclusive, so rectangles sharing only an edge or a corner count as
            // neighbours: xMax 4 and xMin 4 match.
            return second.xMin <= first.xMax && second.xMax >= first.xMin && second.yMin <= first.yMax &&
                   second.yMax >= first.yMin;
        }
    }
}

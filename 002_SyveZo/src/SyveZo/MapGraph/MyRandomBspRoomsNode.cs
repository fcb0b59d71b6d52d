/*
 * Turns BSP tree leaves into room rectangles: every leaf except the first in tree.Leafs becomes a
 * rectangle at the leaf's position, shrunk by the map margin on its far sides, and leaves too
 * small for the margin are dropped. The list comes from the instance provider and is exposed
 * through Bounds along with Tree, while the output port gets an array copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyveZo.Extensions;
using SyveZo.ScriptGraph;
using Plugins.SyveZo.MapGraph;
using UnityEngine;

namespace SyveZo.MapGraph {
    [Serializable]
    [ScriptNode("My Random BSP Rooms", "BSP")]
    public class MyRandomBspRoomsNode : ProcessorNode {
        [InPort("BSP Tree", typeof(BspTree))] [SerializeReference]
        private InPort bspTreeIn;

        [InPort("MapGenerationSettings", typeof(MapGenerationSettings), false)] [SerializeReference]
        private InPort mapSettingsIn;

        [OutPort("Rectangles", typeof(RectInt[]))] [SerializeReference]
        private OutPort boundsOut;

        private List<RectInt> bounds;
        public List<RectInt> Bounds => bounds;

        private BspTree tree;
        public BspTree Tree => tree;

        protected override void OnProcess() {
            var instanceProvider = Get<IInstanceProvider>();
            tree = bspTreeIn.Get<BspTree>();
            var definedMargin = mapSettingsIn.Get<MapGenerationSettings>().MapMargin;
            bounds = instanceProvider.Get<List<RectInt>>();
            bounds.EnsureCapacity(tree.Leafs.Count);
            // ToList copies the leaves, so removing the first one leaves tree.Leafs unchanged.
            var leafsWithoutOut = tree.Leafs.ToList();
            leafsWithoutOut.RemoveAt(0);

            foreach (var leaf in leafsWithoutOut) {
                var leafBounds = leaf.Bounds;
                // Leaves must stay at least 1 wide and high after removing the margin from both
                // sides, but the stored rectangle removes it only once and keeps the leaf's
                // origin; e.g. width 10 with margin 2 passes (6) and yields width 8.
                var width = leafBounds.width - definedMargin * 2;
                var height = leafBounds.height - definedMargin * 2;
                if (width < 1 || height < 1) continue;

                var allowedWidth = leafBounds.width - definedMargin;
                var allowedHeight = leafBounds.height - definedMargin;

                var x = leafBounds.position.x;
                var y = leafBounds.position.y;

                var rect = new RectInt(x, y, Mathf.RoundToInt(allowedWidth), Mathf.RoundToInt(allowedHeight));
                bounds.Add(rect);
            }

            // The array is a copy taken now, so later changes to the list do not alter what the
            // port returns.
            var boundsArray = bounds.ToArray();
            boundsOut.Set(() => boundsArray);
        }
    }
}

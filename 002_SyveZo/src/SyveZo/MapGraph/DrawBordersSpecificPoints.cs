/*
 * Script graph node that copies the input texture and paints single pixels on its edges, then
 * reports the coordinates it painted. Each input Vector2Int uses x to pick the side and y (1 to
 * 100) as the position along that side. That position becomes a flat index into the row-major
 * Colors array. Indices and placements are collected in lists obtained from the graph's
 * IInstanceProvider and finally published as a Vector2Int array.
 */
using System.Collections.Generic;
using System.Linq;
using SyveZo.Extensions;
using SyveZo.ScriptGraph;
using UnityEngine;

namespace SyveZo.MapGraph
{
    [System.Serializable, ScriptNode("Draw Borders Specific Points", "Drawing")]
    public class DrawBordersSpecificPoints : ProcessorNode
    {
        [SerializeReference, InPort("Texture", typeof(TextureData), true)]
        private InPort textureIn;
        [SerializeReference, InPort("Point Positions", typeof(Vector2Int[]))]
        private InPort pointPositionsIn;
        [SerializeReference, InPort("Points Color", typeof(Color32))]
        private InPort pointsColorIn;
        [SerializeReference, OutPort("Texture", typeof(TextureData))]
        private OutPort textureOut;
        [SerializeReference, OutPort("Placements", typeof(Vector2Int[]))]
        private OutPort placementsOut;
        
        private TextureData textureData;

        protected override void OnProcess()
        {
            var pointsColor = pointsColorIn.Get<Color32>();
            var pointPositions = pointPositionsIn.Get<Vector2Int[]>();
            
            var textureInput = textureIn.Get<TextureData>();
            var textureData = new TextureData();
            textureInput.Clone(textureData);
            this.textureData = textureData;

            var textureColor = textureData.Colors;
            var xCount = textureData.Width;
            var yCount = textureData.Height;
            
            var provider = Get<IInstanceProvider>();
            var indexes = provider.Get<List<int>>();
            
            foreach (var position in pointPositions)
            {
                // One out-of-range position stops the whole node. The texture is published with
                // the pixels painted so far, and no placements are set.
                if (position.y <= 0 || position.y > 100)
                {
                    Debug.LogWarning("Side point out of range. The range is 1...100");
                    textureOut.Set(() => textureData);
                    return; 
                }
                
                // Zero-based offset scaled to the side's length by integer division. On a 100×50
                // texture, y = 51 gives 50, which is row 50 * 50 / 100 = 25 on a vertical side or
                // column 100 * 50 / 100 = 50 on a horizontal one.
                var howRight = position.y - 1;
                switch (position.x)
                {
                    // Side 0 is column 0, so the index is the scaled row times the width. x values
                    // outside 0 to 3 match no case and paint nothing.
                    case 0:
                        var indexLeft = (yCount * howRight / 100) * xCount;
                        textureColor[indexLeft] = pointsColor;
                        indexes.Add(indexLeft);
                        break;
                    // Side 1 lies in row 0, so the scaled column is itself the index.
                    case 1:
                        var indexUp = xCount * howRight / 100;
                        textureColor[indexUp] = pointsColor;
                        indexes.Add(indexUp);
                        break;
                    // Side 2 adds width - 1 to reach the last column of the scaled row.
                    case 2:
                        var indexRight = (yCount * howRight / 100) * xCount + (xCount - 1);
                        textureColor[indexRight] = pointsColor;
                        indexes.Add(indexRight);
                        break;
                    // Side 3 starts at the first pixel of the last row, width * (height - 1), and
                    // adds the scaled column.
                    case 3:
                        var indexDown = xCount * (yCount - 1) + xCount * howRight / 100;
                        textureColor[indexDown] = pointsColor;
                        indexes.Add(indexDown);
                        break;
                }
            }

            var placements = provider.Get<List<Vector2Int>>();
            placements.EnsureCapacity(indexes.Count);
            // Turns each flat index back into coordinates: with width 100, index 2500 becomes (0,
            // 25).
            placements.AddRange(indexes.Select((index => new Vector2Int(index % xCount, index / xCount))));
            // The output hands out this array snapshot, not the provider's list.
            var placementsArray = placements.ToArray();
            
            textureOut.Set(() => textureData);
            placementsOut.Set(() => placementsArray);
        }
    }
}

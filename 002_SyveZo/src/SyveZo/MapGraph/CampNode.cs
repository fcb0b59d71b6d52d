/*
 * Script graph node that adds camp features to a copy of the input texture for each input area. It
 * clears a 2×2 square at the area's centroid and marks the centroid, then scatters tent, fill,
 * border and chest pixels at random over the remaining points. Each count is derived from how many
 * points are left after the step before. Every chosen point is removed from the working set, so
 * later steps pick from what remains. The result goes to the Texture output, together with the
 * Mask output.
 */
using System.Collections.Generic;
using System.Linq;
using SyveZo.ScriptGraph;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SyveZo.MapGraph
{
    [System.Serializable, ScriptNode("Camp Node", "Custom")]
    public class CampNode : ProcessorNode
    {
        [SerializeReference, InPort("Texture", typeof(TextureData), true)]
        private InPort textureIn;
        [SerializeReference, InPort("Areas", typeof(Area[]), true)]
        private InPort areasIn;
        [SerializeReference, InPort("Center Color", typeof(Color32))]
        private InPort centerColorIn;
        [SerializeReference, InPort("Tent Color", typeof(Color32))]
        private InPort tentColorIn;
        [SerializeReference, InPort("Fill Color", typeof(Color32))]
        private InPort fillColorIn;
        [SerializeReference, InPort("Border Color", typeof(Color32))]
        private InPort borderColorIn;
        [SerializeReference, InPort("Chest Color", typeof(Color32))]
        private InPort chestColorIn;
        [SerializeReference, InPort("Tent Percent", typeof(float), true)]
        private InPort tentPercent;
        [SerializeReference, OutPort("Texture", typeof(TextureData))]
        private OutPort textureOut;
        [SerializeReference, OutPort("Mask", typeof(Mask))]
        private OutPort maskOut;
        
        private TextureData textureData;
        private Mask outputMask;

        protected override void OnProcess()
        {
            var textureInput = textureIn.Get<TextureData>();
            // Drawing happens on a new TextureData filled by Clone from the input, not on the
            // input object itself.
            var textureData = new TextureData();
            textureInput.Clone(textureData);
            this.textureData = textureData;

            var areasArray = areasIn.Get<Area[]>();
            var centerColor = centerColorIn.Get<Color32>();
            var tentColor = tentColorIn.Get<Color32>();
            var fillColor = fillColorIn.Get<Color32>();
            var borderColor = borderColorIn.Get<Color32>();
            var chestColor = chestColorIn.Get<Color32>();
            foreach (var area in areasArray)
            {
                // The rect starts one pixel left of and below the centroid and is 2×2, so for
                // centroid (10, 10) it covers x and y 9..10 and includes the centroid.
                var compassRect = new RectInt(area.Centroid.x - 1, area.Centroid.y - 1, 2, 2);
                var compassArea = Area.CreateFromRect(compassRect);
                var allPoints = area.Except(compassArea);
                
                // The square is cleared before the centroid is drawn, so the centre colour ends up
                // on top of the transparent square.
                textureData.DrawRect(compassRect, Color.clear);
                textureData.DrawPoint(area.Centroid, centerColor);
                
                // A float percentage of the remaining points: 200 points at Tent Percent 25 give
                // 50. A fractional result such as 12.5 runs 13 passes, because i is compared
                // against the float.
                var tentCount = allPoints.Points.Count * tentPercent.Get<float>() / 100f;
                for (var i = 0; i < tentCount; i++)
                {
                    // Continuing rather than breaking keeps the loop running, but every later pass
                    // also finds no interior points, so nothing more is drawn.
                    if (allPoints.PointsWithoutBorders.Count <= 0)
                    {
                        continue;
                    }
                    
                    // Tents are picked only from PointsWithoutBorders, and each pick is removed
                    // from allPoints before drawing.
                    var point = allPoints.PointsWithoutBorders[Random.Range(0, allPoints.PointsWithoutBorders.Count)];
                    allPoints.Remove(point);
                    
                    textureData.DrawPoint(point, tentColor);
                }

                // Integer division on the points left after the tents: 150 remaining points give
                // 10 fill pixels, and fewer than 15 give none.
                var tentFillCount = allPoints.Points.Count() / 15;
                for (var i = 0; i < tentFillCount; i++)
                {
                    if (allPoints.PointsWithoutBorders.Count <= 0)
                    {
                        continue;
                    }
                    
                    var point = allPoints.PointsWithoutBorders[Random.Range(0, allPoints.PointsWithoutBorders.Count)];
                    allPoints.Remove(point);
                    
                    textureData.DrawPoint(point, fillColor);
                }
                
                // One border pixel per ten remaining points, rounded down. The index is drawn from
                // the original area's border list, and the picked point is removed from both the
                // area and the working set.
                var bordersCount = allPoints.Points.Count / 10;
                for (var i = 0; i < bordersCount; i++)
                {
                    var randomIndex = Random.Range(0, area.BorderPoints.Count);
                    // A pass is skipped when the border list is empty or when the random index is
                    // not below the working set's point count.
                    if (randomIndex >= allPoints.Points.Count || area.BorderPoints.Count <= 0)
                    {
                        continue;
                    }
                    
                    var point = area.BorderPoints[randomIndex];
                    area.Remove(point);
                    allPoints.Remove(point);
                    
                    textureData.DrawPoint(point, borderColor);
                }
                
                // An area with no interior points left gets no chest, and the loop moves on to the
                // next area.
                if (allPoints.PointsWithoutBorders.Count <= 0)
                {
                    continue;
                }
                
                var chestPoint = allPoints.PointsWithoutBorders[Random.Range(0, allPoints.PointsWithoutBorders.Count)];
                allPoints.Remove(chestPoint);
                    
                textureData.DrawPoint(chestPoint, chestColor);
            }
            
            // The lambda captures the local copy, which by now holds the drawings for every area.
            textureOut.Set(() => textureData);
            maskOut.Set(() => outputMask);
        }
    }
}

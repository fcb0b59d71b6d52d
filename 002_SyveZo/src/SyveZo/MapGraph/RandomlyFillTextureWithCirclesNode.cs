/*
 * Copies the input texture, and the input mask when connected, then places a number of points at
 * random still-available pixels. Each point is painted with the draw colour, and a circle of the
 * given radius around it is used to narrow the pixels the next placement may use. The texture, the
 * resulting mask and the placement points are published on the outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyveZo.Extensions;
using SyveZo.ScriptGraph;
using UnityEngine;

namespace SyveZo.MapGraph
{
    [Serializable]
    [ScriptNode("Randomly Fill Texture With Circles", "Textures")]
    public class RandomlyFillTextureWithCirclesNode : ProcessorNode
    {
        [SerializeReference] [InPort("Texture", typeof(TextureData), true)] private InPort textureIn;
        
        [SerializeReference] [InPort("Mask", typeof(Mask))] private InPort maskIn;
        
        // Variables
        [SerializeReference] [InPort("Draw Color", typeof(Color32))] private InPort fillColorIn;
        [SerializeReference] [InPort("Placements Count", typeof(int))] private InPort placementsCountIn;
        [SerializeReference] [InPort("Fill Percentage", typeof(float))] private InPort fillPercentageIn;
        [SerializeReference] [InPort("Circle Radius", typeof(int), true)] private InPort circleRadiusIn;
        [SerializeReference] [InPort("Circle Color", typeof(Color32))] private InPort circleColorIn;
        
        // Outputs
        [SerializeReference] [OutPort("Texture", typeof(TextureData))] private OutPort textureOut;
        [SerializeReference] [OutPort("Mask", typeof(Mask))] private OutPort maskOut;
        [SerializeReference] [OutPort("Placements", typeof(Vector2Int[]))] private OutPort placementsOut;
        
        private TextureData textureData;
        private Mask outputMask;
        private List<Vector2Int> placementsPoints;
        private int circleRadius;
        private Color32 circleColor;
        private Color32 maskColor = new (5, 5, 5, 1);
        
        protected override void OnProcess()
        {
            circleRadius = circleRadiusIn.Get<int>();
            circleColor = circleColorIn.Get<Color32>();
            
            var textureData = new TextureData();
            textureIn.Get<TextureData>().Clone(textureData);
            this.textureData = textureData;

            if (maskIn.IsConnected)
            {
                var mask = new Mask();
                maskIn.Get<Mask>().Clone(mask);
                outputMask = mask;
            }

            placementsPoints = new List<Vector2Int>();

            // The count comes from Placements Count when connected, otherwise from Fill
            // Percentage; with neither connected no point is placed.
            var placementsCount = 0;
            
            if (placementsCountIn.IsConnected)
            {
                placementsCount = placementsCountIn.Get<int>();
            }
            else if (fillPercentageIn.IsConnected)
            {
                // The percentage applies to the pixels available now: 2000 free pixels at 15 give
                // round(20 × 15) = 300. Calling GetAvailableTiles here also creates the
                // all-unmasked mask when no mask was connected.
                placementsCount = Mathf.RoundToInt((GetAvailableTiles().Count / 100f) * fillPercentageIn.Get<float>());
            }

            for (var i = 0; i < placementsCount; i++)
                Fill();

            textureOut.Set(() => this.textureData);
            maskOut.Set(() => outputMask);
            placementsOut.Set(() => placementsPoints.ToArray());
        }
        
        private List<int> GetAvailableTiles()
        {
            var availableTiles = new List<int>();

            if (outputMask != null)
            {
                availableTiles.AddRange(outputMask.UnmaskedPoints);
            }
            else
            {
                outputMask ??= new Mask();

                // With no mask yet, every pixel index becomes a candidate and is unmasked in a new
                // mask; after a Fill the merged mask is set, so later calls take the first branch.
                for (var i = 0; i < textureData.Width * textureData.Height; i++)
                {
                    availableTiles.Add(i);
                    outputMask?.UnmaskPoint(i);
                }
            }
            
            return availableTiles;
        }

        private void Fill()
        {
            var rng = Get<Services.Rng>();
            var fillColor = fillColorIn.Get<Color32>();
            var tiles = GetAvailableTiles();

            // Shuffling with the Rng service and taking the first entry picks one free pixel at
            // random; an empty list ends this placement with no change.
            tiles.Shuffle(rng);

            if (tiles.Count <= 0) return;
            
            var target = tiles.First();
            
            outputMask?.MaskPoint(target);

            // Indices run row by row: with width 50, index 123 is (23, 2).
            var p = new Vector2Int(target % textureData.Width, target / textureData.Width);
            
            placementsPoints.Add(p);
            
            var littleMask = new TextureData();
            littleMask.Set(textureData.Width, textureData.Height);
            var littleMaskTexture = littleMask;
            
            // The circle is first drawn on a blank scratch texture only to learn which pixels it
            // covers; the real texture shows it only when Circle Color is connected.
            littleMaskTexture.DrawCircles(new[] { p }, circleRadius, maskColor, new List<Vector2Int>());

            if (circleColorIn.IsConnected)
            {
                textureData.DrawCircles(new[] { p }, circleRadius, circleColor, new List<Vector2Int>());
            }
            
            // Written after the circle so the placed pixel keeps the draw colour.
            textureData.Colors[target] = fillColor;
            
            var invertedMask = new Mask();
            
            // Pixels left at alpha zero on the scratch texture lie outside the circle; merged with
            // the current mask, they become the candidates for the next placement.
            for (var i = 0; i < littleMaskTexture.Colors.Length; i++)
            {
                if (littleMaskTexture.Colors[i].a == 0)
                {
                    invertedMask.UnmaskPoint(i);
                }
            }

            var mergedMask = new Mask();
            outputMask?.Merge(invertedMask, mergedMask);
            outputMask = mergedMask;
        }
    }
}

/*
 * Copies the input texture, and the input mask when one is connected, then makes random placements
 * for six colour/count/radius inputs in order, input 1 first. Each placement picks a random
 * still-available pixel, optionally draws circles around it and paints the pixel itself with that
 * input's colour. It then narrows the available set using an area of the shared offset radius
 * around the point. The changed texture, the resulting mask and the placement points are published
 * on the outputs.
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
    [ScriptNode("Randomly Fill Texture With Circles Many", "Textures")]
    public class RandomlyFillTextureWithCirclesManyNode : ProcessorNode
    {
        [SerializeReference] [InPort("Texture", typeof(TextureData), true)] private InPort textureIn;
        
        [SerializeReference] [InPort("Mask", typeof(Mask))] private InPort maskIn;
        
        // Variables
        [SerializeReference] [InPort("Input 1", typeof(ColorCountRadius))] private InPort input1In;
        [SerializeReference] [InPort("Input 2", typeof(ColorCountRadius))] private InPort input2In;
        [SerializeReference] [InPort("Input 3", typeof(ColorCountRadius))] private InPort input3In;
        [SerializeReference] [InPort("Input 4", typeof(ColorCountRadius))] private InPort input4In;
        [SerializeReference] [InPort("Input 5", typeof(ColorCountRadius))] private InPort input5In;
        [SerializeReference] [InPort("Input 6", typeof(ColorCountRadius))] private InPort input6In;
        [SerializeReference] [InPort("Circle Offset Radius", typeof(int), true)] private InPort circleOffsetRadiusIn;
        [SerializeReference] [InPort("Circle Offset Color", typeof(Color32))] private InPort circleOffsetColorIn;
        [SerializeReference] [InPort("Circle Draw Color", typeof(Color32))] private InPort circleDrawColorIn;
        
        // Outputs
        [SerializeReference] [OutPort("Texture", typeof(TextureData))] private OutPort textureOut;
        [SerializeReference] [OutPort("Mask", typeof(Mask))] private OutPort maskOut;
        [SerializeReference] [OutPort("Placements", typeof(Vector2Int[]))] private OutPort placementsOut;
        
        private TextureData textureData;
        private Mask outputMask;
        private List<Vector2Int> placementsPoints;
        private int circleOffsetRadius;
        private Color32 circleColor;
        private Color32 maskColor;

        protected override void OnProcess()
        {
            // The offset radius is shared by all six inputs; only the visible circle radius comes
            // from each input.
            circleOffsetRadius = circleOffsetRadiusIn.Get<int>();
            circleColor = circleDrawColorIn.Get<Color32>();
            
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
            // Without a connected offset colour a fixed colour with alpha 1 is used; Fill finds
            // the drawn area by non-zero alpha.
            maskColor = circleOffsetColorIn.IsConnected ? circleOffsetColorIn.Get<Color32>() : new Color32(5, 5, 5, 1);
            
            var input1 = input1In.Get<ColorCountRadius>();
            var input2 = input2In.Get<ColorCountRadius>();
            var input3 = input3In.Get<ColorCountRadius>();
            var input4 = input4In.Get<ColorCountRadius>();
            var input5 = input5In.Get<ColorCountRadius>();
            var input6 = input6In.Get<ColorCountRadius>();

            // Inputs are served in order, so earlier ones pick first; once no tiles remain each
            // Fill call returns at once, and later inputs place fewer points than their counts.
            for (var i = 0; i < input1.Count; i++)
                Fill(input1.Color, input1.Radius);

            for (var i = 0; i < input2.Count; i++)
                Fill(input2.Color, input2.Radius);
            
            for (var i = 0; i < input3.Count; i++)
                Fill(input3.Color, input3.Radius);
            
            for (var i = 0; i < input4.Count; i++)
                Fill(input4.Color, input4.Radius);
            
            for (var i = 0; i < input5.Count; i++)
                Fill(input5.Color, input5.Radius);
            
            for (var i = 0; i < input6.Count; i++)
                Fill(input6.Color, input6.Radius);

            textureOut.Set(() => this.textureData);
            maskOut.Set(() => outputMask);
            placementsOut.Set(() => placementsPoints.ToArray());
        }
        
        /// <summary>
        /// Candidates are the unmasked points of the current mask; with no mask yet, one is created
        /// with every pixel index unmasked, so the first Fill sees the whole texture.
        /// </summary>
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

                for (var i = 0; i < textureData.Width * textureData.Height; i++)
                {
                    availableTiles.Add(i);
                    outputMask?.UnmaskPoint(i);
                }
            }
            
            return availableTiles;
        }

        private void Fill(Color32 fillColor, int circleDrawRadius)
        {
            var rng = Get<Services.Rng>();
            var tiles = GetAvailableTiles();

            // Shuffling with the node's Rng service and taking the first entry picks one available
            // pixel at random.
            tiles.Shuffle(rng);

            if (tiles.Count <= 0) return;
            
            var target = tiles.First();
            
            outputMask?.MaskPoint(target);

            // Pixel indices run row by row, so with a width of 64 index 130 becomes (2, 2).
            var p = new Vector2Int(target % textureData.Width, target / textureData.Width);
            
            placementsPoints.Add(p);
            
            var littleMask = new TextureData();
            littleMask.Set(textureData.Width, textureData.Height);
            var littleMaskTexture = littleMask;
            
            // The offset circle goes on a blank scratch texture of the same size only to find its
            // footprint; the real texture shows it only when the offset colour port is connected.
            littleMaskTexture.DrawCircles(new[] { p }, circleOffsetRadius, maskColor, new List<Vector2Int>());

            if (circleOffsetColorIn.IsConnected)
            {
                textureData.DrawCircles(new[] { p }, circleOffsetRadius, maskColor, new List<Vector2Int>());
            }
            
            if (circleDrawColorIn.IsConnected)
            {
                textureData.DrawCircles(new[] { p }, circleDrawRadius, circleColor, new List<Vector2Int>());
            }
            
            // The centre pixel is written last, so it keeps the fill colour even where a circle
            // covered it.
            textureData.Colors[target] = fillColor;
            
            var invertedMask = new Mask();
            
            // Scratch pixels still at alpha zero lie outside the offset circle; merged with the
            // current mask, the result becomes the available set for the next Fill.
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

/*
 * Mirrors rectangles inside the box from the origin to the largest xMax and yMax among them.
 * IsInverseX flips their vertical positions and IsInverseY their horizontal ones. The results are
 * written back into the array read from the input and published, and the extent stays in the
 * public Height and Width fields.
 */
using System;
using System.Linq;
using SyveZo.ScriptGraph;
using UnityEngine;

namespace SyveZo.MapGraph
{
    [Serializable] 
    [ScriptNode("Reverse Rectangles", "Map")]
    public class ReverseRectangles : ProcessorNode
    {
        // ports
        [SerializeReference] [InPort("IsInverseX", typeof(bool), true)] private InPort isInverseXIn;
        [SerializeReference] [InPort("IsInverseY", typeof(bool), true)] private InPort isInverseYIn;
        [SerializeReference] [InPort("Rectangles", typeof(RectInt[]), true)] private InPort rectanglesIn;

        [SerializeReference] [OutPort("Rectangles", typeof(RectInt[]))]
        private OutPort rectanglesOut;
        
        private RectInt[] rectangles;

        public int Height;
        public int Width;
        public RectInt[] Rects => rectangles;

        protected override void OnProcess()
        {
            bool inverseX = isInverseXIn.Get<bool>();
            bool inverseY = isInverseYIn.Get<bool>();
            rectangles = rectanglesIn.Get<RectInt[]>();

            // The extent is taken from the input itself; an empty array has an extent of zero and
            // is passed on empty.
            Height = rectangles.DefaultIfEmpty().Max(x => x.yMax);
            Width = rectangles.DefaultIfEmpty().Max(x => x.xMax);
            
            for (int i = 0; i < rectangles.Length; i++)
            {
                var rect = rectangles[i];
                
                var rectPosition = rect.position;
                var rectSize = rect.size;

                if (inverseX)
                {
                    // Reflects the span within 0..Height: with Height 10, a rectangle at y 2 of
                    // height 3 (rows 2 to 5) moves to y 5 (rows 5 to 8).
                    rectPosition.y = Height - rectPosition.y - rectSize.y;
                }
                
                if (inverseY)
                {
                    // The same reflection within 0..Width on the x axis.
                    rectPosition.x = Width - rectPosition.x - rectSize.x;
                }

                rectangles[i] = new RectInt(rectPosition, rectSize);
            }
            
            rectanglesOut.Set(() => rectangles);
        }
    }
}

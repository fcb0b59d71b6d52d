/*
 * Script-graph node that combines a color, a count and a radius from three input ports into one
 * ColorCountRadius on its output port.
 */
using UnityEngine;
using SyveZo.ScriptGraph;

namespace SyveZo.MapGraph {
    [System.Serializable]
    [ScriptNode("Colors Counts Radius", "Custom", true)]
    public class ColorCountRadiusNode : ProcessorNode {

        [InPort("Color", typeof(Color32))]
        [SerializeReference]
        InPort color;
        [InPort("Count", typeof(int))]
        [SerializeReference]
        InPort count;
        [InPort("Radius", typeof(int))]
        [SerializeReference]
        InPort radius;

        [OutPort("Output", typeof(ColorCountRadius))]
        [SerializeReference]
        OutPort colorAndCount;

        protected override void OnProcess() {
            // Passes a delegate, so the three inputs are read when it is invoked, not while
            // OnProcess runs.
            colorAndCount.Set(() => {
                return new ColorCountRadius(
                    color.Get<Color32>(),
                    count.Get<int>(),
                    radius.Get<int>());
            });
        }
    }
}

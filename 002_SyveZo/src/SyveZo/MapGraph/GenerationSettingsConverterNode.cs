/*
 * Script graph node that unpacks a MapGenerationSettings asset into four separate outputs: grid
 * size, margin, texture size and maximum room size.
 */
using SyveZo.ScriptGraph;
using Plugins.SyveZo.MapGraph;
using UnityEngine;

namespace SyveZo.MapGraph
{
    [System.Serializable, ScriptNode("MapSettingsConverter", "Map")]
    public class GenerationSettingsConverterNode : ProcessorNode
    {
        [SerializeReference, InPort("MapGenerationSettings", typeof(MapGenerationSettings))]
        private InPort mapSettingsIn;
        [SerializeReference, OutPort("RoomsGridSize", typeof(int))]
        private OutPort roomsGridSizeOut;
        [SerializeReference, OutPort("MapMargin", typeof(int))]
        private OutPort mapMarginOut;
        [SerializeReference, OutPort("TextureSize", typeof(Vector2Int))]
        private OutPort textureSizeOut;
        [SerializeReference, OutPort("RoomsMaxSize", typeof(Vector2Int))]
        private OutPort RoomsMaxSizeOut;

        protected override void OnProcess()
        {
            var mapSettings = mapSettingsIn.Get<MapGenerationSettings>();
            
            // Each output gets a lambda that reads the settings property when invoked, instead of
            // a value copied now. With default settings, the TextureSize lambda yields (180, 180).
            roomsGridSizeOut.Set(() =>  mapSettings.RoomsGridSize);
            mapMarginOut.Set(() =>  mapSettings.MapMargin);
            textureSizeOut.Set(() =>  mapSettings.TextureSize);
            RoomsMaxSizeOut.Set(() =>  mapSettings.RoomsMaxSize);
        }
    }
}

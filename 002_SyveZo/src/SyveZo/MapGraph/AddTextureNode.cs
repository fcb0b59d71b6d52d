/*
 * Overlays the second texture input onto the first: every add-texture pixel whose alpha is above
 * zero replaces the pixel at the same index. The writes go into the colour array taken from the
 * first input, and that same object is published on the output.
 */
using System;
using SyveZo.ScriptGraph;
using UnityEngine;

namespace SyveZo.MapGraph
{
    [Serializable]
    [ScriptNode("Add Texture", "Textures")]
    public class AddTextureNode : ProcessorNode
    {
        [SerializeReference] [InPort("Texture", typeof(TextureData), true)] private InPort textureIn;
        [SerializeReference] [InPort("Add texture", typeof(TextureData), true)] private InPort addTextureIn;
        [SerializeReference] [OutPort("Texture", typeof(TextureData))] private OutPort textureOut;
        
        private TextureData textureData;
        
        protected override void OnProcess()
        {
            TextureData inputTexture = textureIn.Get<TextureData>();
            TextureData inputAddTexture = addTextureIn.Get<TextureData>();

            // Both inputs must hold the same pixel count; otherwise the overlay is skipped and the
            // first input passes through unchanged.
            if (inputTexture.Colors.Length == inputAddTexture.Colors.Length)
            {
                for (var i = 0; i < inputAddTexture.Colors.Length; i++)
                {
                    Color32 color = inputAddTexture.Colors[i];
                    
                    // A pixel is copied when it is not fully transparent, whatever its colour.
                    if (color.a > 0)
                    {
                        inputTexture.Colors[i] = inputAddTexture.Colors[i];
                    }
                }
            }

            textureData = inputTexture;
            textureOut.Set(() => textureData);
        }
    }
}

/*
 * Replaces pixels of the find colour that differ from both vertical neighbours, the pixels above
 * and below in the same column, with the replace colour. The work is done on a temporary Texture2D
 * built from a clone of the input and then converted back to a TextureData. When both colours are
 * equal the input is passed on with a warning.
 */
using System;
using SyveZo.Extensions;
using SyveZo.ScriptGraph;
using SyveZo.Services;
using UnityEngine;

namespace SyveZo.MapGraph
{
    [Serializable]
    [ScriptNode("Replace Alone Pixel", "Custom")]
    public class ReplaceAlonePixel : ProcessorNode
    {
        [SerializeReference] [InPort("Texture", typeof(TextureData), true)] private InPort textureIn;

        // Variables
        [SerializeReference] [InPort("Find", typeof(Color32))] private InPort findColorIn;
        [SerializeReference] [InPort("Replace", typeof(Color32))] private InPort replaceColorIn;

        // Outputs
        [SerializeReference] [OutPort("Texture", typeof(TextureData))] private OutPort textureOut;

        private TextureData textureData;

        protected override void OnProcess()
        {
            var instance = Get<IInstanceProvider>();
            Color32 findColor = findColorIn.Get<Color32>();
            Color32 replaceColor = replaceColorIn.Get<Color32>();

            if (findColor.IsEqualTo(replaceColor))
            {
                Debug.LogWarning("Find and replace colors are the same for Replace Color node, nothing will change.");
                textureOut.Set(() => textureIn.Get<TextureData>());

                return;
            }

            textureData = instance.Get<TextureData>();
            textureIn.Get<TextureData>().Clone(textureData);

            var texture = textureData.ToTexture2D();

            for (var i = 0; i < texture.width; i++)
            {
                for (var j = 0; j < texture.height; j++)
                {
                    Color check = texture.GetPixel(i, j);

                    // The find colour is compared as an opaque colour with its alpha ignored, and
                    // the checks on j rule out the first and last rows, which are never replaced.
                    if (check == new Color(findColor.r / 255f, findColor.g / 255f, findColor.b / 255f) &&
                        j < texture.height - 1 && 
                        texture.GetPixel(i, j + 1) != check && 
                        j > 0 && 
                        texture.GetPixel(i, j - 1) != check)
                            texture.SetPixel(i, j, replaceColor);
                }
            }

            texture.Apply();

            textureData = instance.Get<TextureData>();
            TextureData.CreateFromTexture(textureData, texture);
            // The Texture2D is a native Unity object, so it is destroyed once its pixels have been
            // copied back.
            UnityEngine.Object.Destroy(texture);

            textureOut.Set(() => textureData);
        }
    }
}

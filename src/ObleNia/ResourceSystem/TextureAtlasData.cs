/*
 * Carries one atlas through loading. A background decode task produces it, and applying it yields
 * the textures, including the optional alpha texture, plus the materials and raw sprite lines used
 * to build sprites.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public class TextureAtlasData
    {
        public string textureName;
        public byte[] textureBytes;
        public UnmanagedMemHolder textureBytesHolder;
        public Texture2D texture;
        
        public string alphaTextureName;
        public UnmanagedMemHolder alphaTextureBytesHolder;
        public Texture2D alphaTexture;

        public List<string> spritesRawData;
        public Material materialUI;
        public Material materialSprite;
        public string langCode;
        public GraphResourcesFormats textureFormat;
    }
}

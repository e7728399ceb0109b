/*
 * Holds a named set of fur textures. It passes null as the base texture argument and tags itself
 * as the Fur type, keeping the actual layers in Textures. Dispose releases every layer in array
 * order.
 */
using MadMan3D.Rendering.DeviceManager;
using Microsoft.Xna.Framework.Graphics;

namespace MadMan3D.Rendering.DeviceManager.MadTextureManager
{
    class MadFurTexture : MadTexture
    {
        public Texture[] Textures;

        public MadFurTexture(string Name, Texture[] Textures)
            : base(Name, null, TextureManager.TextureTypes.Fur)
        {
            this.Textures = Textures;
        }

        public override void Dispose()
        {
            // Each element is disposed, so every slot must hold a texture.
            for (int i = 0; i < Textures.Length; i++)
            {
                Textures[i].Dispose();
            }
            Textures = null;
        }

        public override void OnDeviceLost()
        {
        }

        public override void OnDeviceReset(GraphicsDevice device)
        {
        }
    }
}

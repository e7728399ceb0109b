using System.IO;
using Base3DWrappers;

namespace MadMan3D.Definitions.MadSplatter
{
    /// <summary>
    /// A splat of the named texture, Radius wide at Position. It spreads from nothing to Radius
    /// over SpreadTime seconds after a Reset (Spread is the share reached).
    /// </summary>
    public class Splatter
    {
        public Vector3Class Position = Vector3Class.Create();
        public float Radius;
        private float SpreadTime;
        private float Age;
        private string TextureName;
        private int TextureID = -1;

        public Splatter(BinaryReader breader, RenderControllerInterface RenderController)
        {
            Radius = breader.ReadSingle();
            SpreadTime = breader.ReadSingle();
            TextureName = DefinitionsIO.ReadName(breader);
            if (!string.IsNullOrEmpty(TextureName))
            {
                TextureID = RenderController.LoadStandardTexture(ref TextureName);
            }
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Radius);
            bwriter.Write(SpreadTime);
            DefinitionsIO.WriteName(bwriter, TextureName);
        }

        /// <summary>
        /// The share of Radius reached so far, from 0 to 1.
        /// </summary>
        public float Spread
        {
            get { return SpreadTime > 0 && Age < SpreadTime ? Age / SpreadTime : 1; }
        }

        public void Animate(float SecondsElapsed)
        {
            Age += SecondsElapsed;
        }

        public void Reset()
        {
            Age = 0;
        }

        public void Dispose(RenderControllerInterface RenderController)
        {
            if (TextureID >= 0)
            {
                RenderController.FreeTexture(TextureID);
                TextureID = -1;
            }
        }
    }
}

using Base3DWrappers;

namespace MadMan3D.Definitions.MadMaterial
{
    /// <summary>
    /// Surface material: diffuse colour, specular strength and sharpness, emissive strength, and
    /// the colour and strength of the edge fall-off.
    /// </summary>
    public class MaterialClass
    {
        public ColorClass Diffuse = ColorClass.CreateAs_White();
        public ColorClass FallOffDiffuse = ColorClass.CreateAs_Black();
        public float Specular = 0;
        public float Emissive = 0;
        public float SpecularSharpness = 1;
        public float FallOffMultiplier = 0;

        /// <summary>
        /// A new white material, so a caller may change it freely.
        /// </summary>
        public static MaterialClass DefaultMaterial
        {
            get { return new MaterialClass(); }
        }
    }
}

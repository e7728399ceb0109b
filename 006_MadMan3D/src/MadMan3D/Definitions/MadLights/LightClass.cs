/*
 * Holds one light's colours, strengths, attenuation, placement and flags, and moves them through a
 * fixed binary layout. The reader constructor and Write walk the same fields in the same order:
 * three colours, five floats, three attenuation values, position, direction and two flags. A
 * change to one of them must be made in the other. CloneFrom copies a source's values into this
 * light's own colour and vector objects instead of taking the source's references.
 */
using System.IO;
using Base3DWrappers;
using Utilities;

namespace MadMan3D.Definitions.MadLights
{
    /// <summary>
    /// A light: colours in 0..255 scaled by PowerMultiplier * ExtraMultiplier / 255, distance
    /// attenuation (constant, linear, quadratic), and for a spot light its direction and cone
    /// half-angles in radians.
    /// </summary>
    public class LightClass
    {
        /// <summary>
        /// Field initializers run before any constructor body, so the reader constructor fills
        /// these objects and the attenuation array in place rather than creating new ones.
        /// </summary>
        public ColorClass Ambient = new ColorClass(255, 40, 40, 40);
        public ColorClass Diffuse = ColorClass.CreateAs_White();
        public ColorClass Specular = ColorClass.CreateAs_White();
        public float PowerMultiplier = 1.0f;
        public float ExtraMultiplier = 1.0f;
        public float AreaRadius = 1.0f;
        public float AngleMax = 0.0f;
        public float AngleMin = 0.0f;
        /// <summary>
        /// Constant, linear and quadratic terms in that order; the default 1, 0, 0 gives a light
        /// that does not fade with distance.
        /// </summary>
        public float[] Attenuation = new float[] { 1, 0, 0 };
        public Vector3Class Position = Vector3Class.Create(0, 100, 0);
        public Vector3Class Direction = Vector3Class.Create(0, -1, 0);
        public bool IsDirectional = false;
        public bool IsLocal = false;

        /// <summary>
        /// Private, so outside code gets a light only from the two factory properties or from a
        /// stream.
        /// </summary>
        private LightClass()
        {
        }

        /// <summary>
        /// A new global light: white, from above, not fading with distance.
        /// </summary>
        public static LightClass DefaultLight
        {
            // Each get builds a fresh instance, so changes made by one caller never reach another.
            get { return new LightClass(); }
        }

        /// <summary>
        /// A new local point light at the origin that fades with distance.
        /// </summary>
        public static LightClass DefaultLightLocal
        {
            get
            {
                LightClass Result = new LightClass();
                Result.Position.SetValue(0, 0, 0);
                Result.Attenuation = new float[] { 1, 0.1f, 0.01f };
                Result.IsLocal = true;
                return Result;
            }
        }

        public LightClass(BinaryReader breader)
        {
            SerialUtilities.ReadColor(breader, Ambient);
            SerialUtilities.ReadColor(breader, Diffuse);
            SerialUtilities.ReadColor(breader, Specular);
            PowerMultiplier = breader.ReadSingle();
            ExtraMultiplier = breader.ReadSingle();
            AreaRadius = breader.ReadSingle();
            AngleMax = breader.ReadSingle();
            AngleMin = breader.ReadSingle();
            // Exactly three values are read, matching the three that Write writes.
            for (int i = 0; i < 3; i++)
            {
                Attenuation[i] = breader.ReadSingle();
            }
            SerialUtilities.ReadVector3(breader, Position);
            SerialUtilities.ReadVector3(breader, Direction);
            IsDirectional = breader.ReadBoolean();
            IsLocal = breader.ReadBoolean();
        }

        public void Write(BinaryWriter bwriter)
        {
            SerialUtilities.Write(bwriter, Ambient);
            SerialUtilities.Write(bwriter, Diffuse);
            SerialUtilities.Write(bwriter, Specular);
            bwriter.Write(PowerMultiplier);
            bwriter.Write(ExtraMultiplier);
            bwriter.Write(AreaRadius);
            bwriter.Write(AngleMax);
            bwriter.Write(AngleMin);
            for (int i = 0; i < 3; i++)
            {
                bwriter.Write(Attenuation[i]);
            }
            SerialUtilities.Write(bwriter, Position);
            // A null direction is written as straight down, so the stream always holds a direction
            // for the reader to fill.
            SerialUtilities.Write(bwriter, Direction ?? Vector3Class.Create(0, -1, 0));
            bwriter.Write(IsDirectional);
            bwriter.Write(IsLocal);
        }

        public void CloneFrom(LightClass Source)
        {
            Ambient.SetValue(Source.Ambient);
            Diffuse.SetValue(Source.Diffuse);
            Specular.SetValue(Source.Specular);
            PowerMultiplier = Source.PowerMultiplier;
            ExtraMultiplier = Source.ExtraMultiplier;
            AreaRadius = Source.AreaRadius;
            AngleMax = Source.AngleMax;
            AngleMin = Source.AngleMin;
            // Copies into this light's existing three-element array, so the two lights never share
            // attenuation values.
            Source.Attenuation.CopyTo(Attenuation, 0);
            Position.SetValue(Source.Position);
            if (Source.Direction != null)
            {
                // Creates a direction only if this light has none; a null source direction leaves
                // this light's direction as it was.
                Direction = Direction ?? Vector3Class.Create();
                Direction.SetValue(Source.Direction);
            }
            IsDirectional = Source.IsDirectional;
            IsLocal = Source.IsLocal;
        }
    }
}

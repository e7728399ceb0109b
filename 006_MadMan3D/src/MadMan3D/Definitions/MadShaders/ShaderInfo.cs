/*
 * Holds the draw state of one object and saves and restores it as a binary block in a fixed field
 * order, which the reading constructor and Write must both keep. Copying goes through the same
 * path: Serialized writes the source into a memory stream and the reading constructor reads it
 * back, so only saved fields, plus EffectName, carry over. Initialize turns the stored names and
 * enums into renderer IDs, and Dispose hands those IDs back to the same controller and sets them
 * to -1. The renderer-facing constructors can run Initialize directly, or a caller can run it
 * later.
 */
using System.IO;
using Base3DWrappers;
using Utilities;
using MadMan3D.Definitions.MadMaterial;
using MadMan3D.Definitions.MadMesh;

namespace MadMan3D.Definitions.MadShaders
{
    /// <summary>
    /// How one object is drawn: its effect, mesh and textures (IDs from the renderer, -1 for
    /// none), material, alpha, depth and cull state, the pass it draws in, bones and animated
    /// texture timing. The *Update flags tell the renderer which state to upload on the next
    /// draw. Initialize loads the effect, mesh and named textures; Dispose frees them.
    /// </summary>
    public class ShaderInfo
    {
        /// <summary>
        /// These defaults are what a shader made with the empty constructor draws with: the
        /// standard material effect on a box primitive.
        /// </summary>
        public StandardShaders Effect = StandardShaders.StandardMaterial;
        public MadPrimitives MeshPrimitive = MadPrimitives.Box;
        public string MeshName, BaseTextureName, AnimatedTextureName;
        public DrawOrder AlphaSort = DrawOrder.Initial;
        public CullMode CullMode = CullMode.CullCounterClockwiseFace;
        public ZBuffer ZBuffer = ZBuffer.ReadWrite;
        public MaterialClass MaterialStruct = new MaterialClass();
        public MatrixClass[] Bones;
        public bool[] LightIntersections = new bool[4];
        public int[] LightIntersectionIndices = new int[4];

        public int EffectID = -1, MeshID = -1, ObjectID;
        public int BaseTextureID = -1, AnimatedTextureID = -1, BumpAnimatedTextureID = -1, BumpMapTextureID = -1,
            EmissiveTextureID = -1, EnvironmentTextureID = -1, EnvironmentTextureMapID = -1, FurTextureID = -1,
            MergeTextureID = -1, SpecularTextureID = -1, AlphaMapID = -1;
        public int Pass = 0, TotalPasses = 1;
        public int LightIntersectionCount, MaxLightIntersection;
        public int CurrentLetter, AlphabetSize, Font_Columns, Font_LettersPerColumn;

        public float Alpha = 1, AlphaTest = -1, AlphaMapMultiplier = 1;
        public float CurentTime, Duration, frameRate = 1;
        public float BumpCurentTime, BumpDuration, BumpFrameRate = 1;
        public float EnvironmentMapLerpVal, FurWidth, ShadowIntensity, SplatterIntensity;
        public float TextureScaling_X = 1, TextureScaling_Y = 1, TextureVelocity_X, TextureVelocity_Y;
        public float Warp, WarpBrightness = 1, Font_LowerOffset, Font_UpperOffset;

        public bool AlphaBlend, LightingOn = true, RenderWireFrame, ShadowDrawn;
        /// <summary>
        /// These start true, so a new or copied shader uploads all of this state on its first draw.
        /// </summary>
        public bool AlphaUpdate = true, AnimatedTextureUpdate = true, BoneUpdate = true, DepthTextureUpdate = true,
            InitialBoneUpdate = true, MaterialUpdate = true, TextureUpdate = true, WorldUpdate = true;

        /// <summary>
        /// This is private and outside the binary form. The copy constructor carries it over by
        /// hand, and Initialize uses it to choose the custom effect load.
        /// </summary>
        private string EffectName;

        public ShaderInfo()
        {
        }

        /// <summary>
        /// Fields are read in the exact order Write writes them. A field added to one must be added
        /// at the same place in the other, or every later value shifts.
        /// </summary>
        public ShaderInfo(BinaryReader breader)
        {
            Effect = (StandardShaders)breader.ReadInt32();
            MeshPrimitive = (MadPrimitives)breader.ReadInt32();
            MeshName = DefinitionsIO.ReadName(breader);
            BaseTextureName = DefinitionsIO.ReadName(breader);
            AnimatedTextureName = DefinitionsIO.ReadName(breader);
            AlphaSort = (DrawOrder)breader.ReadInt32();
            CullMode = (CullMode)breader.ReadInt32();
            ZBuffer = (ZBuffer)breader.ReadInt32();
            Pass = breader.ReadInt32();
            TotalPasses = breader.ReadInt32();
            // Only the bone count is stored, not the matrices. -1 (written for null) leaves Bones
            // null, 0 gives an empty array, and 3 gives three identity matrices.
            int BoneCount = breader.ReadInt32();
            if (BoneCount >= 0)
            {
                Bones = new MatrixClass[BoneCount];
                for (int i = 0; i < BoneCount; i++)
                {
                    Bones[i] = MatrixClass.CreateFromIdentity();
                }
            }
            AlphaBlend = breader.ReadBoolean();
            LightingOn = breader.ReadBoolean();
            SerialUtilities.ReadColor(breader, MaterialStruct.Diffuse);
            SerialUtilities.ReadColor(breader, MaterialStruct.FallOffDiffuse);
            MaterialStruct.Specular = breader.ReadSingle();
            MaterialStruct.Emissive = breader.ReadSingle();
            MaterialStruct.SpecularSharpness = breader.ReadSingle();
            MaterialStruct.FallOffMultiplier = breader.ReadSingle();
            // Sixteen floats are read in a fixed slot order that matches Write's array. State not
            // listed, such as the bump timing, CurentTime and Font_UpperOffset, is not stored and
            // keeps its default.
            float[] Values = new float[16];
            for (int i = 0; i < Values.Length; i++)
            {
                Values[i] = breader.ReadSingle();
            }
            Alpha = Values[0]; AlphaTest = Values[1]; AlphaMapMultiplier = Values[2]; Duration = Values[3];
            frameRate = Values[4]; EnvironmentMapLerpVal = Values[5]; FurWidth = Values[6]; ShadowIntensity = Values[7];
            SplatterIntensity = Values[8]; TextureScaling_X = Values[9]; TextureScaling_Y = Values[10]; TextureVelocity_X = Values[11];
            TextureVelocity_Y = Values[12]; Warp = Values[13]; WarpBrightness = Values[14]; Font_LowerOffset = Values[15];
        }

        /// <summary>
        /// With Initialize false, the IDs stay -1 until Initialize is called.
        /// </summary>
        public ShaderInfo(RenderControllerInterface RenderController, BinaryReader breader, bool Initialize)
            : this(RenderController, breader, Initialize, null)
        {
        }

        /// <summary>
        /// EffectName, when given, names a custom copy of the effect that every shader with that
        /// name shares.
        /// </summary>
        public ShaderInfo(RenderControllerInterface RenderController, BinaryReader breader, bool Initialize, string EffectName)
            : this(breader)
        {
            this.EffectName = EffectName;
            if (Initialize)
            {
                this.Initialize(RenderController);
            }
        }

        /// <summary>
        /// A copy of Source with its own material and bones; with Initialize it loads its own
        /// references to the effect, mesh and textures.
        /// </summary>
        public ShaderInfo(ShaderInfo Source, bool Initialize, RenderControllerInterface RenderController)
            : this(Serialized(Source))
        {
            // EffectName is not in the binary form, so it is copied here. Other unsaved state,
            // such as IDs, update flags and bone values, comes back at its default.
            EffectName = Source.EffectName;
            if (Initialize)
            {
                this.Initialize(RenderController);
            }
        }

        private static BinaryReader Serialized(ShaderInfo Source)
        {
            MemoryStream Stream = new MemoryStream();
            Source.Write(new BinaryWriter(Stream));
            // The stream is rewound so the reading constructor starts at Effect, the first value
            // written.
            Stream.Position = 0;
            return new BinaryReader(Stream);
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write((int)Effect);
            bwriter.Write((int)MeshPrimitive);
            DefinitionsIO.WriteName(bwriter, MeshName);
            DefinitionsIO.WriteName(bwriter, BaseTextureName);
            DefinitionsIO.WriteName(bwriter, AnimatedTextureName);
            bwriter.Write((int)AlphaSort);
            bwriter.Write((int)CullMode);
            bwriter.Write((int)ZBuffer);
            bwriter.Write(Pass);
            bwriter.Write(TotalPasses);
            // -1 marks no bone array, so a null Bones round-trips as null rather than as an empty
            // array.
            bwriter.Write(Bones == null ? -1 : Bones.Length);
            bwriter.Write(AlphaBlend);
            bwriter.Write(LightingOn);
            SerialUtilities.Write(bwriter, MaterialStruct.Diffuse);
            SerialUtilities.Write(bwriter, MaterialStruct.FallOffDiffuse);
            bwriter.Write(MaterialStruct.Specular);
            bwriter.Write(MaterialStruct.Emissive);
            bwriter.Write(MaterialStruct.SpecularSharpness);
            bwriter.Write(MaterialStruct.FallOffMultiplier);
            // This order must match the Values indices in the reading constructor: Alpha is slot 0
            // and Font_LowerOffset is slot 15.
            foreach (float Value in new float[] { Alpha, AlphaTest, AlphaMapMultiplier, Duration, frameRate, EnvironmentMapLerpVal,
                FurWidth, ShadowIntensity, SplatterIntensity, TextureScaling_X, TextureScaling_Y, TextureVelocity_X,
                TextureVelocity_Y, Warp, WarpBrightness, Font_LowerOffset })
            {
                bwriter.Write(Value);
            }
        }

        /// <summary>
        /// Loads the effect, the mesh (MeshName when set, else MeshPrimitive), the base texture
        /// and the animated texture frames; an animated texture without a Duration runs one
        /// frame per frameRate seconds.
        /// </summary>
        public void Initialize(RenderControllerInterface RenderController)
        {
            // When EffectName is set, the effect is loaded as a custom one under that name;
            // otherwise the plain load for Effect is used.
            EffectID = EffectName == null ? RenderController.LoadEffect(Effect) : RenderController.LoadEffect(Effect, true, EffectName);
            // The ref load may rewrite MeshName, and a later Write stores that rewritten name.
            MeshID = string.IsNullOrEmpty(MeshName) ? RenderController.LoadMesh(MeshPrimitive) : RenderController.LoadMesh(ref MeshName);
            if (!string.IsNullOrEmpty(BaseTextureName))
            {
                BaseTextureID = RenderController.LoadStandardTexture(ref BaseTextureName);
            }
            if (!string.IsNullOrEmpty(AnimatedTextureName))
            {
                // The animated frames load as a fur texture with 0 layers, and GetFrameCount on
                // the returned ID gives the number of frames.
                AnimatedTextureID = RenderController.LoadFurTexture(ref AnimatedTextureName, 0);
                // Duration is derived only when it is missing: 12 frames at frameRate 0.5 give 6
                // seconds. Once set it is positive and is written, so copies keep it.
                if (Duration <= 0)
                {
                    Duration = RenderController.GetFrameCount(AnimatedTextureID) * frameRate;
                }
            }
        }

        public void Dispose(RenderControllerInterface RenderController)
        {
            // Each resource is freed only when its ID is not -1. Other texture IDs, such as bump,
            // emissive or specular, are not freed here.
            if (EffectID >= 0) RenderController.FreeEffect(EffectID);
            if (MeshID >= 0) RenderController.FreeMesh(MeshID);
            // A BaseTextureID with no BaseTextureName was not loaded by Initialize, so it is
            // neither freed nor reset here.
            if (BaseTextureID >= 0 && !string.IsNullOrEmpty(BaseTextureName)) RenderController.FreeTexture(BaseTextureID);
            if (AnimatedTextureID >= 0) RenderController.FreeTexture(AnimatedTextureID);
            // Resetting to -1 means a second Dispose frees nothing, and Initialize can load
            // everything again.
            EffectID = MeshID = AnimatedTextureID = -1;
            if (!string.IsNullOrEmpty(BaseTextureName)) BaseTextureID = -1;
        }
    }
}

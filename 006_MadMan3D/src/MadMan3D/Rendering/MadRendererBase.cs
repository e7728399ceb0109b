/*
 * Wraps reference-counted loading of meshes, textures, effects and render targets for an abstract
 * renderer, and keeps the GPU state it shares in static fields: one DeviceManager, a shared
 * effect, the camera, and timed fog and depth-blur blends. Initialize creates or reuses the
 * DeviceManager, then SubInitialize builds the camera and shared effect before OnReset. Each
 * frame, Update adds up time; PreRender closes an unfinished frame, resets counters, applies a
 * pending resize, updates the camera, pushes shared constants through CommitChanges and steps the
 * fog and depth-blur blends. The StandardRender-family helpers cache the effect, pass, cull and
 * z-buffer state to skip redundant device changes, and EndRender marks the frame finished.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Threading;

using MadMan3D.Rendering.DeviceManager;
using MadMan3D.Rendering.DeviceManager.MadEffectManager;
using MadMan3D.Rendering.DeviceManager.MadMeshManager;
using MadMan3D.Rendering.DeviceManager.MadTextureManager;
using MadMan3D.Rendering.DeviceManager.MadRTSManager;

using MadMan3D.Definitions;
using MadMan3D.Definitions.MadLights;
using MadMan3D.Definitions.MadShaders;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadSplatter;
using MadMan3D.Definitions.MadDepthBlur;
using MadMan3D.Definitions.MadFog;

using Base3DWrappers;

using CullMode = MadMan3D.Definitions.MadShaders.CullMode;

#endregion

namespace MadMan3D.Rendering
{
    public abstract partial class MadRendererBase : RenderControllerInterface
    {
        #region Private variables

        /// <summary>
        /// Negative half-pixel offsets, derived from the device resolution on the first
        /// CommitChanges and uploaded to the shared effect.
        /// </summary>
        private static float HalfPixelSizeX;
        private static float HalfPixelSizeY;


        /// <summary>
        /// Uploaded as a float to the shared effect; GetLoadedMeshNames also uses it as the loop
        /// bound over MadPrimitives values.
        /// </summary>
        public const int MaxEmissive = 10;
        protected const int MaxSpecularPower = 50;
        protected const float MaxLight = 5.0f;
        /// <summary>
        /// Size of one instanced batch: the static instancing arrays hold this many entries, and
        /// box primitives are built or written with this many instances.
        /// </summary>
        protected const int MaxInstancedCount = 48;


        /// <summary>
        /// Static, so every renderer instance shares the loader; each Initialize call replaces it.
        /// </summary>
        protected static BinaryContentLoaderInterface BinaryContentLoader;
        /// <summary>
        /// Shared by all renderer instances and created only by the first Initialize call; later
        /// calls reuse it even if they pass a different GraphicsDevice.
        /// </summary>
        internal static DeviceManager.DeviceManager DeviceManager = null;

        /// <summary>
        /// Index of the shared effect in the EffectManager, loaded once in SubInitialize; camera
        /// matrices, fog, global light and frame constants are written to it.
        /// </summary>
        protected static int SharedEffect;
        protected static RenderCameraManager camera;

        /// <summary>
        /// Holds the total of the working counters from the previous frame, copied in PreRender
        /// just before they are zeroed.
        /// </summary>
        protected int debugRenderCount = 0;
        protected int debugRenderCount_toshadow = 0;
        protected int debugRenderCount_withshadow = 0;
        protected int debugRenderCount_fulllighting = 0;
        protected int[] debugRenderCount_fulllighting_lightcount = new int[10];
        protected int debugRenderCount_splatter = 0;
        protected int debugRenderCount_alphablended = 0;
        protected int debugRenderCount_imagewarp = 0;
        protected int debugRenderCount_position = 0;
        protected int debugRenderCount_post = 0;
        /// <summary>
        /// Sums the per-pass counters for the frame in progress; the per-light-count array is not
        /// part of the sum.
        /// </summary>
        protected int debugRenderCount_working
        {
            get
            {
                return debugRenderCount_toshadow + debugRenderCount_withshadow
                    + debugRenderCount_fulllighting + debugRenderCount_splatter
                    + debugRenderCount_alphablended + debugRenderCount_position
                    + debugRenderCount_post + debugRenderCount_imagewarp;
            }
        }

        /// <summary>
        /// Reports the previous frame's total, not the running count.
        /// </summary>
        public int DebugRenderCount
        {
            get { return debugRenderCount; }
        }

        /// <summary>
        /// Uploaded as a float to the shared effect on every CommitChanges, together with
        /// NonLogLuvDivisor.
        /// </summary>
        protected int LogLuvMode = 0;
        public float NonLogLuvDivisor = 4.0f;

        public DebugRenderModes DebugRenderMode = DebugRenderModes.None;

        public static string DebugString = "None";
        
        #endregion

        public enum DebugRenderModes { None, Scene_1_LightBlended, Scene_2_Shadowed, Scene_3_EdgeBlur,
        Scene_4_DepthNFog, Scene_5_AlphaBlended, Scene_6_Warped, ShadowMap, Diffuse, Position, Normal,
        Extras, SceneBlur0, SceneBlur, DiffuseLight, SpecularLight, LuminanceI, LuminanceFLast, LuminanceF,
        Glow, GlowBlur0, GlowBlur, EdgeDetect, AlphaBlend}

        /// <summary>
        /// Formats the live counters of the frame in progress; the argument order puts the position
        /// counter in slot five and image warp in slot six, matching the labels.
        /// </summary>
        public string GetDebugRenderCountText()
        {
            string temp = @"ToShadow : {0}
WithShadow : {1}
FullLit : {2}
Splatter : {3}
AlphaBlend : {4}
Position : {5}
ImageWarp : {6}
Post : {7}
";
            return string.Format(temp, debugRenderCount_toshadow, debugRenderCount_withshadow, debugRenderCount_fulllighting,
                debugRenderCount_splatter, debugRenderCount_alphablended, debugRenderCount_position, debugRenderCount_imagewarp,
                debugRenderCount_post);
        }

        public static Base3DWrappers.ColorClass WhiteColor = Base3DWrappers.ColorClass.CreateAs_White();
        public static Base3DWrappers.ColorClass BlackColor = Base3DWrappers.ColorClass.CreateAs_Black();

        public static Base3DWrappers.ColorClass NoColor = new Base3DWrappers.ColorClass(0, 0, 0, 0);
        //names mean for what log space the output should be in
        public static Base3DWrappers.ColorClass BlackColor_LOGLUV = new Base3DWrappers.ColorClass(127, 255, 255, 255 - 255);

        /// <summary>
        /// Scales x and y by 2 and leaves z alone, so geometry spanning -0.5 to 0.5 ends up
        /// spanning -1 to 1.
        /// </summary>
        public static MatrixClass FullScreenRenderWorld = MatrixClass.CreateAsScaling(2f, 2f, 1f);


        /// <summary>
        /// Stays at -1 by -1 until Initialize copies the back-buffer size into it; TrueResize
        /// updates it on each resize.
        /// </summary>
        protected static SizeClass BGSize = new SizeClass(-1, -1);



        /// <summary>
        /// SetGlobalLight copies into this object rather than replacing it, so a reference returned
        /// by GetGlobalLight sees later changes.
        /// </summary>
        protected static LightClass GlobalLight = LightClass.DefaultLight;

        private static bool InitialValueSet = false;
        /// <summary>
        /// Object IDs are split at half this value: shadow receivers get IDs below 64 and other
        /// objects get IDs from 64 up, as GetObjectID shows.
        /// </summary>
        protected static int MaxObjectIndex = 128;
        public static bool FlexibleRenderTargetCreation = false;

        /// <summary>
        /// Only RenderAvatar reads these static light values and hands them to the avatar renderer;
        /// they are separate from GlobalLight.
        /// </summary>
        public static Vector3Class AmbientLightColor = Vector3Class.Create(0.2f, 0.2f, 0.2f);
        public static Vector3Class LightColor = Vector3Class.Create(0.6f, 0.6f, 0.6f);

        public static Vector3Class AmbientLightColor_Last = Vector3Class.Create(0.2f, 0.2f, 0.2f);
        public static Vector3Class LightColor_Last = Vector3Class.Create(0.6f, 0.6f, 0.6f);

        public static Vector3Class LightDirection = Vector3Class.Create(-1, 0, 0);

        /// <summary>
        /// Scratch vector reused by SetGlobalLightEffect for the fixed attenuation value, so no new
        /// vector is allocated per call.
        /// </summary>
        protected static Vector3Class LightAttenVec = Vector3Class.Create();

        /// <summary>
        /// Pending size set by Resize and applied by TrueResize at the start of the next PreRender;
        /// null means no resize is waiting.
        /// </summary>
        protected Base3DWrappers.SizeClass ResizeRequest = null;





        /// <summary>
        /// Updated in place by UpdateNoLightVal and uploaded by SetGlobalLightEffect with a factor
        /// of 255 divided by NoLightDiffuseMultiplier.
        /// </summary>
        protected Base3DWrappers.ColorClass NoLightDiffuse = Base3DWrappers.ColorClass.CreateAs_White();
        protected float NoLightDiffuseMultiplier = 1.0f;

        /// <summary>
        /// CurrentFog is the live value; CurrentFog_0 and CurrentFog_1 are the start and target of
        /// a timed blend that UpdateDepthNFog steps once per PreRender.
        /// </summary>
        protected static FogInfo CurrentFog = new FogInfo();
        private static FogInfo CurrentFog_0 = new FogInfo();
        private static FogInfo CurrentFog_1 = new FogInfo();
        /// <summary>
        /// Both flags start true, so the first PreRender runs the blend logic once and uploads the
        /// initial fog.
        /// </summary>
        internal static bool DepthBlurUpdate = true;
        internal static bool FogUpdate = true;

        /// <summary>
        /// Same start, target and live layout as the fog fields, driven by SetDepthBlur and
        /// UpdateDepthNFog.
        /// </summary>
        internal static DepthBlur CurrentDepthBlur = new DepthBlur();
        private static DepthBlur CurrentDepthBlur_0 = new DepthBlur();
        private static DepthBlur CurrentDepthBlur_1 = new DepthBlur();

        /// <summary>
        /// SecondsElapsed is the frame delta taken in PreRender, AccumulatedSecondsElapsed gathers
        /// Update calls between frames, and TotalSecondsElapsed drives texture scrolling in
        /// SetAnimatedTexture.
        /// </summary>
        protected static float SecondsElapsed = 0.0f;
        private static float AccumulatedSecondsElapsed = 0.0f;
        private static float TotalSecondsElapsed = 0.0f;

        /// <summary>
        /// Cached shared-effect parameter handles, fetched on the first SetEffectPool_Camera call;
        /// Reload3D nulls the first one so they are fetched again from the reloaded effect.
        /// </summary>
        private EffectParameter SharedCamEffect_ViewProj3D = null;
        private EffectParameter SharedCamEffect_EyePos = null;
        private EffectParameter SharedCamEffect_InvViewProj3D = null;

        public bool HDREnabled = true;

        protected bool AlphaBlendEnabled;
        protected bool AlphaTestEnabled;
        protected bool ReflectionActive;

        private Dictionary<int, PlaneClass> clipPlanes = new Dictionary<int, PlaneClass>();
        private List<PlaneClass> currentClipPlanes = new List<PlaneClass>();

        /// <summary>
        /// Clamped by SetViewableWorld to at most 1000 units from the origin on each axis.
        /// </summary>
        protected static Vector3Class ViewableWorldMin = Vector3Class.Create(-1000, -1000, -1000);
        protected static Vector3Class ViewableWorldMax = Vector3Class.Create(1000, 1000, 1000);

        /// <summary>
        /// Static upload buffer for skinning; SetBones throws if an object has more than 50 bones,
        /// and entries past the current bone count keep values from earlier objects.
        /// </summary>
        private static Matrix[] BoneMatrices = new Matrix[50];

        /// <summary>
        /// Static batch buffers filled by StandardInstancedRender; a batch that is not full still
        /// uploads the whole array, but only the first entries are drawn.
        /// </summary>
        private static Matrix[] InstancedMatrices = new Matrix[MaxInstancedCount];
        private static Vector4[] InstancedMaterials = new Vector4[MaxInstancedCount];

        public bool DeviceIsLost { get { return DeviceManager.DeviceIsLost; } }

        public MadRendererBase()
        {
        }

        public void DebugResetTest()
        {
            DeviceManager.DebugResetTest();
        }

        /// <summary>
        /// Starts a frame, and the order of steps matters: close leftovers, reset counters, take
        /// the time delta, resize, update the camera, commit shared constants, then step the fog
        /// and depth-blur blends.
        /// </summary>
        public void PreRender()
        {
            // A frame that never reached EndRender still has an effect pass open and a scene
            // begun; both are ended here so Begin and End calls stay balanced.
            if (!RenderFinished)
            {
                EndActiveEffects();
                DeviceManager.EndScene();
            }
            // Snapshot the finished frame's total before zeroing the per-pass counters.
            debugRenderCount = debugRenderCount_working;
            debugRenderCount_toshadow = 0;
            debugRenderCount_withshadow = 0;
            debugRenderCount_fulllighting = 0;
            debugRenderCount_splatter = 0;
            debugRenderCount_alphablended = 0;
            debugRenderCount_imagewarp = 0;
            debugRenderCount_position = 0;
            debugRenderCount_post = 0;
            
            RenderFinished = false;

            // Everything accumulated since the last PreRender becomes this frame's delta and is
            // subtracted from the accumulator; for example, Update(0.016) and Update(0.017) give a
            // delta of 0.033 and leave 0 behind.
            SecondsElapsed = AccumulatedSecondsElapsed;
            AccumulatedSecondsElapsed -= SecondsElapsed;



            // Resizing happens before Camera.Update and CommitChanges so both already see the new
            // resolution.
            if (ResizeRequest != null)
            {
                TrueResize();
            }

            Camera.Update();

            // Force is false; the overload ignores the flag in the body below, and it re-reads
            // cull and z-buffer state through OnCommit.
            CommitChanges(false);

            // Runs after CommitChanges, so fog values written here reach the shared effect at its
            // next commit.
            UpdateDepthNFog();

            // Object IDs restart every frame; see GetObjectID for the sequence.
            CurrentShadowIndex = 0;
            
        }

        public SizeClass Resolution { get { return DeviceManager.Resolution; } }

        public void CommitChanges() { CommitChanges(false); }

        public LightClass GetGlobalLight()
        {
            return GlobalLight;
        }



        /// <summary>
        /// Asks the DeviceManager's sub-managers to check for disposal; the overload below passes
        /// name lists for meshes and textures to keep.
        /// </summary>
        public void Flush()
        {
            DeviceManager.SubManagement_DisposalCheck();
        }

        public void Flush(string[] Keep_Meshes, string[] Keep_StandardTextures, string[] Keep_FurTextures, string[] Keep_CubeTextures)
        {
            DeviceManager.SubManagement_DisposalCheck(Keep_Meshes, Keep_StandardTextures, Keep_FurTextures, Keep_CubeTextures);
        }

        /// <summary>
        /// Clamps each axis to plus or minus 1000; for example, a min of (-5000, 0, -20) becomes
        /// (-1000, 0, -20) and a max of (5000, 50, 2000) becomes (1000, 50, 1000). Min and max are
        /// not checked against each other.
        /// </summary>
        public void SetViewableWorld(Vector3Class NewViewableWorldMin, Vector3Class NewViewableWorldMax)
        {
            float bck = 1000.0f;
            ViewableWorldMin.SetValue(Math.Max(NewViewableWorldMin.X, -bck), Math.Max(NewViewableWorldMin.Y, -bck), Math.Max(NewViewableWorldMin.Z, -bck));
            ViewableWorldMax.SetValue(Math.Min(NewViewableWorldMax.X, bck), Math.Min(NewViewableWorldMax.Y, bck), Math.Min(NewViewableWorldMax.Z, bck));
        }

        /// <summary>
        /// Parses raw mesh data straight from the content file under the mesh manager lock, without
        /// registering a mesh or changing any reference count; CreateByteMeshFile uses it.
        /// </summary>
        public MeshData GetMeshData(string MeshName)
        {
            lock (DeviceManager.MeshManager)
            {
                BinaryReader br = BinaryContentLoader.LoadContent(DeviceManager.MeshManager.GetFileName(ref MeshName));
                MeshData Result = new MeshData(br, false, false);
                br.Close();

                return Result;
            }
        }

        public RenderCameraManager Camera
        {
            get { return camera; }
        }


        public void ClearTarget(Base3DWrappers.ColorClass ClearColor)
        {
            DeviceManager.ClearTarget(ClearColor);
        }

        public void ClearZBuffer()
        {
            DeviceManager.ClearZBuffer(1);
        }

        /// <summary>
        /// Each call adds one reference, whether the mesh was cached or created, so it needs a
        /// matching FreeMesh.
        /// </summary>
        public int LoadMesh(MadPrimitives MeshPrimitive)
        {
            // In byte-load mode primitives come from files named Primitives\Name; boxes are loaded
            // with MaxInstancedCount instances so instanced rendering can draw them, and every
            // other primitive with one.
            if (BinaryContentLoader.MeshByteLoad)
            {
                String defaultname = GetPrimitiveMeshName(MeshPrimitive);
                if (MeshPrimitive == MadMan3D.Definitions.MadMesh.MadPrimitives.Box)
                    return LoadMesh(ref defaultname, MaxInstancedCount);
                else
                    return LoadMesh(ref defaultname, 1);
            }
            else
            {
                lock (DeviceManager.MeshManager)
                {
                    Utilities.TimeProbe.start("MeshLoad");
                    // Otherwise the primitive is generated in code and cached under its bare enum
                    // name, always built with MaxInstancedCount instances.
                    String name = MeshPrimitive.ToString();
                    int Index = DeviceManager.MeshManager.GetIndex(ref name);
                    if (Index < 0)
                    {
                        Index = DeviceManager.MeshManager.CreateMesh(DeviceManager, MeshPrimitive, MaxInstancedCount);
                    }
                    DeviceManager.MeshManager.IncrRef(Index);
                    Utilities.TimeProbe.end("MeshLoad", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                    return Index;
                }
            }
        }

        /// <summary>
        /// Sets the static grid parameters, then loads the Grid primitive; for example, UnitSize
        /// 0.5 and 10 columns give a 5 by 5 grid with 10 rows and 10 columns. Outside byte-load
        /// mode the mesh is cached under the name Grid, so a call while a grid is still loaded
        /// returns that grid and only adds a reference.
        /// </summary>
        public int CreateGrid(float UnitSize, int Columns)
        {
            MeshManager.Grid_x_size = Columns * UnitSize;
            MeshManager.Grid_y_size = Columns * UnitSize;
            MeshManager.Grid_columns = Columns;
            MeshManager.Grid_rows = Columns;
            return LoadMesh(MadMan3D.Definitions.MadMesh.MadPrimitives.Grid);
        }

        public int LoadMesh(ref String MeshName)
        {
            return LoadMesh(ref MeshName, 1);
        }

        /// <summary>
        /// Gets or creates a mesh by name and adds one reference. The name is lowercased and
        /// written back through ref, so "Rock" and "rock" share one cache entry and the caller sees
        /// the lowercase name.
        /// </summary>
        public int LoadMesh(ref String MeshName, int InstanceCount)
        {
            Utilities.TimeProbe.start("MeshLoad_Outer");

            // Waits while another loader holds the global load lock; with a sleep duration of zero
            // or less the loop spins without sleeping.
            while (Base3DWrappers.GlobalTempValues.GlobalLoadLock)
            {
                if (Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration > 0)
                {
                    System.Threading.Thread.Sleep(Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration);
                }
            }
            lock (DeviceManager.MeshManager)
            {
                Utilities.TimeProbe.start("MeshLoad");
                MeshName = MeshName.ToLower();
                int Index = DeviceManager.MeshManager.GetIndex(ref MeshName);
                if (Index < 0)
                {
                    string MeshFileName = DeviceManager.MeshManager.GetFileName(ref MeshName);

                    bool ByteMeshLoad = BinaryContentLoader.MeshByteLoad;
                    // Byte mesh files get an endian-specific file name; the swap flag is true only
                    // on big-endian hosts.
                    if (ByteMeshLoad)
                    {
                        MeshFileName = MeshData.ConvertFilename(MeshFileName, !BitConverter.IsLittleEndian);
                    }

                    using (BinaryReader br = BinaryContentLoader.LoadContent(MeshFileName))
                    {
                        // Only the byte path uses InstanceCount; the parsed path adds the mesh
                        // without it.
                        if (ByteMeshLoad)
                        {
                            MadMesh3D.ByteMeshData3D MeshData = new MadMesh3D.ByteMeshData3D(br, ref MeshName);
                            Index = MeshData.AddMeshToDeviceManager(DeviceManager, InstanceCount);
                        }
                        else
                        {
                            MadMesh3D.MeshData3D MeshData = new MadMesh3D.MeshData3D(br, ByteMeshLoad, ref MeshName, true);
                            Index = MeshData.AddMeshToDeviceManager(DeviceManager);
                        }
                        br.Close();
                    }
                }
                // Incremented for both cache hits and new meshes, so reference counts match the
                // number of LoadMesh calls.
                DeviceManager.MeshManager.IncrRef(Index);
                Utilities.TimeProbe.end("MeshLoad", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                Utilities.TimeProbe.end("MeshLoad_Outer", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                return Index;
            }
        }

        /// <summary>
        /// Each LoadMesh call needs one FreeMesh with the returned ID.
        /// </summary>
        public void FreeMesh(int MeshID)
        {
            lock (DeviceManager.MeshManager)
            {
                DeviceManager.MeshManager.DecrRef(MeshID);
            }
        }

        /// <summary>
        /// Get-or-create by name followed by one added reference; it locks the whole DeviceManager,
        /// while its callers already hold the TextureManager lock.
        /// </summary>
        private int ActualLoadTexture(ref string TextureName, int MipLevels, TextureManager.TextureTypes Type)
        {
            lock (DeviceManager)
            {
                int Index = DeviceManager.TextureManager.GetIndex(ref TextureName);

                if (Index < 0)
                {
                    string FileName = DeviceManager.TextureManager.GetFileName(ref TextureName, Type);
                    Index = DeviceManager.TextureManager.CreateTexture(ref TextureName, ref FileName, Type, this.FileLoadingMode);
                }

                DeviceManager.TextureManager.IncrRef(Index);
                return Index;
            }
        }

        /// <summary>
        /// Unlike the overload that takes MipLevels, this one does not wait on GlobalLoadLock
        /// before locking the texture manager.
        /// </summary>
        public int LoadStandardTexture(ref String TextureName)
        {
            Utilities.TimeProbe.start("TextureLoad_Outer");
            lock (DeviceManager.TextureManager)
            {
                Utilities.TimeProbe.start("TextureLoad");
                int Result = ActualLoadTexture(ref TextureName, 0, TextureManager.TextureTypes.Standard);
                
                Utilities.TimeProbe.end("TextureLoad", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                Utilities.TimeProbe.end("TextureLoad_Outer", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                return Result;
            }
        }

        /// <summary>
        /// Non-ref wrapper so callers can pass a literal; any change the managers make to the name
        /// is discarded.
        /// </summary>
        public int LoadStandardTexture(String TextureName, int MipLevels) { return LoadStandardTexture(ref TextureName, MipLevels); }
        public int LoadStandardTexture(ref String TextureName, int MipLevels)
        {
            Utilities.TimeProbe.start("TextureLoad_Outer");
            while (Base3DWrappers.GlobalTempValues.GlobalLoadLock)
            {
                if (Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration > 0)
                {
                    System.Threading.Thread.Sleep(Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration);
                }
            }
            lock (DeviceManager.TextureManager)
            {
                Utilities.TimeProbe.start("TextureLoad");
                int Result = ActualLoadTexture(ref TextureName, MipLevels, TextureManager.TextureTypes.Standard);
                Utilities.TimeProbe.end("TextureLoad", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                                
                


                Utilities.TimeProbe.end("TextureLoad_Outer", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                return Result;
            }
        }

        /// <summary>
        /// Same get-or-create-and-reference pattern as standard textures, but uses the Cube file
        /// name and cube creation path.
        /// </summary>
        public int LoadCubeMapTexture(ref String MapName)
        {
            Utilities.TimeProbe.start("TextureLoad_Outer");
            while (Base3DWrappers.GlobalTempValues.GlobalLoadLock)
            {
                if (Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration > 0)
                {
                    System.Threading.Thread.Sleep(Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration);
                }
            }
            lock (DeviceManager.TextureManager)
            {
                Utilities.TimeProbe.start("TextureLoad");
                int Index = DeviceManager.TextureManager.GetIndex(ref MapName);
                if (Index < 0)
                {
                    string FileName = DeviceManager.TextureManager.GetFileName(ref MapName, TextureManager.TextureTypes.Cube);
                    try
                    {
                        Index = DeviceManager.TextureManager.CreateCubeTexture(ref MapName, ref FileName, FileLoadingMode);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                DeviceManager.TextureManager.IncrRef(Index);                
                Utilities.TimeProbe.end("TextureLoad", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                Utilities.TimeProbe.end("TextureLoad_Outer", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                return Index;
            }
        }

        public int LoadFurTexture(ref String FurName, int Layers) { return LoadFurTexture(ref FurName, Layers, 0); }
        /// <summary>
        /// Any Layers value above zero throws NotImplementedException, so callers must pass zero or
        /// less; the two-argument overload passes MipLevels 0. SubSetAnimatedTexture and
        /// GetFrameCount treat these textures as frame sequences.
        /// </summary>
        public int LoadFurTexture(ref String FurName, int Layers, int MipLevels)
        {
            if (Layers > 0)
            {
                throw new NotImplementedException();
            }

            Utilities.TimeProbe.start("TextureLoad_Outer");
            while (Base3DWrappers.GlobalTempValues.GlobalLoadLock)
            {
                if (Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration > 0)
                {
                    System.Threading.Thread.Sleep(Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration);
                }
            }
            lock (DeviceManager.TextureManager)
            {
                Utilities.TimeProbe.start("TextureLoad");
                int Index = DeviceManager.TextureManager.GetIndex(ref FurName);
                if (Index < 0)
                {
                    Index = DeviceManager.TextureManager.CreateFurTexture(ref FurName, MipLevels, TextureManager.TextureTypes.Fur, FileLoadingMode);
                }
                DeviceManager.TextureManager.IncrRef(Index);                
                Utilities.TimeProbe.end("TextureLoad", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                Utilities.TimeProbe.end("TextureLoad_Outer", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                return Index;
            }
        }

        /// <summary>
        /// Video textures are cached by name like the others, and GetVideoControl returns the
        /// playback interface for the index returned here.
        /// </summary>
        public int LoadVideoTexture(String VideoName)
        {
            Utilities.TimeProbe.start("TextureLoad_Outer");
            while (Base3DWrappers.GlobalTempValues.GlobalLoadLock)
            {
                if (Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration > 0)
                {
                    System.Threading.Thread.Sleep(Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration);
                }
            }
            lock (DeviceManager.TextureManager)
            {
                Utilities.TimeProbe.start("TextureLoad");
                int Index = DeviceManager.TextureManager.GetIndex(ref VideoName);
                if (Index < 0)
                {
                    string FileName = DeviceManager.TextureManager.GetFileName(ref VideoName, TextureManager.TextureTypes.Video);
                    Index = DeviceManager.TextureManager.CreateVideoTexture(ref VideoName, ref FileName, FileLoadingMode);
                }
                DeviceManager.TextureManager.IncrRef(Index);
                
                Utilities.TimeProbe.end("TextureLoad", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                Utilities.TimeProbe.end("TextureLoad_Outer", false, int.MaxValue, Utilities.TimeProbe.GetTimeInSeconds());
                return Index;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the index does not hold a video texture.
        /// </summary>
        public VideoTextureInterface GetVideoControl(int VIndex)
        {
            return (MadVideoTexture)DeviceManager.TextureManager[VIndex];
        }

        /// <summary>
        /// Shorter overloads default to a black clear color, no multisampling, and the device's
        /// current multisample quality.
        /// </summary>
        internal int CreateRenderTargetTexture(String UniqueName, int Width, int Height, int MipLevels, SurfaceFormat Format)
        {
            return CreateRenderTargetTexture(UniqueName, Width, Height, MipLevels, Format, BlackColor);
        }


        internal int CreateRenderTargetTexture(String UniqueName, int Width, int Height, int MipLevels, SurfaceFormat Format, Base3DWrappers.ColorClass ClearColor)
        {
            return CreateRenderTargetTexture(UniqueName, Width, Height, MipLevels, Format, ClearColor, MultiSampleType.None, Device.PresentationParameters.MultiSampleQuality);
        }

        /// <summary>
        /// Creates the target, binds it to slot 0 so it can be cleared, then binds null, which
        /// returns slot 0 to the back buffer, so calling this during a pass replaces whatever
        /// target was bound. A null ClearColor skips the clear. One reference is added.
        /// </summary>
        internal int CreateRenderTargetTexture(String UniqueName, int Width, int Height, int MipLevels, SurfaceFormat Format, Base3DWrappers.ColorClass ClearColor, MultiSampleType MultiSampleType, int MultiSampleQuality)
        {
            lock (DeviceManager.TextureManager)
            {
                int Result = DeviceManager.TextureManager.CreateRenderTarget(ref UniqueName, Width, Height, MipLevels, Format, MultiSampleType, MultiSampleQuality);

                DeviceManager.Device.SetRenderTarget(0, DeviceManager.TextureManager[Result].AsRenderTarget.RenderTarget);
                if (ClearColor != null)
                {
                    DeviceManager.ClearTargetAndZBuffer(ClearColor, 1);
                }
                DeviceManager.Device.SetRenderTarget(0, null);
                DeviceManager.TextureManager.IncrRef(Result);
                return Result;
            }
        }

        public void FreeTexture(int TextureID)
        {
            lock (DeviceManager.TextureManager)
            {
                DeviceManager.TextureManager.DecrRef(TextureID);
            }
        }


        /// <summary>
        /// Re-entering the same lock from FreeTexture works because Monitor locks are re-entrant on
        /// one thread.
        /// </summary>
        public void FreeTexture(int[] TextureIDs)
        {
            lock (DeviceManager.TextureManager)
            {
                foreach (int TexID in TextureIDs)
                {
                    FreeTexture(TexID);
                }
            }
        }



        /// <summary>
        /// Color format with one mip level, and no clear because the clear color is null.
        /// </summary>
        public int LoadRenderTarget(String Name, SizeClass Resolution)
        {
            return CreateRenderTargetTexture(Name, Resolution.Width, Resolution.Height, 1, SurfaceFormat.Color, null);
        }

        /// <summary>
        /// Resizes the existing target in place, so the texture ID stays valid.
        /// </summary>
        public void ReloadRenderTarget(int TexID, SizeClass Resolution)
        {
            lock (DeviceManager.TextureManager)
            {
                DeviceManager.TextureManager[TexID].AsRenderTarget.ResizeInstant(Device, Resolution.Width, Resolution.Height);
            }
        }

        public void FreeRTS(int RTSID)
        {
            lock (DeviceManager.RTSManager)
            {
                DeviceManager.RTSManager.DecrRef(RTSID);
            }
        }

        /// <summary>
        /// Preloads the base effect without adding a reference, then makes Count clones under the
        /// shared clone name and sets each clone's RefCount to 0, so LoadEffect with Custom and no
        /// ItemName can pick them up through GetNoReferenceIndex.
        /// </summary>
        public void PreLoadCustomEffect(StandardShaders Shader, int Count)
        {
            lock (DeviceManager.EffectManager)
            {
                string Name = Shader.ToString();

                int Index = DeviceManager.EffectManager.GetIndex(ref Name);
                if (Index < 0)
                {
                    Index = DeviceManager.EffectManager.LoadEffect(Shader);
                }

                string CustomName = Mad3DCollection.ClonedObject + Shader.ToString();

                for (int i = 0; i < Count; i++)
                {
                    int EffectIndex = DeviceManager.EffectManager.CloneEffect(Shader, Index, CustomName);
                    DeviceManager.EffectManager[EffectIndex].RefCount = 0;
                }
            }
        }

        public int LoadEffect(StandardShaders Shader)
        {
            return LoadEffect(Shader, false, null);
        }
        /// <summary>
        /// Returns the base shader effect or, if Custom is set, a clone of it; only the returned
        /// index gets a reference. In the custom case the base effect is loaded if needed but not
        /// referenced.
        /// </summary>
        public int LoadEffect(StandardShaders Shader, bool Custom, String ItemName)
        {
            while (Base3DWrappers.GlobalTempValues.GlobalLoadLock)
            {
                if (Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration > 0)
                {
                    System.Threading.Thread.Sleep(Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration);
                }
            }

            lock (DeviceManager.EffectManager)
            {
                String Name = Shader.ToString();
                int Index = DeviceManager.EffectManager.GetIndex(ref Name);
                if (Index < 0)
                {
                    // In file-loading mode the effect is created through CreateEffect, otherwise
                    // through LoadEffect.
                    if (FileLoadingMode)
                    {
                        Index = DeviceManager.EffectManager.CreateEffect(Shader);
                    }
                    else
                    {
                        Index = DeviceManager.EffectManager.LoadEffect(Shader);
                    }
                }

                if (Custom)
                {
                    int Result = -1;
                    String CustomName = Mad3DCollection.ClonedObject + Shader.ToString();
                    // With an ItemName, every caller passing the same item shares one clone named
                    // ClonedObject + shader + "_" + item. Without one, an unreferenced clone is
                    // reused when the lookup finds one, and otherwise a new clone is made.
                    if (!string.IsNullOrEmpty(ItemName))
                    {
                        CustomName += "_" + ItemName;
                        Result = DeviceManager.EffectManager.GetIndex(ref CustomName);
                    }
                    else
                    {
                        Result = DeviceManager.EffectManager.GetNoReferenceIndex(CustomName);
                    }
                    if (Result < 0)
                    {
                        Index = DeviceManager.EffectManager.CloneEffect(Shader, Index, CustomName);
                    }
                    else
                    {
                        Index = Result;
                    }
                    
                }

                DeviceManager.EffectManager.IncrRef(Index);

                return Index;
            }
        }

        public void FreeEffect(int EffectID)
        {
            lock (DeviceManager.EffectManager)
            {
                DeviceManager.EffectManager.DecrRef(EffectID);
            }
        }

        /// <summary>
        /// The camera null check makes only the first renderer instance create the static camera
        /// and load the shared effect; every instance still runs OnReset.
        /// </summary>
        protected virtual void SubInitialize()
        {
            if (camera == null)
            {
                CameraInfo DefaultCamera = new CameraInfo();
                camera = new RenderCameraManager(DefaultCamera);
                SharedEffect = LoadEffect(StandardShaders.SharedEffect);
            }

            OnReset();
        }

        public virtual void SetGlobalLight(LightClass NewGlobalLight)
        {
            GlobalLight.CloneFrom(NewGlobalLight);
        }

        internal Texture QuickTex(int index) { return DeviceManager.TextureManager[index].Texture; }
        internal RenderTarget2D QuickTarget(int index) { return DeviceManager.TextureManager[index].AsRenderTarget.RenderTarget; }

        /// <summary>
        /// Writes the camera matrices into the shared effect, sets the half-pixel and limit
        /// constants once, writes the per-frame constants, resets the cached draw state through
        /// OnCommit, and finally commits the shared effect.
        /// </summary>
        public void CommitChanges(bool Force)
        {
            SetEffectPool_Camera(DeviceManager.EffectManager[SharedEffect]);

            if (!InitialValueSet)
            {


                // For example, a 1280 by 720 resolution gives -0.000390625 and about -0.000694;
                // InitialValueSet keeps these from being recomputed on later commits.
                HalfPixelSizeX = -0.5f / (float)DeviceManager.Resolution.Width;
                HalfPixelSizeY = -0.5f / (float)DeviceManager.Resolution.Height;

                DeviceManager.EffectManager[SharedEffect].SetValue("HalfPixelSizeX", HalfPixelSizeX);
                DeviceManager.EffectManager[SharedEffect].SetValue("HalfPixelSizeY", HalfPixelSizeY);
                DeviceManager.EffectManager[SharedEffect].SetValue("MaxEmissive", (float)MaxEmissive);
                DeviceManager.EffectManager[SharedEffect].SetValue("MaxSpecularPower", (float)MaxSpecularPower);

                InitialValueSet = true;
            }

            DeviceManager.EffectManager[SharedEffect].SetValue("ElapsedSeconds", SecondsElapsed);
            
            DeviceManager.EffectManager[SharedEffect].SetValue("LogLuvMode", (float)LogLuvMode);
            DeviceManager.EffectManager[SharedEffect].SetValue("NonLogLuvDivisor", this.NonLogLuvDivisor);

            DeviceManager.EffectManager[SharedEffect].SetValue("MaxObjectID", (float)MaxObjectIndex);
            // Integer division happens before the float cast: 128 / 2 gives 64, the upper bound
            // for the shadow IDs made in GetObjectID.
            DeviceManager.EffectManager[SharedEffect].SetValue("MaxShadowID", (float)(MaxObjectIndex / 2));
            
            
            OnCommit();


            DeviceManager.EffectManager[SharedEffect].CommitChanges();

        }

        /// <summary>
        /// Forgets the cached effect and pass and re-reads cull and z-buffer state from the device,
        /// so the next SetEffect, SetCullMode and SetZBuffer compare against real device state. An
        /// effect that was still open is not ended here.
        /// </summary>
        private void OnCommit()
        {
            currentCullMode = DeviceManager.CullingMode;
            CurrentEffect = -1;
            CurrentPass = -1;
            currentZBuffer = GetZBuffer();
        }

        /// <summary>
        /// Also clears the static MyMesh.CurrentMesh after a reset, resize or reload.
        /// </summary>
        protected virtual void OnReset()
        {
            OnCommit();
            MyMesh.CurrentMesh = null;
        }

        public virtual void UpdateNoLightVal(Base3DWrappers.ColorClass NoLightDiffuse, float NoLightDiffuseMultiplier)
        {
            this.NoLightDiffuse.SetValue(NoLightDiffuse);
            this.NoLightDiffuseMultiplier = NoLightDiffuseMultiplier;
        }

        /// <summary>
        /// Empty hooks that derived renderers may override.
        /// </summary>
        public virtual void BeginSetLights() { }

        public virtual void AddLight(LightClass Light) { }

        public virtual void BeginDepthBufferFill() { }

        public virtual void EndDepthBufferFill() { }

        /// <summary>
        /// This device-based path sets FileLoadingMode to false, which overrides the field's
        /// default of true.
        /// </summary>
        public void Initialize(GraphicsDevice GraphicsDevice, BinaryContentLoaderInterface BinaryContentLoader)
        {
            Initialize(GraphicsDevice, BinaryContentLoader, false);
        }

        private void Initialize(GraphicsDevice GraphicsDevice, BinaryContentLoaderInterface NewBinaryContentLoader, bool FileLoadingMode)
        {
            this.FileLoadingMode = FileLoadingMode;

            BinaryContentLoader = NewBinaryContentLoader;
            // Only the first Initialize builds the DeviceManager, but BGSize and SubInitialize run
            // on every call.
            if (DeviceManager == null)
            {
                DeviceManager = new DeviceManager.DeviceManager(GraphicsDevice, BinaryContentLoader, FileLoadingMode);
            }
            BGSize.SetValue(GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight);

            SubInitialize();
        }

        public void Initialize(SizeClass Resolution, IntPtr ViewPortHandle, BinaryContentLoaderInterface BinaryContentLoader)
        {
            Initialize(Resolution, ViewPortHandle, BinaryContentLoader, true);

        }

        public bool FileLoadingMode = true;
        /// <summary>
        /// Builds a windowed HiDef device on the given window handle with one back buffer, discard
        /// swapping, a 24-bit depth and 8-bit stencil buffer and no multisampling, then continues
        /// with the device-based Initialize.
        /// </summary>
        public void Initialize(SizeClass Resolution, IntPtr ViewPortHandle, BinaryContentLoaderInterface BinaryContentLoader, bool FileLoadingMode)
        {
            PresentationParameters param = new PresentationParameters();
            param.BackBufferCount = 1;
            param.IsFullScreen = false;
            param.SwapEffect = SwapEffect.Discard;
            param.BackBufferWidth = Resolution.Width;
            param.BackBufferHeight = Resolution.Height;
            param.AutoDepthStencilFormat = DepthFormat.Depth24Stencil8;
            param.EnableAutoDepthStencil = true;
            param.PresentationInterval = PresentInterval.Default;
            param.BackBufferFormat = SurfaceFormat.Unknown;
            param.MultiSampleType = MultiSampleType.None;


            param.DeviceWindowHandle = ViewPortHandle;
            GraphicsDevice theDev = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.HiDef, param);

            Initialize(theDev, BinaryContentLoader, FileLoadingMode);
        }

        /// <summary>
        /// Starts true so the first PreRender does not try to end a scene that was never begun.
        /// </summary>
        protected bool RenderFinished = true;

        /// <summary>
        /// Clip-plane slots that ClearCameraClipPlanes disables.
        /// </summary>
        List<int> CameraClipPlaneIndices = new List<int>();


        private bool DepthBlurUpdateFinished = true;

        /// <summary>
        /// Only records the request; the device is changed later by TrueResize inside PreRender. A
        /// copy is stored, so the caller may reuse its object, and a newer request replaces an
        /// older one.
        /// </summary>
        public void Resize(SizeClass Resolution)
        {
            if (Resolution == DeviceManager.Resolution)
            {
                return;
            }
            ResizeRequest = new SizeClass(Resolution.Width, Resolution.Height);
        }

        /// <summary>
        /// Setting Resolution on the DeviceManager resets the device; on failure the error is
        /// rethrown with a message and ResizeRequest stays set, so the next PreRender tries again.
        /// </summary>
        protected virtual void TrueResize()
        {
            BGSize.SetValue(ResizeRequest);
            try
            {
                DeviceManager.Resolution = ResizeRequest;
            }
            catch (Exception e)
            {
                throw new Exception("Could not reset device?!? " + e.Message);
            }
            OnReset();
            ResizeRequest = null;
        }

        public void Present()
        {
            DeviceManager.Device.Present();
        }

        /// <summary>
        /// A cached value of -1 means nothing is bound; OnCommit and EndActiveEffects return these
        /// fields to that value.
        /// </summary>
        int CurrentEffect = -1;
        int CurrentPass = -1;

        /// <summary>
        /// The casts from -1 make the first comparison after construction differ from any real
        /// mode, so the first SetZBuffer and SetCullMode always touch the device.
        /// </summary>
        ZBuffer currentZBuffer = (ZBuffer)(-1);
        CullMode currentCullMode = (CullMode)(-1);

        /// <summary>
        /// Scratch vector reused by SetAnimatedTexture for offset and scale, so no new vector is
        /// allocated per draw.
        /// </summary>
        Vector2Class tempV2 = new Vector2Class();



        /// <summary>
        /// The first call, or the first after Reload3D, fetches the parameter handles and also
        /// writes the 2D view-projection, its inverse and the Lighting2D flag; later calls only
        /// refresh the 3D matrices and eye position.
        /// </summary>
        internal void SetEffectPool_Camera(MadEffect Effect)
        {
            if (SharedCamEffect_ViewProj3D == null)
            {
                Effect.Effect.Parameters["ViewProj2D"].SetValue(Camera.ViewProj2D.BaseMatrix);
                Effect.Effect.Parameters["InvViewProj2D"].SetValue(Matrix.Invert(Camera.ViewProj2D.BaseMatrix));
                Effect.Effect.Parameters["Lighting2D"].SetValue(Lighting2D);
                SharedCamEffect_ViewProj3D = Effect.Effect.Parameters["ViewProj3D"];
                SharedCamEffect_EyePos = Effect.Effect.Parameters["EyePos"];
                SharedCamEffect_InvViewProj3D = Effect.Effect.Parameters["InvViewProj3D"];
            }

            SharedCamEffect_ViewProj3D.SetValue(Camera.ViewProjection.BaseMatrix);
            SharedCamEffect_EyePos.SetValue(Camera.Position.BaseVector);
            SharedCamEffect_InvViewProj3D.SetValue(Camera.InvViewProjection.BaseMatrix);
        }

        /// <summary>
        /// Does nothing until the handles exist; writes another camera's matrices into the shared
        /// effect, and they reach the GPU only when the shared effect is next committed.
        /// </summary>
        protected void SetEffectPool_Camera(CameraInfo Camera)
        {
            if (this.SharedCamEffect_ViewProj3D == null)
            {
                return;
            }
            SharedCamEffect_ViewProj3D.SetValue(Camera.ViewProjection.BaseMatrix);
            SharedCamEffect_EyePos.SetValue(Camera.Position.BaseVector);
            SharedCamEffect_InvViewProj3D.SetValue(Camera.InvViewProjection.BaseMatrix);
        }

        private bool Lighting2D = false;

        /// <summary>
        /// Stored as well as written immediately, so SetEffectPool_Camera can write it again after
        /// Reload3D.
        /// </summary>
        public void Set2DLightingMode(bool On)
        {
            Lighting2D = On;
            DeviceManager.EffectManager[SharedEffect].Effect.Parameters["Lighting2D"].SetValue(Lighting2D);
        }

        /// <summary>
        /// Fur names are de-duplicated, while the standard and cube lists below may repeat names;
        /// null slots are skipped and reference counts are not checked.
        /// </summary>
        public string[] GetLoadedFurTextureNames()
        {
            List<string> Results = new List<string>();
            foreach (MadTexture tex in DeviceManager.TextureManager.GetLoadedObjects())
            {
                if (tex != null)
                {
                    if (tex.TextureType == TextureManager.TextureTypes.Fur)
                    {

                        string temp = tex.Name;
                        if (!Results.Contains(temp))
                        {
                            Results.Add(temp);
                        }

                    }
                }
            }
            return Results.ToArray();
        }

        public string[] GetLoadedTextureNames()
        {
            List<string> Results = new List<string>();
            foreach (MadTexture tex in DeviceManager.TextureManager.GetLoadedObjects())
            {
                if(tex!=null)
                {
                    if (tex.TextureType == TextureManager.TextureTypes.Standard)
                    {
                        Results.Add(tex.Name);
                    }
                }

            }
            return Results.ToArray();
        }

        public string[] GetLoadedCubeTextureNames()
        {
            List<string> Results = new List<string>();
            foreach (MadTexture tex in DeviceManager.TextureManager.GetLoadedObjects())
            {
                if (tex != null)
                {
                    if (tex.TextureType == TextureManager.TextureTypes.Cube)
                    {
                        Results.Add(tex.Name);
                    }
                }

            }
            return Results.ToArray();
        }

        /// <summary>
        /// Lists only meshes with at least one reference, and skips any whose name matches the enum
        /// text of MadPrimitives values 0 to MaxEmissive - 1.
        /// </summary>
        public string[] GetLoadedMeshNames()
        {
            List<string> Results = new List<string>();
            foreach (MadMesh tex in DeviceManager.MeshManager.GetLoadedObjects())
            {
                if (tex != null)
                {

                    if (tex.RefCount >= 1)
                    {
                        bool FoundPrim = false;
                        for (int i = 0; i < MaxEmissive; i++)
                        {
                            string PrimName = ((MadPrimitives)i).ToString();
                            if (tex.Name == PrimName)
                            {
                                FoundPrim = true;
                                break;
                            }
                        }
                        if (!FoundPrim)
                        {
                            Results.Add(tex.Name);
                        }
                    }
                    
                }

            }
            return Results.ToArray();
        }

        /// <summary>
        /// After the effects reload, nulling the cached handle makes the next CommitChanges fetch
        /// fresh parameters and write the 2D camera values again.
        /// </summary>
        public void Reload3D()
        {
            DeviceManager.EffectManager.ReloadEffects();
            this.OnReset();
            SharedCamEffect_ViewProj3D = null;
        }

        
        public List<PlaneClass> ClipPlanes
        {
            get 
            {
                return currentClipPlanes;
            }
        }

        /// <summary>
        /// A negative result means no free clip slot; DisableClipPlane ignores negative indices, so
        /// the result can be passed back without a check.
        /// </summary>
        public int EnableClipPlane(PlaneClass ClipPlane)
        {
            return EnableClipPlane(ClipPlane, Camera.View, Camera.Projection);
        }

        public int EnableClipPlane(PlaneClass ClipPlane, MatrixClass View, MatrixClass Proj)
        {
            int Result = DeviceManager.GetFreeClipIndex();
            if (Result >= 0)
            {
                UpdateClipPlane(Result, ClipPlane, View, Proj);
            }

            return Result;
        }

        MatrixClass tempM1 = MatrixClass.Create();
        MatrixClass tempM2 = MatrixClass.Create();
        PlaneClass tempP = new PlaneClass();

        public void UpdateClipPlane(int Index, PlaneClass ClipPlane)
        {
            UpdateClipPlane(Index, ClipPlane, Camera.View, Camera.Projection);
        }

        /// <summary>
        /// Planes are transformed by the inverse transpose of the matrix applied to points; this
        /// builds (V⁻¹)ᵀ(P⁻¹)ᵀ, which equals ((VP)⁻¹)ᵀ under XNA's row-vector convention, moving
        /// the normalised plane into clip space before it goes to the device. It uses shared
        /// scratch fields.
        /// </summary>
        public void UpdateClipPlane(int Index, PlaneClass ClipPlane, MatrixClass View, MatrixClass Projection)
        {
            tempP.SetValue(ClipPlane);
            tempP.Normalize();

            tempM1.SetValue(View);
            tempM1.Invert();
            tempM1.Transpose();

            tempM2.SetValue(Projection);
            tempM2.Invert();
            tempM2.Transpose();

            MatrixClass.Multiply(tempM1, tempM2, tempM1);

            tempP.Transform(tempM1);

            DeviceManager.EnableClipPlane(Index, tempP);
        }

        public void DisableClipPlane(int Index)
        {
            if (Index < 0)
            {
                return;
            }
            DeviceManager.DisableClipPlane(Index);
        }

        protected void SetUpCameraClipPlanes()
        {
        }

        protected void SetUpShadowMapClipPlanes()
        {

        }

        /// <summary>
        /// Disables every recorded camera clip slot; the index list itself is kept.
        /// </summary>
        protected void ClearCameraClipPlanes()
        {
            foreach (int Index in CameraClipPlaneIndices)
            {
                DisableClipPlane(Index);
            }
        }

        #region Abstract Methods
        #region Render Start
        /// <summary>
        /// Derived renderers implement the pass stages below; StandardRender, StandardRenderGroup,
        /// StandardInstancedRender and PostProcessRender are the shared draw paths available to
        /// them.
        /// </summary>
        public abstract void RenderTargetRender_Begin(int RenderTarget, Base3DWrappers.ColorClass ClearColor, CameraInfo Camera, bool Reflection);
        public abstract void RenderTargetRender_End();
        public abstract void BeginRender_0_ShadowMap(Vector3Class Center);
        public abstract void BeginRender_0b_Reflections();

        public abstract void BeginRender_1_Scene(Base3DWrappers.ColorClass ClearColor);

        public abstract void BeginRender_2_SceneRedraw();

        public abstract void BeginRender_3_Lighting();

        public abstract void BeginRender_4_Splatter();

        public abstract void BeginRender_5_AlphaBlendedScene();

        public abstract void BeginRender_6_FinalImageWarping();

        public abstract void BeginRender_7_PostRendering();

        public abstract void BeginRender_StraightToPostRendering();

        public abstract void BeginRender_StraightToPostRendering(Base3DWrappers.ColorClass ClearColor);
        #endregion

        #region Renders
        /// <summary>
        /// Every standard draw path calls this after setting z-buffer and cull state and before
        /// binding the effect.
        /// </summary>
        internal abstract void PrepAlpha(ShaderInfo Info);

        public abstract void RenderLight(int MeshID, LightClass Light, MatrixClass MeshTransform);
        public abstract void RenderLight(ShaderInfo ShaderInfo, LightClass LightInfo, MatrixClass RenderWorld);

        public abstract void RenderSplatter(Splatter Splatter);

        public abstract void SetShadowMap(Base3DWrappers.Vector3Class ShadowLightPosition, Base3DWrappers.Vector3Class ShadowMapDimensions);

        public abstract void GetShadowMap(Base3DWrappers.Vector3Class Result_ShadowLightPosition, Base3DWrappers.Vector3Class Result_ShadowMapDimensions);
        public abstract void Render(ShaderInfo Info, MatrixClass World);
        public abstract void RenderGroup(List<ShaderInfo> Shaders, List<Base3DWrappers.MatrixClass> Worlds, int count);
        public abstract void InstancedRender(ShaderInfo Info, List<MatrixClass> Worlds, List<Base3DWrappers.Vector4Class> MaterialSet, int count);
        #endregion

        #endregion

        /// <summary>
        /// For a skybox, sets UseGlobalPosition on the item's effect and multiplies the caller's
        /// World in place by a translation to the camera position; for example, with the camera at
        /// (10, 2, 5) the box is moved by (10, 2, 5).
        /// </summary>
        public void Render(ShaderInfo Info, MatrixClass World, bool SkyBox)
        {
            if (SkyBox)
            {
                DeviceManager.EffectManager[Info.EffectID].SetValue("UseGlobalPosition", true);
                tempM1.SetAs_Translation(Camera.Position);
                World.SetAs_Multiply(World, tempM1);
            }

            Render(Info, World);
        }

        /// <summary>
        /// Uses the static ambient, light color and direction fields, not GlobalLight.
        /// </summary>
        public virtual void RenderAvatar(AvatarRenderer AvatarRenderer,
            List<Matrix> Bones_Render, AvatarExpression AvatarExpression,
            Base3DWrappers.Vector3Class AvatarPosition,
            bool[] IntersectingLights)
        {
            AvatarRenderer.AmbientLightColor = AmbientLightColor.BaseVector;
            AvatarRenderer.LightColor = LightColor.BaseVector;
            AvatarRenderer.LightDirection = LightDirection.BaseVector;

            AvatarRenderer.Draw(Bones_Render, AvatarExpression);
        }

        /// <summary>
        /// An item whose AlphaTest exceeds its Alpha draws nothing; for example, AlphaTest 0.5 and
        /// Alpha 0.3 skip the draw. Otherwise it sets device state, binds the effect, uploads only
        /// the flagged parameter groups, and commits only when at least one group was written.
        /// </summary>
        protected void StandardRender(ShaderInfo Info, MatrixClass World)
        {
            if (Info.AlphaTest > Info.Alpha)
            {
                return;
            }


            SetZBuffer(Info);
            SetCullMode(Info);




            PrepAlpha(Info);

            int EffectIndex = Info.EffectID;

            DeviceManager.WireFrameRendering = Info.RenderWireFrame;

            SetEffect(Info);
            bool rendered = false;
            if (Info.TextureUpdate)
            {
                SetTextures(Info);
                rendered = true;
            }
            // Material is also sent for shadow receivers already drawn into the shadow map, so the
            // ObjectID given during the shadow pass is uploaded with it.
            if (Info.MaterialUpdate || (Info.ShadowIntensity > 0 && Info.ShadowDrawn))
            {
                SetMaterial(Info.EffectID, Info);
                rendered = true;
            }

            if (Info.AlphaUpdate)
            {
                SetAlpha(Info);
                rendered = true;
            }

            if (Info.BoneUpdate)
            {
                SetBones(Info, EffectIndex);
                rendered = true;
            }
            if (Info.AnimatedTextureUpdate)
            {
                SetAnimatedTexture(Info, SecondsElapsed);
                rendered = true;
            }

            if (Info.WorldUpdate)
            {
                DeviceManager.EffectManager[EffectIndex].SetValue("World", World.BaseMatrix);
                rendered = true;
            }
            if (Info.Effect == StandardShaders.MadLetter)
            {
                DeviceManager.EffectManager[Info.EffectID].SetValue("Letter", (float)Info.CurrentLetter);
                DeviceManager.EffectManager[Info.EffectID].SetValue("AlphabetSize", (float)Info.AlphabetSize);
                DeviceManager.EffectManager[Info.EffectID].SetValue("HeightOffset", Info.Font_LowerOffset);

                DeviceManager.EffectManager[Info.EffectID].SetValue("Columns", (float)Info.Font_Columns);
                DeviceManager.EffectManager[Info.EffectID].SetValue("LettersPerColumn", (float)Info.Font_LettersPerColumn);
                DeviceManager.EffectManager[Info.EffectID].SetValue("UpperOffset", Info.Font_UpperOffset);

                rendered = true;
            }





            // Fur draws the mesh once per layer texture, pushing each layer out along the normals;
            // for example, four layers with FurWidth 0.01 use offsets 0, 0.01, 0.02 and 0.03,
            // committing before every draw.
            if (Info.FurTextureID >= 0)
            {
                DeviceManager.EffectManager[Info.EffectID].SetValue("UseAlphaMap", true);
                DeviceManager.EffectManager[Info.EffectID].SetValue("AlphaMapMultiplier", Info.AlphaMapMultiplier);
                DeviceManager.EffectManager[Info.EffectID].SetValue("UseNormalVertexOffset", true);

                MadFurTexture TempFur = DeviceManager.TextureManager[Info.FurTextureID].AsFurTexture;
                for (int TextureIndex = 0; TextureIndex < TempFur.Textures.Length; TextureIndex++)
                {
                    DeviceManager.EffectManager[Info.EffectID].SetValue("AlphaMapTexture", TempFur.Textures[TextureIndex]);
                    DeviceManager.EffectManager[Info.EffectID].SetValue("NormalVertexOffset", TextureIndex * Info.FurWidth);
                    DeviceManager.EffectManager[EffectIndex].CommitChanges();
                    DeviceManager.MeshManager[Info.MeshID].Draw();
                }
            }
            else
            {
                if (rendered)
                {
                    DeviceManager.EffectManager[EffectIndex].CommitChanges();
                }
                DeviceManager.MeshManager[Info.MeshID].Draw();
            }
        }

        


        /// <summary>
        /// Every item shares the first item's z-buffer, cull, effect, pass, textures and mesh,
        /// while bones, animation, material, alpha and world change per item. Material values come
        /// from each item but go to the first item's effect. Info[0] is read even when count is 0,
        /// so the list must not be empty.
        /// </summary>
        protected void StandardRenderGroup(List<ShaderInfo> Info, List<MatrixClass> World, int count)
        {
            SetZBuffer(Info[0]);
            SetCullMode(Info[0]);




            PrepAlpha(Info[0]);

            int EffectIndex = Info[0].EffectID;

            SetEffect(Info[0]);
            DeviceManager.WireFrameRendering = Info[0].RenderWireFrame;
            SetTextures(Info[0]);
            DeviceManager.MeshManager[Info[0].MeshID].PrepForGroup();

            for (int i = 0; i < count; i++)
            {
                SetBones(Info[i], EffectIndex);
                SetAnimatedTexture(Info[i], SecondsElapsed);

                SetMaterial(Info[0].EffectID, Info[i]);

                SetAlpha(Info[i]);

                DeviceManager.EffectManager[EffectIndex].SetValue("World", World[i].BaseMatrix);
                DeviceManager.EffectManager[EffectIndex].CommitChanges();
                DeviceManager.MeshManager[Info[0].MeshID].RenderGroupItem();
            }


        }

        
        /// <summary>
        /// Draws in batches of MaxInstancedCount; for example, 100 items draw as 48, 48 and 4. The
        /// shared effect is committed with each batch, and a count of 0 draws nothing.
        /// </summary>
        protected void StandardInstancedRender(ShaderInfo Info, List<MatrixClass> World, List<Vector4Class> MaterialSet, int count)
        {
            SetZBuffer(Info);
            SetCullMode(Info);
            PrepAlpha(Info);

            int EffectIndex = Info.EffectID;

            SetEffect(Info);

            DeviceManager.WireFrameRendering = Info.RenderWireFrame;

            

            DeviceManager.EffectManager[Info.EffectID].SetValue("UseLighting", Info.LightingOn);
            SetTextures(Info);
            SetAlpha(Info);
            DeviceManager.MeshManager[Info.MeshID].PrepForGroup();
            int curCount = 0;



            for (int i = 0; i < count; i++)
            {
                InstancedMatrices[curCount] = World[i].BaseMatrix;
                InstancedMaterials[curCount] = MaterialSet[i].BaseVector;


                curCount++;

                if (curCount == MaxInstancedCount || i == count - 1)
                {
                    DeviceManager.EffectManager[Info.EffectID].SetValue("Worlds", InstancedMatrices);
                    DeviceManager.EffectManager[Info.EffectID].SetValue("MaterialSet", InstancedMaterials);
                    DeviceManager.EffectManager[SharedEffect].CommitChanges();
                    DeviceManager.EffectManager[EffectIndex].CommitChanges();
                    DeviceManager.MeshManager[Info.MeshID].RenderInstancedItem(curCount);
                    curCount = 0;
                }
            }
        }

        /// <summary>
        /// Lighter path for post-processing: no material, bones or animation, textures only when a
        /// base texture is set, and always one commit and one draw.
        /// </summary>
        internal void PostProcessRender(ShaderInfo Info, MatrixClass World)
        {
            SetZBuffer(Info);
            SetCullMode(Info);

            PrepAlpha(Info);

            int EffectIndex = Info.EffectID;


            DeviceManager.WireFrameRendering = Info.RenderWireFrame;

            SetEffect(Info);
            
            if (Info.TextureUpdate)
            {
                if (Info.BaseTextureID >= 0)
                {
                    SetTextures(Info);
                }
            }


            if (Info.AlphaUpdate)
            {
                SetAlpha(Info);
            }

            if (Info.WorldUpdate)
            {
                DeviceManager.EffectManager[EffectIndex].SetValue("World", World.BaseMatrix);
            }
            DeviceManager.EffectManager[EffectIndex].CommitChanges();
            DeviceManager.MeshManager[Info.MeshID].Draw();
        }

        /// <summary>
        /// Time adds up until the next PreRender takes it as the frame delta; the total is static
        /// and wraps to zero after passing the threshold below, which restarts texture scrolling.
        /// </summary>
        public void Update(float SecondsElapsed)
        {
            AccumulatedSecondsElapsed += SecondsElapsed;
            TotalSecondsElapsed += SecondsElapsed;
            if (TotalSecondsElapsed > 1.7014117E+38f)
            {
                TotalSecondsElapsed = 0;
            }
        }


        /// <summary>
        /// A different effect ends the old pass and effect, if any, then begins the new effect and
        /// pass; the same effect with a different pass only switches passes. The cache makes
        /// repeated draws with one effect and pass free.
        /// </summary>
        internal virtual void SetEffect(ShaderInfo Info)
        {
            if (CurrentEffect != Info.EffectID)
            {
                if (CurrentEffect >= 0)
                {
                    DeviceManager.EffectManager[CurrentEffect].EndPass(CurrentPass);
                    DeviceManager.EffectManager[CurrentEffect].End();
                }
                DeviceManager.EffectManager[Info.EffectID].Begin();

                DeviceManager.EffectManager[Info.EffectID].BeginPass(Info.Pass);

                CurrentEffect = Info.EffectID;
                CurrentPass = Info.Pass;
            }
            else if (CurrentPass != Info.Pass)
            {
                DeviceManager.EffectManager[CurrentEffect].EndPass(CurrentPass);

                DeviceManager.EffectManager[Info.EffectID].BeginPass(Info.Pass);
                CurrentPass = Info.Pass;
            }
        }

        /// <summary>
        /// Ends the pass before the effect and resets both to -1, so a second call does nothing.
        /// </summary>
        internal void EndActiveEffects()
        {
            if (CurrentPass >= 0)
            {
                DeviceManager.EffectManager[CurrentEffect].EndPass(CurrentPass);
                CurrentPass = -1;
            }
            if (CurrentEffect >= 0)
            {
                DeviceManager.EffectManager[CurrentEffect].End();
                CurrentEffect = -1;
            }
        }


        /// <summary>
        /// A negative texture ID only clears the Use flag; the texture parameter keeps whatever it
        /// held before.
        /// </summary>
        protected void SubSetTextures(ShaderInfo Info, int TextureID, string TextureName, string UseTextureName)
        {
            if (TextureID >= 0)
            {
                DeviceManager.EffectManager[Info.EffectID].SetValue(TextureName, DeviceManager.TextureManager[TextureID].Texture);
                DeviceManager.EffectManager[Info.EffectID].SetValue(UseTextureName, true);
            }
            else
            {
                DeviceManager.EffectManager[Info.EffectID].SetValue(UseTextureName, false);
            }
        }

        protected void SetTextures(ShaderInfo Info)
        {
            SubSetTextures(Info, Info.BaseTextureID, "BaseTexture", "UseBaseTexture");
            SubSetTextures(Info, Info.BumpMapTextureID, "BumpMap", "UseBumpMap");
            SubSetTextures(Info, Info.EmissiveTextureID, "EmissiveMap", "UseEmissiveMap");
            SubSetTextures(Info, Info.EnvironmentTextureID, "EnvironmentTexture", "UseEnvironmentTexture");
            SubSetTextures(Info, Info.EnvironmentTextureMapID, "EnvironmentTextureMap", "UseEnvironmentTextureMap");
            // The lerp value is sent only when an environment texture is present.
            if (Info.EnvironmentTextureID >= 0)
            {
                DeviceManager.EffectManager[Info.EffectID].SetValue("EnvironmentMapLerpVal", Info.EnvironmentMapLerpVal);
            }
            SubSetTextures(Info, Info.MergeTextureID, "MergeTexture", "UseMergeTexture");
            SubSetTextures(Info, Info.SpecularTextureID, "SpecularMap", "UseSpecularMap");
            SubSetTextures(Info, Info.AlphaMapID, "AlphaMapTexture", "UseAlphaMap");
        }


        /// <summary>
        /// With no bones IsBoned is switched off; otherwise the bones are copied into the shared
        /// 50-entry buffer and the whole buffer is uploaded.
        /// </summary>
        internal void SetBones(ShaderInfo Info, int EffectID)
        {
            if (Info.Bones != null)
            {
                if (Info.Bones.Length > BoneMatrices.Length)
                {
                    throw new Exception("Too many bones : " + Info.Bones.Length);
                }
                for (int i = 0; i < Info.Bones.Length; i++)
                {
                    BoneMatrices[i] = Info.Bones[i].BaseMatrix;
                }
                DeviceManager.EffectManager[EffectID].SetValue("BoneMatrices", BoneMatrices);
                DeviceManager.EffectManager[EffectID].SetValue("IsBoned", true);
            }
            else
            {
                DeviceManager.EffectManager[EffectID].SetValue("IsBoned", false);
            }
        }

        /// <summary>
        /// The base and bump animations each set a frame pair, or switch off their merge flag.
        /// Texture scrolling uses total time; for example, velocity 0.1 after 12 seconds gives an
        /// offset of 1.2.
        /// </summary>
        protected void SetAnimatedTexture(ShaderInfo Info, float secondsElapsed)
        {
            if (Info.AnimatedTextureID >= 0)
            {
                SubSetAnimatedTexture(Info.EffectID, secondsElapsed, Info.AnimatedTextureID, ref Info.CurentTime, Info.Duration, Info.frameRate, "BaseTexture", "MergeTexture", "MergeValue", "UseMergeTexture", "UseBaseTexture");
            }
            else
            {
                DeviceManager.EffectManager[Info.EffectID].SetValue("UseMergeTexture", false);
            }

            if (Info.BumpAnimatedTextureID >= 0)
            {
                SubSetAnimatedTexture(Info.EffectID, secondsElapsed, Info.BumpAnimatedTextureID, ref Info.BumpCurentTime, Info.BumpDuration, Info.BumpFrameRate, "BumpMap", "BumpMergeTexture", "BumpMergeValue", "UseBumpMergeTexture", "UseBumpMap");
            }
            else
            {
                DeviceManager.EffectManager[Info.EffectID].SetValue("UseBumpMergeTexture", false);
            }


            tempV2.SetValue(Info.TextureVelocity_X * TotalSecondsElapsed, Info.TextureVelocity_Y * TotalSecondsElapsed);
            DeviceManager.EffectManager[Info.EffectID].SetValue("TextureOffset", tempV2);

            tempV2.SetValue(Info.TextureScaling_X, Info.TextureScaling_Y);
            DeviceManager.EffectManager[Info.EffectID].SetValue("TextureScale", tempV2);
        }

        /// <summary>
        /// frameRate is used as seconds per frame. Example: Duration 2, frameRate 0.25, 8 frames,
        /// time 2.3 wraps to 0.3, giving frame 1 merging toward frame 2 with a blend of (0.3 -
        /// 0.25) / 0.25 = 0.2. The last frame merges into frame 0 so the loop is seamless.
        /// </summary>
        protected void SubSetAnimatedTexture(int EffectID, float secondsElapsed,
            int AniTexID, ref float CurrentTime, float Duration, float frameRate,
            string BaseTex, string MergeTex,
            string MergeValue, string UseMergeTexture, string UseBaseTexture)
        {
            if (AniTexID != -1)
            {
                MadFurTexture AniTex = (MadFurTexture)DeviceManager.TextureManager[AniTexID];
                if (AniTex.Textures.Length < 1)
                {
                    return;
                }
                if (CurrentTime >= Duration)
                {
                    int ResetMultiple = (int)(CurrentTime / Duration);
                    CurrentTime -= ResetMultiple * Duration;
                }
                // The clamp keeps the frame index in range even when Duration is longer than the
                // frame count times frameRate.
                int CurrentFrame = Math.Max(0, Math.Min(AniTex.Textures.Length - 1, (int)Math.Floor(CurrentTime / frameRate)));
                float BlendAmount = (CurrentTime - (CurrentFrame) * frameRate) / frameRate;

                try
                {
                DeviceManager.EffectManager[EffectID].SetValue(BaseTex, AniTex.Textures[CurrentFrame]); }
                catch{
                    throw new Exception(string.Format("animated texture error, tell jordan {0}, {1}, {2}, {3}",frameRate,Duration,CurrentFrame,AniTex.Textures.Length));
                }

                if (CurrentFrame == AniTex.Textures.Length - 1)
                {
                    DeviceManager.EffectManager[EffectID].SetValue(MergeTex, AniTex.Textures[0]);
                }
                else
                {
                    DeviceManager.EffectManager[EffectID].SetValue(MergeTex, AniTex.Textures[CurrentFrame + 1]);
                }
                DeviceManager.EffectManager[EffectID].SetValue(MergeValue, BlendAmount);

                // Time advances after the upload and is written back through ref, so the next draw
                // shows this frame's progress.
                CurrentTime += secondsElapsed;

                DeviceManager.EffectManager[EffectID].SetValue(UseMergeTexture, true);
                DeviceManager.EffectManager[EffectID].SetValue(UseBaseTexture, true);
            }
        }


        /// <summary>
        /// While a reflection is being drawn, Cull and NoCull swap and other modes pass through
        /// unchanged; the device is touched only when the result differs from the cached mode.
        /// </summary>
        internal void SetCullMode(ShaderInfo Info)
        {
            CullMode Temp = Info.CullMode;
            if (ReflectionActive)
            {
                switch (Temp)
                {
                    case CullMode.Cull:
                        Temp = CullMode.NoCull;
                        break;
                    case CullMode.NoCull:
                        Temp = CullMode.Cull;
                        break;
                }
            }

            if (Temp != currentCullMode)
            {
                DeviceManager.CullingMode = Temp;
                currentCullMode = Temp;
            }
        }

        /// <summary>
        /// Maps the mode to the device's read and write flags only when it differs from the cache;
        /// the cache is updated even for a value the switch does not handle.
        /// </summary>
        internal virtual void SetZBuffer(ShaderInfo Info)
        {
            if (Info.ZBuffer != currentZBuffer)
            {
                switch (Info.ZBuffer)
                {
                    case ZBuffer.ReadWrite:
                        DeviceManager.ZBufferReadEnable = true;
                        DeviceManager.ZBufferWriteEnable = true;
                        break;

                    case ZBuffer.Read:
                        DeviceManager.ZBufferReadEnable = true;
                        DeviceManager.ZBufferWriteEnable = false;
                        break;

                    case ZBuffer.Off:
                        DeviceManager.ZBufferReadEnable = false;
                        DeviceManager.ZBufferWriteEnable = false;
                        break;

                    case ZBuffer.Write:
                        DeviceManager.ZBufferReadEnable = false;
                        DeviceManager.ZBufferWriteEnable = true;
                        break;
                }

                currentZBuffer = Info.ZBuffer;
            }
        }

        /// <summary>
        /// Reverse of SetZBuffer: rebuilds the mode from the two device flags so OnCommit can
        /// resynchronise the cache.
        /// </summary>
        protected ZBuffer GetZBuffer()
        {
            if (DeviceManager.ZBufferReadEnable && DeviceManager.ZBufferWriteEnable)
            {
                return ZBuffer.ReadWrite; 
            }
            if (DeviceManager.ZBufferReadEnable && !DeviceManager.ZBufferWriteEnable)
            {
                return ZBuffer.Read; 
            }
            if (!DeviceManager.ZBufferReadEnable && !DeviceManager.ZBufferWriteEnable)
            {
                return ZBuffer.Off; 
            }
            if (!DeviceManager.ZBufferReadEnable && DeviceManager.ZBufferWriteEnable)
            {
                return ZBuffer.Write; 
            }

            throw new Exception("poo on you");
        }
        

        protected void SetAlpha(ShaderInfo Info)
        {
            DeviceManager.EffectManager[Info.EffectID].SetValue("Alpha", Info.Alpha);
        }

        /// <summary>
        /// IDs step by 2 from 0 each frame: 2, 4 and so on up to 62, then wrap to 1 and run 3, 5 up
        /// to 63 before wrapping to 1 again. Shadow receivers keep that value, while others get it
        /// plus 64; for example, 2 becomes 66. An item already drawn into the shadow map keeps its
        /// ID when the scene pass calls this again.
        /// </summary>
        int CurrentShadowIndex = 0;
        internal void GetObjectID(ShaderInfo Info, bool ShadowDraw)
        {
            if (!ShadowDraw && Info.ShadowDrawn)
            {
                return;
            }
            if (ShadowDraw)
            {
                Info.ShadowDrawn = true;
            }

            CurrentShadowIndex += 2;
            if (CurrentShadowIndex >= MaxObjectIndex / 2)
            {
                CurrentShadowIndex = 1;
            }

            if (Info.ShadowIntensity > 0)
            {
                Info.ObjectID = CurrentShadowIndex;
            }
            else
            {
                Info.ObjectID = CurrentShadowIndex + MaxObjectIndex / 2;
            }
        }


        /// <summary>
        /// Sends lighting, splatter and shadow values, assigns an object ID, then uploads the
        /// material colors; diffuse and falloff colors take the extra 255 argument.
        /// </summary>
        protected void SetMaterial(int EffectID, ShaderInfo Info)
        {
            bool LightingOn = Info.LightingOn;

            DeviceManager.EffectManager[EffectID].SetValue("UseLighting", LightingOn);


            DeviceManager.EffectManager[EffectID].SetValue("SplatterIntensity", Info.SplatterIntensity);
            DeviceManager.EffectManager[EffectID].SetValue("ShadowIntensity", Info.ShadowIntensity);
            GetObjectID(Info, false);
            DeviceManager.EffectManager[EffectID].SetValue("ObjectID", (float)Info.ObjectID);


            DeviceManager.EffectManager[EffectID].SetValue("MtrlDiffuse", Info.MaterialStruct.Diffuse, 255);
            DeviceManager.EffectManager[EffectID].SetValue("MtrlSpecular", Info.MaterialStruct.Specular);
            DeviceManager.EffectManager[EffectID].SetValue("MtrlEmissive", Info.MaterialStruct.Emissive);
            DeviceManager.EffectManager[EffectID].SetValue("MtrlSpecPwr", Info.MaterialStruct.SpecularSharpness);

            DeviceManager.EffectManager[EffectID].SetValue("FallOffMultiplier", Info.MaterialStruct.FallOffMultiplier);
            DeviceManager.EffectManager[EffectID].SetValue("MtrlFallOff", Info.MaterialStruct.FallOffDiffuse, 255);
        }

        /// <summary>
        /// Depth-blur parameters are sent only when blur is enabled; the focus point is either the
        /// camera position or the configured point.
        /// </summary>
        internal void SetDepthBlur(ShaderInfo Info, DepthBlur DepthBlur)
        {
            DeviceManager.EffectManager[Info.EffectID].SetValue("DepthBlurEnabled", DepthBlur.Enable);
            if (DepthBlur.Enable)
            {
                if (DepthBlur.CameraIsFocusPoint)
                {
                    DeviceManager.EffectManager[Info.EffectID].SetValue("DepthBlur_FocusPoint", this.Camera.Position);
                }
                else
                {
                    DeviceManager.EffectManager[Info.EffectID].SetValue("DepthBlur_FocusPoint", DepthBlur.FocusPoint);
                }
                DeviceManager.EffectManager[Info.EffectID].SetValue("DepthBlur_Exponential", DepthBlur.Exponential);
                DeviceManager.EffectManager[Info.EffectID].SetValue("DepthBlur_Start", DepthBlur.Start);
                DeviceManager.EffectManager[Info.EffectID].SetValue("DepthBlur_End", DepthBlur.End);
                DeviceManager.EffectManager[Info.EffectID].SetValue("DepthBlur_MaxBlur", DepthBlur.MaxBlur);
            }
        }

        /// <summary>
        /// Steps both timed blends by this frame's delta with t = 1 - timer / time; for example, a
        /// 2 second merge after 0.5 seconds has timer 1.5 and t 0.25. Once the timer drops below
        /// zero the target is copied in.
        /// </summary>
        private void UpdateDepthNFog()
        {
            if (DepthBlurUpdate)
            {
                DepthNFogRenderer.DepthBlurUpdate = true;

                // Depth blur takes one more frame to stop: the frame that finishes the blend sets
                // the finished flag, and the next PreRender clears DepthBlurUpdate.
                // DepthNFogRenderer.DepthBlurUpdate is set on every one of these frames.
                if (DepthBlurUpdateFinished)
                {
                    DepthBlurUpdate = false;
                }
                else
                {
                    DepthBlurMergeTimer -= SecondsElapsed;
                    if (DepthBlurMergeTimer < 0)
                    {
                        CurrentDepthBlur.CopyFrom(CurrentDepthBlur_1);
                        DepthBlurUpdateFinished = true;
                    }
                    else
                    {
                        CurrentDepthBlur.SetAsInterpolate(CurrentDepthBlur_0, CurrentDepthBlur_1, 1.0f - (DepthBlurMergeTimer / DepthBlurMergeTime));
                    }
                }
            }

            
            // Fog stops on the frame its timer goes negative, and each active frame writes the
            // blended fog to the shared effect.
            if (FogUpdate)
            {
                FogMergeTimer -= SecondsElapsed;
                if (FogMergeTimer < 0)
                {
                    CurrentFog.CopyFrom(CurrentFog_1);
                    FogUpdate = false;
                }
                else
                {
                    CurrentFog.SetAsInterpolate(CurrentFog_0, CurrentFog_1, 1.0f - (FogMergeTimer / FogMergeTime));
                }

                SetFog(SharedEffect, CurrentFog);
            }
            
        }


        protected void SetFog(int EffectID, FogInfo Fog)
        {
            DeviceManager.EffectManager[EffectID].SetValue("FogOn", Fog.Enable);
            
            // The color factor falls as Emmisive rises: Emmisive 0 gives 255 and Emmisive 1 gives
            // 127.5.
            DeviceManager.EffectManager[EffectID].SetValue("FogColor", Fog.Color, 255.0f / (Fog.Emmisive + 1.0f));
            DeviceManager.EffectManager[EffectID].SetValue("FogStart", Fog.Start);
            DeviceManager.EffectManager[EffectID].SetValue("FogEnd", Fog.End);
            DeviceManager.EffectManager[EffectID].SetValue("FogExponential", Fog.Exponential);
            DeviceManager.EffectManager[EffectID].SetValue("FogMaxDensity", Fog.MaxDensity);
        }

        

        /// <summary>
        /// Light colors are scaled by 255 / PowerMultiplier, so a multiplier of 2 gives 127.5;
        /// attenuation is fixed at (1, 0, 0).
        /// </summary>
        protected void SetGlobalLightEffect()
        {
            DeviceManager.EffectManager[SharedEffect].SetValue("GlobalLight_Position", GlobalLight.Position);
            DeviceManager.EffectManager[SharedEffect].SetValue("GlobalLight_Diffuse", GlobalLight.Diffuse, 255.0f / GlobalLight.PowerMultiplier);
            DeviceManager.EffectManager[SharedEffect].SetValue("GlobalLight_Specular", GlobalLight.Specular, 255.0f / GlobalLight.PowerMultiplier);
            LightAttenVec.SetValue(1, 0, 0);
            DeviceManager.EffectManager[SharedEffect].SetValue("GlobalLight_Attenuation", LightAttenVec);
            DeviceManager.EffectManager[SharedEffect].SetValue("GlobalLight_Ambient", GlobalLight.Ambient, 255.0f / GlobalLight.PowerMultiplier);
            DeviceManager.EffectManager[SharedEffect].SetValue("GlobalLight_NoLightDiffuse", NoLightDiffuse, 255.0f / NoLightDiffuseMultiplier);

        }

        public string ConvertMeshFileName(String basefile, Boolean SwapEndian)
        {
            return MeshData.ConvertFilename(basefile, SwapEndian);
        }

        /// <summary>
        /// The mesh name is the text after the last backslash minus its last four characters, so
        /// "Content\Meshes\rock.mdl" gives "rock"; this assumes a dot and a three-letter extension.
        /// The file is written with one instance.
        /// </summary>
        public void CreateByteMeshFile(String basefile, Boolean SwapEndian)
        {
            String targetFile = MeshData.ConvertFilename(basefile, SwapEndian);
            String name = basefile.Substring(basefile.LastIndexOf("\\") + 1);
            name = name.Substring(0, name.Length - 4);

            
            MeshData MyData = GetMeshData(name);

            BinaryWriter bw = new BinaryWriter(new FileStream(targetFile, FileMode.Create));
            MyData.WriteAsByteArray(bw, 1, SwapEndian);
            bw.Close();
        }

        /// <summary>
        /// For example, Box gives "Primitives\Box", the name that LoadMesh loads in byte mode.
        /// </summary>
        string GetPrimitiveMeshName(MadPrimitives Primitive)
        {
            return "Primitives\\" + Primitive.ToString();
        }

        /// <summary>
        /// Builds the primitive in code and writes it to the endian-specific path; boxes are
        /// written with MaxInstancedCount instances to match the byte path of LoadMesh. Returns the
        /// path that was written.
        /// </summary>
        public String CreatePrimitiveByteFile(MadPrimitives Primitive, Boolean SwapEndian)
        {
            String PrimitiveMeshName = GetPrimitiveMeshName(Primitive);
            PrimitiveMeshName = DeviceManager.MeshManager.GetFileName(ref PrimitiveMeshName);
            String targetFile = MeshData.ConvertFilename(PrimitiveMeshName, SwapEndian);
            
            MeshData MyData = DeviceManager.MeshManager.CreateMeshData(DeviceManager, Primitive);

            BinaryWriter bw = new BinaryWriter(new FileStream(targetFile, FileMode.Create));
            if (Primitive == MadPrimitives.Box)
            {
                MyData.WriteAsByteArray(bw, MaxInstancedCount, SwapEndian);
            }
            else
            {
                MyData.WriteAsByteArray(bw, 1, SwapEndian);
            }
            bw.Close();

            return targetFile;
        }

        public List<String> MeshList
        {
            get { return DeviceManager.MeshManager.GetExistingObjects(); }
        }

        public List<String> StandardTextureList
        {
            get { return DeviceManager.TextureManager.GetExistingObjects(TextureManager.TextureTypes.Standard); }
        }

        public List<String> CubeTextureList
        {
            get { return DeviceManager.TextureManager.GetExistingObjects(TextureManager.TextureTypes.Cube); }
        }

        public List<String> FurTextureList
        {
            get { return DeviceManager.TextureManager.GetExistingObjects(TextureManager.TextureTypes.Fur); }
        }

        public String GetMeshPath()
        {
            return DeviceManager.MeshManager.GetLocalContentDirectory();
        }

        public String GetMeshExtension()
        {
            return DeviceManager.MeshManager.GetFileExtension();
        }

        public string GetStandardTextureFileName(String Name)
        {
            return DeviceManager.TextureManager.GetFileName(ref Name, TextureManager.TextureTypes.Standard);
        }

        public string GetCubeTextureFileName(String Name)
        {
            return DeviceManager.TextureManager.GetFileName(ref Name, TextureManager.TextureTypes.Cube);
        }

        public string[] GetFurTextureFileNames(String Name)
        {
            return DeviceManager.TextureManager.GetFurFileNames(ref Name);
        }

        public GraphicsDevice Device
        {
            get { return DeviceManager.Device;}
        }

        /// <summary>
        /// The cast throws if the index does not hold a fur texture.
        /// </summary>
        public int GetFrameCount(int FurTextureIndex)
        {
            return ((MadFurTexture)DeviceManager.TextureManager[FurTextureIndex]).Textures.Length;
        }

        public FogInfo GetFog()
        {
            return CurrentFog;
        }

        /// <summary>
        /// Starts a blend from the live fog toward a copy of FogInfo, so the caller may reuse its
        /// object. A MergeTime of zero or less makes the start and live fog equal the target at
        /// once.
        /// </summary>
        public void SetFog(FogInfo FogInfo, float MergeTime)
        {
            CurrentFog_0.CopyFrom(CurrentFog);
            CurrentFog_1.CopyFrom(FogInfo);
            if (MergeTime <= 0)
            {
                CurrentFog_0.CopyFrom(FogInfo);
                CurrentFog.CopyFrom(FogInfo);
            }
            FogMergeTime = MergeTime;
            FogMergeTimer = MergeTime;
            FogUpdate = true;
        }

        private float FogMergeTime = 0;
        private float FogMergeTimer = 0;

        private float DepthBlurMergeTime = 0;
        private float DepthBlurMergeTimer = 0;
        

        /// <summary>
        /// Same blend setup as fog, and also clears the finished flag so UpdateDepthNFog starts
        /// counting down again.
        /// </summary>
        public void SetDepthBlur(DepthBlur DepthBlur, float MergeTime)
        {
            CurrentDepthBlur_0.CopyFrom(CurrentDepthBlur);
            CurrentDepthBlur_1.CopyFrom(DepthBlur);
            if (MergeTime <= 0)
            {
                CurrentDepthBlur_0.CopyFrom(DepthBlur);
                CurrentDepthBlur.CopyFrom(DepthBlur);
            }
            DepthBlurMergeTime = MergeTime;
            DepthBlurMergeTimer = MergeTime;
            DepthBlurUpdate = true;
            DepthNFogRenderer.DepthBlurUpdate = true;
            DepthBlurUpdateFinished = false;
        }

        
        public DepthBlur GetDepthBlur()
        {
            return CurrentDepthBlur;
        }

		/// <summary>
		/// PreRender reads this flag to decide whether the last frame needs its effect and scene
		/// closed.
		/// </summary>
		public virtual void EndRender()
        {
            RenderFinished = true;
        }

        /// <summary>
        /// Sum of the texture, mesh and effect managers' Count values.
        /// </summary>
        public int LoadedItemCount
        {
            get
            {
                return DeviceManager.TextureManager.Count + DeviceManager.MeshManager.Count + DeviceManager.EffectManager.Count;
            }
        }
    }
}

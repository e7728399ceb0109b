/*
 * Defines what the definitions use to get renderer resources and drive a frame. Resources come
 * back as int IDs that the caller holds and later returns to the matching Free method, as
 * ShaderInfo and Splatter do with their effect, mesh and texture IDs. Draw calls take the
 * definition objects directly.
 */
using System.Collections.Generic;
using Base3DWrappers;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadDepthBlur;
using MadMan3D.Definitions.MadFog;
using MadMan3D.Definitions.MadLights;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using MadMan3D.Definitions.MadSplatter;

namespace MadMan3D.Definitions
{
    /// <summary>
    /// What the game reaches of the renderer (MadRendererBase): loading and freeing effects,
    /// meshes and textures by int ID (-1 is none; the ref loaders may rewrite the name), the
    /// frame's passes, lights, fog, depth blur, clip planes and the main camera.
    /// </summary>
    public interface RenderControllerInterface
    {
        RenderCameraManager Camera { get; }
        List<PlaneClass> ClipPlanes { get; }
        bool DeviceIsLost { get; }

        void PreRender();
        void Update(float SecondsElapsed);
        void EndRender();
        void Flush();
        void Flush(string[] Keep_Meshes, string[] Keep_StandardTextures, string[] Keep_FurTextures, string[] Keep_CubeTextures);

        void BeginRender_0_ShadowMap(Vector3Class Center);
        void BeginRender_0b_Reflections();
        void BeginRender_1_Scene(ColorClass ClearColor);
        void BeginRender_2_SceneRedraw();
        void BeginRender_3_Lighting();
        void BeginRender_4_Splatter();
        void BeginRender_5_AlphaBlendedScene();
        void BeginRender_6_FinalImageWarping();
        void BeginRender_7_PostRendering();
        void BeginRender_StraightToPostRendering();
        void BeginRender_StraightToPostRendering(ColorClass ClearColor);
        void RenderTargetRender_Begin(int RenderTarget, ColorClass ClearColor, CameraInfo Camera, bool Reflection);
        void RenderTargetRender_End();

        /// <summary>
        /// Draws one object with the state and IDs held in Info, placed by World.
        /// </summary>
        void Render(ShaderInfo Info, MatrixClass World);
        void RenderLight(int MeshID, LightClass Light, MatrixClass MeshTransform);
        void RenderSplatter(Splatter Splatter);

        int LoadEffect(StandardShaders Shader);
        /// <summary>
        /// ShaderInfo.Initialize calls this with Custom true when its EffectName is set.
        /// </summary>
        int LoadEffect(StandardShaders Shader, bool Custom, string ItemName);
        /// <summary>
        /// ShaderInfo.Dispose calls the Free methods only for IDs of 0 or more.
        /// </summary>
        void FreeEffect(int EffectID);
        int LoadMesh(MadPrimitives MeshPrimitive);
        /// <summary>
        /// Callers keep the name as rewritten, and ShaderInfo then saves that name.
        /// </summary>
        int LoadMesh(ref string MeshName);
        void FreeMesh(int MeshID);
        int LoadStandardTexture(string TextureName, int MipLevels);
        int LoadStandardTexture(ref string TextureName);
        int LoadStandardTexture(ref string TextureName, int MipLevels);
        /// <summary>
        /// ShaderInfo loads animated texture frames here with Layers 0. It reads their count
        /// through GetFrameCount with the returned ID.
        /// </summary>
        int LoadFurTexture(ref string FurName, int Layers);
        int GetFrameCount(int FurTextureIndex);
        int LoadCubeMapTexture(ref string MapName);
        int LoadVideoTexture(string VideoName);
        VideoTextureInterface GetVideoControl(int VIndex);
        int LoadRenderTarget(string Name, SizeClass Resolution);
        void ReloadRenderTarget(int TexID, SizeClass Resolution);
        /// <summary>
        /// Textures from both LoadStandardTexture and LoadFurTexture are freed through this one
        /// method.
        /// </summary>
        void FreeTexture(int TextureID);

        void BeginSetLights();
        void AddLight(LightClass Light);
        void SetGlobalLight(LightClass NewGlobalLight);
        void SetFog(FogInfo FogInfo, float MergeTime);
        void SetDepthBlur(DepthBlur DepthBlur, float MergeTime);
        void SetShadowMap(Vector3Class ShadowLightPosition, Vector3Class ShadowMapDimensions);
        void GetShadowMap(Vector3Class Result_ShadowLightPosition, Vector3Class Result_ShadowMapDimensions);
        void SetViewableWorld(Vector3Class NewViewableWorldMin, Vector3Class NewViewableWorldMax);
        int EnableClipPlane(PlaneClass ClipPlane, MatrixClass View, MatrixClass Proj);
        void DisableClipPlane(int Index);
    }
}

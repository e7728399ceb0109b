namespace MadMan3D.Definitions.MadShaders
{
    /// <summary>
    /// The draw passes, in the order of SceneBase.RenderLevels (Shadow = 0 … Reflection = 9). The
    /// other names alias a pass, so they can index the ten MeshLevels; DrawAll and Undefined lie
    /// outside the passes.
    /// </summary>
    public enum DrawOrder
    {
        Shadow = 0, Initial = 1, Secondary = 2, Lighting = 3, Splatter = 4, AlphaBlended = 5,
        AlphaBlended_Sorted = 6, ImageWarp = 7, Post = 8, Reflection = 9,
        BasicModels = Initial, FirstPerson = Secondary, HUD = Post,
        ParticleMachine_Ground = Splatter, ParticleMachine_AboveWater = AlphaBlended,
        ParticleMachine_AboveWaterHorzFlip = AlphaBlended_Sorted, ParticleMachine_BelowWater = ImageWarp,
        ParticleMachine_BelowWaterHorzFlip = Lighting,
        TranslucentChar = AlphaBlended, AlwaysPresentTransition = Post, HalfTransparent = Splatter,
        BackgroundGeometry = ImageWarp, AlphaBlended2D = Post, LightMapLayer = Lighting,
        DrawAll = 10, Undefined = 11
    }

    /// <summary>
    /// Named draw orders: All draws whatever is asked, Final is the last pass.
    /// </summary>
    public static class StandardDrawOrders
    {
        public const DrawOrder All = DrawOrder.DrawAll;
        public const DrawOrder Initial = DrawOrder.Initial;
        public const DrawOrder Final = DrawOrder.Reflection;
    }

    /// <summary>
    /// Depth read and write. The other names alias the four that MadRendererBase.SetZBuffer
    /// handles; -1 stays free as the "unknown" value.
    /// </summary>
    public enum ZBuffer
    {
        ReadWrite = 0, Read = 1, Write = 2, Off = 3,
        On = ReadWrite, ON = ReadWrite, Default = ReadWrite, Yes_Write = ReadWrite,
        DoNotWrite = Read,
        DoNothing = Off, Ignore = Off, IgnoreZBuffer = Off, NoDepth = Off, None = Off
    }

    /// <summary>
    /// Face culling. Every name aliases one of the three values DeviceManager.CullingMode maps;
    /// front faces are clockwise, as in XNA. -1 stays free as the "unknown" value.
    /// </summary>
    public enum CullMode
    {
        NoCulling = 0, CullClockwiseFace = 1, CullCounterClockwiseFace = 2,
        None = NoCulling, CullNone = NoCulling, NoCull = NoCulling,
        CW = CullClockwiseFace, Clockwise = CullClockwiseFace, ClockWise = CullClockwiseFace, Front_Face = CullClockwiseFace,
        CCW = CullCounterClockwiseFace, CullCounterClockwise = CullCounterClockwiseFace, Back = CullCounterClockwiseFace,
        Cull = CullCounterClockwiseFace
    }

    /// <summary>
    /// The effects. EffectManager loads each from XBoxEffects/&lt;name&gt;.bin, so the names are the
    /// file names; every value is distinct.
    /// </summary>
    public enum StandardShaders
    {
        SharedVars, Standard3D, Standard2D, ReflectiveShader3D, InstancedShader3D, InstancedShader2D,
        ShadowMapShader, FogBlurRedrawShader2D, RedrawShader2D, RedrawAvatarsPixelShader, SceneMergeShader2D,
        GlowRedrawShader2D, LuminancePixelShader2D, LuminanceDownSizePixelShader2D, GlowShader2D,
        SceneBlurShader2D, MSJaggyBlurShader2D, ImageWarpShader2D, ImageWarpShader3D, LetterShader2D,
        SplatterTextureShader3D, GlowBlurShader2D, EdgeDetectPixelShader, EdgeBlurPixelShader, DebugRenderPixelShader,
        AmbientOnly, AvatarRedraw, Avatar_Rim_Light, Basic, BasicColor, Basic_2D, Color, Colored, DebugRender,
        Default, DiffuseTexture, DownSize, EdgeDetect, EdgeDetectBlur, Font, Glow, GlowBlur, HDR_Glow, ImageWarp,
        Luminance, MSJaggyBlurer, MadLetter, MirrorShader, RenderSimple, SceneBlur, SceneMerge, ScreenWarp,
        ShadowRender, SharedEffect, StandardMaterial, Textured, Textured_Colored_Lit
    }
}

/*
 * Builds the effect source text for each built-in shader by joining shared HLSL fragments with a
 * technique block that names the vertex and pixel entry points of each pass. CreateShaderText
 * returns a two-element array, with the source first and the technique name second, and throws for
 * any enum value that has no case. Screen-space post-processing effects pair the screen vertex
 * fragment with one pixel fragment. The 3D and 2D scene effects join many pixel fragments so one
 * technique can expose several passes. Every declared pass compiles against the shader model 3.0
 * vertex and pixel profiles.
 */
using System;
using Base3DWrappers;
using Base3DWrappers.Shaders;
using MadMan3D.Definitions.MadShaders;

namespace MadMan3D.Rendering.Shaders
{
    public static class ShaderConstructor
    {
        /// <summary>
        /// Each case assigns both Code and EffectName before its break, and the default throws, so
        /// the return never sees unassigned locals.
        /// </summary>
        public static string[] CreateShaderText(StandardShaders Shader)
        {
            string Code;
            string EffectName;
            switch (Shader)
            {
                // Shared variable declarations with no technique, so the name slot of the returned
                // array is null.
                case StandardShaders.SharedVars:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.SharedVars;
                    EffectName = null;
                    break;
                // Joins the 3D vertex fragment with the base, alpha-blend, lighting, multi-light,
                // position, shadow and test pixel fragments so that every pass below can reach its
                // entry point. Passes are indexed in declaration order. P0 is unlit. P1 to P5 add
                // zero to four lights on top of the global light, so the index is the light count
                // plus one; two lights gives P3.
                case StandardShaders.Standard3D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShader3D +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_Base +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_AlphaBlend +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_GlobalLocalLighting +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_MultiLights +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_Position +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_Shadow +
                        Base3DWrappers.Shaders.ShaderConstructor.TestPixelShader +
                        @"
                            technique StandardShader3D
                            {
                                pass P0 //no light
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 StandardPixelShaderNoLight();
                                }
                                pass P1 //0 lights + global
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 StandardPixelShader0Lights();
                                }
                                pass P2 //1 lights + global
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 StandardPixelShader1Lights();
                                }
                                pass P3 //2 lights + global
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 StandardPixelShader2Lights();
                                }
                                pass P4 //3 lights + global
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 StandardPixelShader3Lights();
                                }
                                pass P5 //4 lights + global
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 StandardPixelShader4Lights();
                                }


                                pass P6 //global light
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 StandardPixelShaderGlobalLight();
                                }
                                pass P7 //extra light
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 StandardPixelShaderLocalLight();
                                }
                                
                                pass P8 //position only
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 StandardPositionShader();
                                }
                                pass P9 //render with shadow
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 RenderWithShadowShader();
                                }
                                pass P10 //alpha blended
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 StandardPixelShaderAlphaBlend();
                                }
                                

                            }
                                        ";
                    // The remaining passes are P6 for global light only, P7 for a single local
                    // light, P8 for position output, P9 for shadowed rendering and P10 for alpha
                    // blending, eleven in all. Inserting or reordering any pass in the text shifts
                    // the index of every pass after it. The name matches the technique declared
                    // above.
                    EffectName = "StandardShader3D";
                    break;
                // Reflective variant built from the base and reflect pixel fragments, with an
                // opaque pass P0 and an alpha-blended pass P1.
                case StandardShaders.ReflectiveShader3D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShader3D +
                           Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_Base +
                           Base3DWrappers.Shaders.ShaderConstructor.ReflectPixelShader + @"
                            technique ReflectShader3D
                            {
                                pass P0 
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 ReflectPixelShader();
                                }
                                pass P1
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 ReflectPixelShaderAlphaBlended();
                                }                              
                            }
                                        ";
                    // Returned name and declared technique name are both ReflectShader3D.
                    EffectName = "ReflectShader3D";
                    break;
                // Joins the same pixel fragments as Standard3D but uses the 2D vertex fragment and
                // the post fragment in place of the test fragment. Only two passes are declared:
                // P0 draws through StandardPixelShaderPost and P1 through
                // StandardPixelShaderAlphaBlend. No pass references the other entry points in the
                // joined text.
                case StandardShaders.Standard2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShader2D +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_Base +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_AlphaBlend +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_GlobalLocalLighting +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_MultiLights +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_Position +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_Shadow +
                        Base3DWrappers.Shaders.ShaderConstructor.StandardPixelShader_Post +
                        @"
                            technique StandardShader2D
                            {
                                pass P0 //non lit render
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 StandardPixelShaderPost();
                                }
                                pass P1 //includes encoding
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 StandardPixelShaderAlphaBlend();
                                }

                            }
                                        ";
                    // Matches the technique declared above; the 2D scene effect has two pass
                    // indices, 0 and 1.
                    EffectName = "StandardShader2D";
                    break;
                // Instanced particle fragments with four passes in index order: position output,
                // standard, alpha-blended and post.
                case StandardShaders.InstancedShader3D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.InstancedParticleVertexShader3D +
                        Base3DWrappers.Shaders.ShaderConstructor.InstancedParticlePixelShader3D + @"
                                technique InstancedShader3D
                                {
                                    pass P0 //position
                                    {
    	                                VertexShader = compile vs_3_0 VertexTransform();
    	                                PixelShader  = compile ps_3_0 StandardPositionShader();
                                    }
                                    pass P1 //standard
                                    {
    	                                VertexShader = compile vs_3_0 VertexTransform();
    	                                PixelShader  = compile ps_3_0 StandardInstancedPixelShader();
                                    }
                                    pass P2 //alpha blend
                                    {
    	                                VertexShader = compile vs_3_0 VertexTransform();
    	                                PixelShader  = compile ps_3_0 StandardInstancedAlphaBlendedPixelShader();
                                    }
                                    pass P3 //post
                                    {
    	                                VertexShader = compile vs_3_0 VertexTransform();
    	                                PixelShader  = compile ps_3_0 StandardInstancedAlphaBlendedPixelShaderPost();
                                    }
                                }
                                        ";
                    // Pass indices 0 to 3 follow the order declared above, so P0 writes position
                    // rather than colour.
                    EffectName = "InstancedShader3D";
                    break;
                // Reuses the instanced 3D fragments but declares one pass whose vertex entry point
                // is VertexTransform2D instead of VertexTransform. Its pixel entry point is the
                // same post shader used by P3 of the 3D technique.
                case StandardShaders.InstancedShader2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.InstancedParticleVertexShader3D +
                        Base3DWrappers.Shaders.ShaderConstructor.InstancedParticlePixelShader3D + @"
                                technique InstancedShader2D
                                {
                                    pass P0 //post
                                    {
    	                                VertexShader = compile vs_3_0 VertexTransform2D();
    	                                PixelShader  = compile ps_3_0 StandardInstancedAlphaBlendedPixelShaderPost();
                                    }
                                }
                                        ";
                    // This technique has a single pass, index 0.
                    EffectName = "InstancedShader2D";
                    break;
                // The shadow-map fragments supply their own entry points,
                // ShadowMappedVertexTransform and ShadowMappedPixelShader, instead of the shared
                // VertexTransform.
                case StandardShaders.ShadowMapShader:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.RenderToShadowMapVertexShader +
                        Base3DWrappers.Shaders.ShaderConstructor.RenderToShadowMapPixelShader + @"
                            technique ShadowMapShader
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 ShadowMappedVertexTransform();
	                                PixelShader  = compile ps_3_0 ShadowMappedPixelShader();
                                }
                            }
                        ";
                    EffectName = "ShadowMapShader";
                    break;
                // The effect DepthNFogRenderer assigns to its shader settings: the screen-space
                // vertex fragment plus the fog and blur redraw pixel fragment, in one pass.
                case StandardShaders.FogBlurRedrawShader2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.FogBlurRedrawPixelShader + @"
                            technique FogBlurRedrawShader2D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 FogBlurRedrawPixelShader();
                                }
                            }
                        ";
                    EffectName = "FogBlurRedrawShader2D";
                    break;
                // Plain screen-space redraw. Its technique name, RedrawShader2D, is also declared
                // and returned by the avatar and scene-merge cases below.
                case StandardShaders.RedrawShader2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.RedrawPixelShader + @"
                            technique RedrawShader2D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 RedrawPixelShader();
                                }
                            }
                        ";
                    EffectName = "RedrawShader2D";
                    break;
                // Declares technique RedrawShader2D, the same as the plain redraw, so the returned
                // name alone does not tell these effects apart. The active pass calls
                // RedrawAvatarsPixelShaderTest. The P1 block is an HLSL comment and is not
                // compiled.
                case StandardShaders.RedrawAvatarsPixelShader:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.RedrawAvatarPixelShader + @"
                            technique RedrawShader2D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 RedrawAvatarsPixelShaderTest();
                                }
//                                pass P1
//                                {
//	                                VertexShader = compile vs_3_0 VertexTransform();
//	                                PixelShader  = compile ps_3_0 RedrawAvatarsPixelShaderTest2();
//                                }
                            }
                        ";
                    // Identical to the plain redraw's name even though the source differs.
                    EffectName = "RedrawShader2D";
                    break;
                // Scene merge also declares RedrawShader2D; its source differs from the other two
                // only in the pixel fragment and entry point.
                case StandardShaders.SceneMergeShader2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.SceneMergePixelShader + @"
                            technique RedrawShader2D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 SceneMergePixelShader();
                                }
                            }
                        ";
                    // Third case returning RedrawShader2D as its name.
                    EffectName = "RedrawShader2D";
                    break;
                // Glow redraw pixel fragment over the screen-space vertex fragment, in one pass.
                case StandardShaders.GlowRedrawShader2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.GlowRedrawPixelShader + @"
                            technique GlowRedrawShader2D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 GlowRedrawPixelShader();
                                }
                            }
                        ";
                    EffectName = "GlowRedrawShader2D";
                    break;
                // Luminance pass using the LuminanceTexture entry point. Its technique name,
                // LuminanceShader2D, is shared with the downsize case that follows.
                case StandardShaders.LuminancePixelShader2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.LuminancePixelShader + @"
                            technique LuminanceShader2D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 LuminanceTexture();
                                }
                            }
                        ";
                    EffectName = "LuminanceShader2D";
                    break;
                // Declares the same technique name as the luminance case, but joins the downsize
                // fragment and calls DownSizeTexture.
                case StandardShaders.LuminanceDownSizePixelShader2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.LuminanceDownSizePixelShader + @"
                            technique LuminanceShader2D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 DownSizeTexture();
                                }
                            }
                        ";
                    // Same returned name as the luminance case even though the pixel entry point
                    // differs.
                    EffectName = "LuminanceShader2D";
                    break;
                // Single-pass glow effect from the glow fragment.
                case StandardShaders.GlowShader2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.GlowShader + @"
                            technique GlowShader2D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 GlowPixelShader();
                                }
                            }
                        ";
                    EffectName = "GlowShader2D";
                    break;
                // Gaussian scene blur in one pass. The technique is named SceneBlurPixelShader2D,
                // not after the enum value, and EffectName carries the technique name.
                case StandardShaders.SceneBlurShader2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.GaussianSceneBlurShader + @"
                            technique SceneBlurPixelShader2D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 SceneBlurPixelShader();
                                }
                            }
                        ";
                    // Technique name, not enum name.
                    EffectName = "SceneBlurPixelShader2D";
                    break;
                // Screen-space pass from the MSJaggyBlur fragment; the technique and entry point
                // names are taken as written in that fragment.
                case StandardShaders.MSJaggyBlurShader2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.MSJaggyBlurBlurShader + @"
                            technique MSJaggyBlurPixelShader2D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 MSJaggyBlurPixelShader();
                                }
                            }
                        ";
                    EffectName = "MSJaggyBlurPixelShader2D";
                    break;
                // Separable Gaussian glow blur: P0 runs the X entry point and P1 the Y entry
                // point, both with VertexTransformSized instead of VertexTransform. The P2 block
                // is an HLSL comment and is not compiled, so the technique has passes 0 and 1.
                case StandardShaders.GlowBlurShader2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.GaussianGlowBlurShader + @"
                            technique GlowBlurShader2D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransformSized();
	                                PixelShader  = compile ps_3_0 GlowBlurPixelShaderX();
                                }
                                pass P1
                                {
	                                VertexShader = compile vs_3_0 VertexTransformSized();
	                                PixelShader  = compile ps_3_0 GlowBlurPixelShaderY();
                                }
//                                pass P2
//                                {
//	                                VertexShader = compile vs_3_0 VertexTransformSized();
//	                                PixelShader  = compile ps_3_0 GlowCreationAndBlurPixelShaderX();
//                                }
                            }
                        ";
                    EffectName = "GlowBlurShader2D";
                    break;
                // Text rendering from the 2D vertex fragment and the basic letter pixel fragment,
                // with LetterTexture as the entry point.
                case StandardShaders.LetterShader2D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShader2D +
                        Base3DWrappers.Shaders.ShaderConstructor.LetterBasicPixelShader + @"
                            technique LetterShader2D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 LetterTexture();
                                }
                            }
                        ";
                    EffectName = "LetterShader2D";
                    break;
                // 3D vertex fragment with the splatter pixel fragment, in one pass.
                case StandardShaders.SplatterTextureShader3D:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShader3D +
                           Base3DWrappers.Shaders.ShaderConstructor.SplatterRenderPixelShader + @"
                            technique SplatterTextureShader3D
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 SplatterTexturePixelShader();
                                }
                            }
                        ";
                    EffectName = "SplatterTextureShader3D";
                    break;
                // Edge detection and edge blur share one fragment, EdgeDetectNBlurPixelShader;
                // this case selects the detect entry point.
                case StandardShaders.EdgeDetectPixelShader:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.EdgeDetectNBlurPixelShader + @"
                                            technique EdgeDetectPixelShader
                                            {
                                                pass P0
                                                {
                	                                VertexShader = compile vs_3_0 VertexTransform();
                	                                PixelShader  = compile ps_3_0 EdgeDetectPixelShader();
                                                }
                                            }
                                        ";
                    EffectName = "EdgeDetectPixelShader";
                    break;
                // Joins the same source as edge detect; only the technique name and the pixel
                // entry point, EdgeBlurPixelShader, differ.
                case StandardShaders.EdgeBlurPixelShader:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.EdgeDetectNBlurPixelShader + @"
                                            technique EdgeBlurPixelShader
                                            {
                                                pass P0
                                                {
                	                                VertexShader = compile vs_3_0 VertexTransform();
                	                                PixelShader  = compile ps_3_0 EdgeBlurPixelShader();
                                                }
                                            }
                                        ";
                    EffectName = "EdgeBlurPixelShader";
                    break;
                // The define comes before the vertex fragment, so later uses of ViewProj in the
                // joined text resolve to ViewProj3D. The 2D case below maps it to ViewProj2D,
                // which lets one ImageWarpShader fragment serve both.
                case StandardShaders.ImageWarpShader3D:
                    Code = "#define ViewProj ViewProj3D" +
                        Base3DWrappers.Shaders.ShaderConstructor.VertexShader3D +
                        Base3DWrappers.Shaders.ShaderConstructor.ImageWarpShader + @"
                                            technique ImageWarpShader3D
                                            {
                                                pass P0
                                                {
                	                                VertexShader = compile vs_3_0 VertexTransform();
                	                                PixelShader  = compile ps_3_0 ImageWarpPixelShader();
                                                }
                                            }
                                        ";
                    EffectName = "ImageWarpShader3D";
                    break;
                // 2D counterpart: ViewProj becomes ViewProj2D and the 2D vertex fragment replaces
                // the 3D one.
                case StandardShaders.ImageWarpShader2D:
                    Code = "#define ViewProj ViewProj2D" +
                        Base3DWrappers.Shaders.ShaderConstructor.VertexShader2D +
                        Base3DWrappers.Shaders.ShaderConstructor.ImageWarpShader + @"
                                            technique ImageWarpShader2D
                                            {
                                                pass P0
                                                {
                	                                VertexShader = compile vs_3_0 VertexTransform();
                	                                PixelShader  = compile ps_3_0 ImageWarpPixelShader();
                                                }
                                            }
                                        ";
                    EffectName = "ImageWarpShader2D";
                    break;
                // Screen-space vertex fragment with the debug render pixel fragment, in one pass.
                case StandardShaders.DebugRenderPixelShader:
                    Code = Base3DWrappers.Shaders.ShaderConstructor.VertexShaderScreen2D +
                        Base3DWrappers.Shaders.ShaderConstructor.DebugRenderPixelShader + @"
                            technique DebugRenderPixelShader
                            {
                                pass P0
                                {
	                                VertexShader = compile vs_3_0 VertexTransform();
	                                PixelShader  = compile ps_3_0 DebugRenderPixelShader();
                                }
                            }
                        ";
                    EffectName = "DebugRenderPixelShader";
                    break;
                // Any enum value without a case throws here, with the value's name in the message.
                default:
                    throw (new Exception("Unknown Built in Effect : " + Shader.ToString()));
            }

            // Index 0 holds the HLSL source and index 1 the technique name, which is null for
            // SharedVars.
            return new string[] { Code, EffectName };

        }
    }
}

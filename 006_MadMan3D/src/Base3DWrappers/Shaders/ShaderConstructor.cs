using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Base3DWrappers.Shaders
{
    public static class ShaderConstructor
    {
        public static string RenderToShadowMapVertexShader
        {
            get
            {
                return "#define ViewProj ViewProj3D\r\n" +
                      "                      #define TwoD false" +
                      CommonVars + Boning + @"

shared extern float4x4 GlobalLightViewProj3D;
shared extern float3 GlobalLightPosition;
shared extern float GlobalLightMaxDistance;


struct VS_INPUT
{
	float3 position : POSITION0;
	float3 normal : NORMAL0;
	float2 texCoords : TEXCOORD0;
	float4 blendWeights : BLENDWEIGHT0;
	int4 blendIndices : BLENDINDICES0;
};

struct VS_OUTPUT
{
	float4 position: POSITION;
    float3 posWorld: TEXCOORD0;
};

struct PS_INPUT
{
    float3 posWorld: TEXCOORD0;
};

VS_OUTPUT ShadowMappedVertexTransform(VS_INPUT input)
{
	VS_OUTPUT output = (VS_OUTPUT)0;
	
    float3 position = input.position;
    if(IsBoned)
    {
        BLEND_INPUT blend_in = (BLEND_INPUT)0;
        blend_in.position = input.position;
        blend_in.normal = input.normal;
        blend_in.blendWeights = input.blendWeights;
        blend_in.blendIndices = input.blendIndices;
	    BLEND_OUTPUT blend_struct = BlendingTransform(blend_in);
	    position.xyz = blend_struct.position.xyz;
    }

    float4 temp = mul(float4(position.xyz, 1.0f), World);
	output.posWorld.xyz = temp.xyz / temp.w;
    output.position = mul(float4(output.posWorld.xyz, 1.0f), GlobalLightViewProj3D);
    

	return output;
}


    ";
            }
        }

        public static string ImageWarpShader
        {
            get
            {
                return @"

extern float Warp;
extern float BrightnessMult;

struct WARPPS_OUTPUT
{
    float4 color : COLOR0;
};

WARPPS_OUTPUT ImageWarpPixelShader(PS_INPUT input)
{
    float3 position = input.posWorld;
    float3 normal = input.normal;

    DepthCheck(input.posWorld, input.PosZW);

    if(UseBumpMap)
    {

        float3 samp = tex2D(BumpSampler, input.texCoords);
        if(UseBumpMergeTexture)
        {
            samp = lerp(samp, tex2D(BumpMergeTextureSampler, input.texCoords), BumpMergeValue);
        }

        //normal = normalize(2.0f * tex2D(BumpSampler, input.texCoords) - 1.0f);
        normal = normalize(2.0f * samp - 1.0f);
        float3 facenormal = normalize(input.normal);
        float3 tangent = normalize(input.tangent);

        float3x3 TBN;
        TBN[0] = tangent;
        TBN[1] = cross(float3(tangent.xyz), facenormal);
        TBN[2] = facenormal;

        normal = normalize(mul(normal, TBN));
    }


    //offset position based on normal
    //position = position - normal;
    
    float3 offset = Warp * reflect(normalize(EyePos - position), normal);
    if(Lighting2D)
    {
        offset = Warp * reflect(float3(0,0,-1), normal);
    }

    
    position = position - offset;
    //reflect?

    //calc screen tex coords
    float2 texCoords;

    float4 screen_pos = GetPosition(position, ViewProj);//ViewProj3D);
    screen_pos.xyz = screen_pos.xyz / screen_pos.w;

    texCoords.x = .5f + screen_pos.x / 2;
    texCoords.y = .5f - screen_pos.y / 2;

    texCoords.x -= HalfPixelSizeX;
    texCoords.y -= HalfPixelSizeY;
    
    //texCoords = saturate(texCoords);
    texCoords = clamp(texCoords, .01f, .99f);

    WARPPS_OUTPUT output = (WARPPS_OUTPUT)0;
    output.color.rgb = BrightnessMult * DecodeToColor(tex2D(BaseTextureSampler, texCoords));
   

    float3 diffuse = MtrlDiffuse;

    if(Alpha > 0)
    {

        if(FallOffMultiplier > 0)
        {
            float lval = saturate(FallOffMultiplier * (1 - dot(normal, normalize(EyePos - input.posWorld))));
            diffuse.rgb = lerp(MtrlDiffuse.rgb, MtrlFallOff.rgb, lval);
        }

        

        if(UseLighting)
        {
            float specular = MtrlSpecular;
            if(UseSpecularMap)
            {
                specular = tex2D(SpecularSampler, input.texCoords).b * MtrlSpecular; 
            }

            SUBLIGHTING_OUTPUT lighting = SubLightingTransformTest(
                    GlobalLight_Position, GlobalLight_Ambient, GlobalLight_Diffuse, GlobalLight_Specular, -1,
                    input.posWorld, normal, MtrlSpecPwr, 1);

            diffuse.rgb = diffuse.rgb * (MtrlEmissive + lighting.diffuseLight.rgb) + specular * lighting.specularLight.rgb;
        }
        
    }

    output.color.rgb = lerp(output.color.rgb, diffuse.rgb, Alpha);

    output.color = EncodeFromColor(output.color.rgb,1);

    return output;
    
};






    ";
            }
        }

        public static string SplatterRenderPixelShader
        {
            get
            {
                return @"


extern float3 SplatterPosition;
extern float SplatterRadius;
extern float SplatterAlpha;
extern float TextureRepetition;
//shared extern float ZNearPlane;

extern Texture SplatterTexture;


sampler SplatterTextureSampler = sampler_state
{
	Texture = (SplatterTexture);
	MinFilter = LINEAR;
	MagFilter = LINEAR;
	MipFilter = LINEAR;
	AddressU = WRAP;
	AddressV = WRAP;
};

extern Texture ExtrasTexture;
sampler ExtrasTextureSampler = sampler_state
{
	Texture = (ExtrasTexture);
	MinFilter = POINT;
	MagFilter = POINT;
	MipFilter = POINT;
	AddressU = WRAP;
	AddressV = WRAP;
};

struct SPLATTERPS_OUTPUT
{
    float4 color : COLOR0;
};


SPLATTERPS_OUTPUT SplatterTexturePixelShader(PS_INPUT input)
{
    SPLATTERPS_OUTPUT output;


    float4 screen_pos = GetPosition(input.posWorld, ViewProj3D);
    screen_pos.xyz = screen_pos.xyz / screen_pos.w;

    input.texCoords.x = .5f + screen_pos.x / 2;
    input.texCoords.y = .5f - screen_pos.y / 2;

    input.texCoords.x -= HalfPixelSizeX;
    input.texCoords.y -= HalfPixelSizeY;

    float4 temp = tex2D(ExtrasTextureSampler, input.texCoords);
    float SplatterIntensity = (frac(temp.g) - .1f) / .7f;

    if(SplatterIntensity <= 0)
    {
        clip(-1);
    }

    temp = tex2D(PositionTextureSampler, input.texCoords);
    float4 position = mul(float4(screen_pos.x, screen_pos.y, temp.r,1), InvViewProj3D);
    position.xyzw /= position.w;

    if(distance(SplatterPosition, float3(position.xyz)) > SplatterRadius)
    {
        clip(-1);
    }

    
    
    float2 splatterTexCoords;
    splatterTexCoords.x = (position.x - SplatterPosition.x) - (position.y - SplatterPosition.y);
    splatterTexCoords.y = (position.z- SplatterPosition.z) + (position.y - SplatterPosition.y);
    splatterTexCoords.xy = 2 * TextureRepetition * splatterTexCoords.xy / (2 * SplatterRadius);
    splatterTexCoords.xy = .5f + .5f * splatterTexCoords.xy; //center

    output.color = tex2D(SplatterTextureSampler, splatterTexCoords);
    output.color.a *= SplatterIntensity * SplatterAlpha;

    

    return output;
}


    

    ";
            }
        }

        public static string RedrawAvatarPixelShader
        {
            get
            {
                return @"

        
        extern Texture AvatarTexture;
        sampler RedrawTextureSampler = sampler_state
        {
	        Texture = (AvatarTexture);
	        MinFilter = POINT;
	        MagFilter = POINT;
	        MipFilter = POINT;
	        AddressU = WRAP;
	        AddressV = WRAP;
        };
        sampler RedrawTextureSamplerLinear = sampler_state
        {
	        Texture = (AvatarTexture);
	        MinFilter = LINEAR;
	        MagFilter = LINEAR;
	        MipFilter = LINEAR;
	        AddressU = WRAP;
	        AddressV = WRAP;
        };
       
        struct REDRAWPS_OUTPUT
        {
	        float4 color : COLOR0;
        };

        REDRAWPS_OUTPUT RedrawAvatarsPixelShader(PS_INPUT input)
        {
            float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
            screen_pos.xyz = screen_pos.xyz / screen_pos.w;

            float2 texCoords;

            texCoords.x = .5f + screen_pos.x / 2;
            texCoords.y = .5f - screen_pos.y / 2;

            texCoords.x -= HalfPixelSizeX;
            texCoords.y -= HalfPixelSizeY;
            
            REDRAWPS_OUTPUT output =(REDRAWPS_OUTPUT)0;

            output.color = tex2D(RedrawTextureSampler, texCoords);

            clip(output.color.a - .001f);

            
            //float2 localTexCoords;

            //localTexCoords
            //output.color += tex2D(RedrawTextureSampler, texCoords);

            output.color = EncodeFromColor(output.color.rgb,1);
        
            return output;
        }



        float4 PixelCheck(float2 texCoords, int i, int j)
        {
            texCoords.x += i * HalfPixelSizeX * 2.0f;
            texCoords.y += i * HalfPixelSizeX * 2.0f;
            return tex2D(RedrawTextureSampler, texCoords);
        }

        REDRAWPS_OUTPUT RedrawAvatarsPixelShaderTest(PS_INPUT input)
        {
            float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
            screen_pos.xyz = screen_pos.xyz / screen_pos.w;

            float2 texCoords;

            texCoords.x = .5f + screen_pos.x / 2;
            texCoords.y = .5f - screen_pos.y / 2;

            texCoords.x -= HalfPixelSizeX;
            texCoords.y -= HalfPixelSizeY;
            
            REDRAWPS_OUTPUT output =(REDRAWPS_OUTPUT)0;

            output.color = tex2D(RedrawTextureSampler, texCoords);

            clip(output.color.a - .001f);

            float4 check;
            float threshold = .1f;
            int i;
            int j;
            
            i=0;j=1;
            check = PixelCheck(texCoords, i, j);
            if(check.a < threshold) { output.color = PixelCheck(texCoords, -i, -j); }

            i=1;j=0;
            check = PixelCheck(texCoords, i, j);
            if(check.a < threshold) { output.color = PixelCheck(texCoords, -i, -j); }

            i=0;j=-1;
            check = PixelCheck(texCoords, i, j);
            if(check.a < threshold) { output.color = PixelCheck(texCoords, -i, -j); }

            i=-1;j=0;
            check = PixelCheck(texCoords, i, j);
            if(check.a < threshold) { output.color = PixelCheck(texCoords, -i, -j); }

            output.color = EncodeFromColor(output.color.rgb,1);
        
            return output;
        }




        REDRAWPS_OUTPUT RedrawAvatarsPixelShaderTest2(PS_INPUT input)
        {
            float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
            screen_pos.xyz = screen_pos.xyz / screen_pos.w;

            float2 texCoords;

            texCoords.x = .5f + screen_pos.x / 2;
            texCoords.y = .5f - screen_pos.y / 2;

            texCoords.x -= HalfPixelSizeX;
            texCoords.y -= HalfPixelSizeY;
            
            REDRAWPS_OUTPUT output =(REDRAWPS_OUTPUT)0;

            output.color = tex2D(RedrawTextureSampler, texCoords);

            clip(output.color.a - .001f);

            float4 check;
            float threshold = .1f;
            int i;
            int j;
            int divo = 0;
            float4 mergeColor = float4(0,0,0,0);
            
            for(int i=-1;i<=1;i++)
            {
                for(int j=-1;j<=1;j++)
                {
                    check = PixelCheck(texCoords, i, j);
                    if(check.a < threshold) 
                    { 
                        mergeColor += PixelCheck(texCoords, -i, -j); 
                        divo++; 
                    }
                }
            }

            if(divo > 0)
            {
                output.color.rgb = mergeColor.rgb / divo;
            }

            output.color = EncodeFromColor(output.color.rgb,1);
        
            return output;
        }


   
            ";
            }
        }

        public static string GlowShader
        {
            get
            {
                return @"" + LuminanceCommon + @"



extern Texture FinalSceneTexture;
sampler FinalSceneTextureSampler = sampler_state
{
    Texture = (FinalSceneTexture);
    MinFilter = POINT;
    MagFilter = POINT;
    MipFilter = POINT;
    AddressU = BORDER;
    AddressV = BORDER;
    BorderColor = 0;
};

//extern Texture ExtrasTexture;
//sampler ExtrasTextureSampler = sampler_state
//{
//    Texture = (ExtrasTexture);
//    MinFilter = POINT;
//    MagFilter = POINT;
//    MipFilter = POINT;
//    AddressU = BORDER;
//    AddressV = BORDER;
//    BorderColor = 0;
//};
//
//extern Texture DiffuseTexture;
//sampler DiffuseTextureSampler = sampler_state
//{
//	Texture = (DiffuseTexture);
//	MinFilter = POINT;
//	MagFilter = POINT;
//	MipFilter = POINT;
//	AddressU = WRAP;
//	AddressV = WRAP;	
//};


struct GLOWPS_OUTPUT
{
    float4 color : COLOR0;
};

float g_fThreshold = 0.7f;

GLOWPS_OUTPUT GlowPixelShader(PS_INPUT input)
{
    float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
    screen_pos.xyz = screen_pos.xyz / screen_pos.w;

    float2 texCoords;

    texCoords.x = .5f + screen_pos.x / 2;
    texCoords.y = .5f - screen_pos.y / 2;

    //texCoords.x -= HalfPixelSizeX;
    //texCoords.y -= HalfPixelSizeY;
    float2 DOffset = 0.5f / DestDimensions;
    texCoords.xy = texCoords.xy + DOffset.xy;

    GLOWPS_OUTPUT output =(GLOWPS_OUTPUT)0;

  
    //float tempr = tex2D(ExtrasTextureSampler, texCoords).r;
    //float emissive = tempr * MaxEmissive;

    float3 basecolor = DecodeToColor(tex2D(FinalSceneTextureSampler, texCoords));
    
    
    //post use of emissive
    //output.color = float4(ToneMap(emissive * basecolor.rgb), 1.0f);
    //if(emissive > 0)
    {
        output.color = float4(ToneMap(basecolor.rgb), 1.0f);
    }
    
    
		
    output.color -= g_fThreshold;
    output.color = EncodeFromColor(max(output.color, 0.0f).rgb,1);


    return output;
}

            ";
            }
        }


        public static string EdgeDetectNBlurPixelShader
        {
            get
            {
                return @"

        extern float DepthEdgeThreshold;// = .9f
        extern float NormalEdgeThreshold;// = .5f;

        extern Texture NormalTexture;
        sampler NormalTextureSampler = sampler_state
        {
	        Texture = (NormalTexture);
	        MinFilter = POINT;
	        MagFilter = POINT;
	        MipFilter = POINT;
	        AddressU = WRAP;
	        AddressV = WRAP;
        };

        extern Texture SceneTexture;
        sampler SceneTextureSampler = sampler_state
        {
	        Texture = (SceneTexture);
	        MinFilter = POINT;
	        MagFilter = POINT;
	        MipFilter = POINT;
	        AddressU = WRAP;
	        AddressV = WRAP;
        };

        extern Texture ExtrasTexture;
        sampler ExtrasTextureSampler = sampler_state
        {
	        Texture = (ExtrasTexture);
	        MinFilter = POINT;
	        MagFilter = POINT;
	        MipFilter = POINT;
	        AddressU = WRAP;
	        AddressV = WRAP;
        };
        

        extern Texture EdgeDetectTexture;
        sampler EdgeTextureSampler = sampler_state
        {
	        Texture = (EdgeDetectTexture);
	        MinFilter = POINT;
	        MagFilter = POINT;
	        MipFilter = POINT;
	        AddressU = WRAP;
	        AddressV = WRAP;
        };

        struct EDGEDETECTPS_OUTPUT
        {
        	float4 color : COLOR0;
        };
        
        
        
        int GetObjectID(float i, float j, float2 texCoords)
        {
//            texCoords.xy = clamp(float2(texCoords.x + i*2*HalfPixelSizeX, texCoords.y + j*2*HalfPixelSizeY).xy, 0, 1);
//            float4 temp = tex2D(ExtrasTextureSampler, texCoords);
//            return round(MaxObjectID * temp.g);
            texCoords.xy = clamp(float2(texCoords.x + i*2*HalfPixelSizeX, texCoords.y + j*2*HalfPixelSizeY).xy, 0, 1);
            float4 temp = tex2D(PositionTextureSampler, texCoords);
            //return round(MaxObjectID * temp.g);
            return round(temp.g);
        }        

        float TexelCheck(float i, float j, float2 texCoords, float2 screen_pos)
        {
            texCoords.xy = clamp(float2(texCoords.x + i*2*HalfPixelSizeX, texCoords.y + j*2*HalfPixelSizeY).xy, 0, 1);
            float temp = tex2D(PositionTextureSampler, texCoords).r;
            float4 position = mul(float4(screen_pos.x, screen_pos.y, temp,1), InvViewProj3D);
            position.xyzw /= position.w;
            return distance(EyePos, float3(position.xyz));
        }

        bool DepthTexelCheck(float i, float j, float2 texCoords, float2 screen_pos, float currentDepth)
        {
            return abs(currentDepth - TexelCheck(i, j, texCoords, screen_pos)) > DepthEdgeThreshold; // .9f;
        }


        float3 GetNormal(float i, float j, float2 texCoords)
        {
            texCoords.xy = clamp(float2(texCoords.x + i*2*HalfPixelSizeX, texCoords.y + j*2*HalfPixelSizeY).xy, 0, 1);
            return 2 * (tex2D(NormalTextureSampler, texCoords).xyz - .5f);
        }

        bool NormalCheck(float i, float j, float2 texCoords, float3 currentNormal)
        {
            return dot(currentNormal, GetNormal(i, j, texCoords)) < NormalEdgeThreshold; //.5f;
        }


        int EdgeDetect2(float i, float j, float2 screen_pos, float2 texCoords, int ObjectID, float currentDepth, float3 currentNormal)
        {
            int ret = 0;
            int ID = GetObjectID(i, j, texCoords);
            if(ID != ObjectID){ret = 1;}
            //else if(DepthTexelCheck(i,j, texCoords, screen_pos, currentDepth)){ret = 2;}
            //else if(NormalCheck(i, j, texCoords, currentNormal)){ret=3;}
            return ret;
        }

        float3 TexelCheck(float i, float j, float2 texCoords)
        {
            texCoords.xy = clamp(float2(texCoords.x + i*2*HalfPixelSizeX, texCoords.y + j*2*HalfPixelSizeY).xy, 0, 1);
            return DecodeToColor(tex2D(SceneTextureSampler, texCoords));
        }

#define MAXVAL 3.0f

        EDGEDETECTPS_OUTPUT EdgeDetectPixelShader(PS_INPUT input)
        {
            float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
            screen_pos.xyz = screen_pos.xyz / screen_pos.w;

            float2 texCoords;

            texCoords.x = .5f + screen_pos.x / 2;
            texCoords.y = .5f - screen_pos.y / 2;

            texCoords.x -= HalfPixelSizeX;
            texCoords.y -= HalfPixelSizeY;

            //float currentDepth = TexelCheck(0,0, texCoords, screen_pos);
            //float3 currentNormal = GetNormal(0, 0, texCoords);
            float currentDepth = 0;
            float3 currentNormal = float3(0,1,0);
            int ObjectID = GetObjectID(0,0,texCoords);

            EDGEDETECTPS_OUTPUT output =(EDGEDETECTPS_OUTPUT)0;
            
            //if(EdgeBlurEnabled)
            {
                int val;
                int x,y,a,b,c,d;
                
                x=1;y=0;
                a=2;b=0;
                c=-1;d=0;
                val = EdgeDetect2(x,y, screen_pos, texCoords, ObjectID, currentDepth, currentNormal);
                output.color.r = val / MAXVAL;


                x=0;y=1;
                a=0;b=2;
                c=0;d=-1;
                val = EdgeDetect2(x,y, screen_pos, texCoords, ObjectID, currentDepth, currentNormal);
                output.color.g = val / MAXVAL;

                x=-1;y=0;
                a=-2;b=0;
                c=1;d=0;
                val = EdgeDetect2(x,y, screen_pos, texCoords, ObjectID, currentDepth, currentNormal);
                output.color.b = val / MAXVAL;

                x=0;y=-1;
                a=0;b=-2;
                c=0;d=1;
                val = EdgeDetect2(x,y, screen_pos, texCoords, ObjectID, currentDepth, currentNormal);
                output.color.a = val / MAXVAL;

            }
            return output;
        }



#define CHECKCODE2 if(val == 1)\
                { \
                    edgecolor += TexelCheck(a,b,texCoords);\
                    edgecolor += TexelCheck(c,d,texCoords);\
                    edges += 2;\
                }\
                else if (val >= 2)\
                {\
                    edgecolor +=  .7f * basecolor + .3f * TexelCheck(x,y,texCoords);\
                    edges += 1;\
                }

#define CHECKCODE if(val > 0)\
                {\
                    edgecolor +=  .7f * basecolor + .3f * TexelCheck(x,y,texCoords);\
                    edges += 1;\
                }

        

        EDGEDETECTPS_OUTPUT EdgeBlurPixelShader(PS_INPUT input)
        {
            float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
            screen_pos.xyz = screen_pos.xyz / screen_pos.w;

            float2 texCoords;

            texCoords.x = .5f + screen_pos.x / 2;
            texCoords.y = .5f - screen_pos.y / 2;

            texCoords.x -= HalfPixelSizeX;
            texCoords.y -= HalfPixelSizeY;

            float currentDepth = TexelCheck(0,0, texCoords, screen_pos);
            float3 currentNormal = GetNormal(0, 0, texCoords);
            int ObjectID = GetObjectID(0,0,texCoords);

            EDGEDETECTPS_OUTPUT output =(EDGEDETECTPS_OUTPUT)0;

            int edges = 0;
            float3 edgecolor = float3(0,0,0);
            
            //if(EdgeBlurEnabled)
            {
                
                int val;
                float3 basecolor = TexelCheck(0,0,texCoords);
                int x,y,a,b,c,d;
                float4 edgeVals = tex2D(EdgeTextureSampler, texCoords);
                
                x=1;y=0;
                a=2;b=0;
                c=-1;d=0;
                val = round(edgeVals.r * MAXVAL);
                CHECKCODE

                x=0;y=1;
                a=0;b=2;
                c=0;d=-1;
                val = round(edgeVals.g * MAXVAL);
                CHECKCODE

                x=-1;y=0;
                a=-2;b=0;
                c=1;d=0;
                val = round(edgeVals.b * MAXVAL);
                CHECKCODE

                x=0;y=-1;
                a=0;b=-2;
                c=0;d=1;
                val = round(edgeVals.a * MAXVAL);
                CHECKCODE
            }

            if(edges > 0)
            {
                edgecolor = edgecolor / edges;
                output.color = EncodeFromColor(edgecolor,1);
                
            }
            else
            {
                output.color = tex2D(SceneTextureSampler, texCoords);
                
            }



            return output;
        }



            ";
            }
        }

        public static string RenderToShadowMapPixelShader
        {
            get
            {
                return @"

//extern int ShadowID;

struct PS_OUTPUT_SHADOW
{
	float4 color : COLOR0;
};

PS_OUTPUT_SHADOW ShadowMappedPixelShader(PS_INPUT input)
{
    PS_OUTPUT_SHADOW output = (PS_OUTPUT_SHADOW)0;

    float dist = abs(distance(GlobalLightPosition, input.posWorld));
	//dist = dist / GlobalLightMaxDistance;

	//output.color = float4(dist, ObjectID / MaxObjectID, 1, 1);
    output.color = float4(dist, ObjectID, 1, 1);

	return output;


}
";
            }
        }


        public static string SubLightingPixelShader
        {
            get
            {
                return @"

struct SUBLIGHTING_OUTPUT
{
	float4 diffuseLight;
    float4 specularLight;
};

shared extern float3 GlobalLight_Position;
shared extern float3 GlobalLight_Ambient;
shared extern float3 GlobalLight_Diffuse;
shared extern float3 GlobalLight_Specular;



#define LIGHTCOUNT 4

shared extern float3 Light_Positions[LIGHTCOUNT];
shared extern float3 Light_Ambients[LIGHTCOUNT];
shared extern float3 Light_Diffuses[LIGHTCOUNT];
shared extern float3 Light_Speculars[LIGHTCOUNT];
shared extern float3 Light_Attenuations[LIGHTCOUNT];

//shared extern bool Light_IsLocals[LIGHTCOUNT];
//shared extern float3 Light_AreaCenters[LIGHTCOUNT];
shared extern float Light_AreaRadii[LIGHTCOUNT];
shared extern bool Light_IsDirectionals[LIGHTCOUNT];
shared extern float3 Light_Directions[LIGHTCOUNT];

shared extern float Light_AngleMins[LIGHTCOUNT];
shared extern float Light_AngleMaxs[LIGHTCOUNT];

//shared extern int TotalLights;
//extern int LightIntersectionIndices[LIGHTCOUNT];
//extern int LightIntersectionCount;

extern int CurrentLightIndex;

SUBLIGHTING_OUTPUT SubLightingTransformTest(float3 light_position, float3 light_ambient, float3 light_diffuse, float3 light_specular, float light_radius,
        float3 position, float3 normal, float specularPower, float Attenuation)
{
    SUBLIGHTING_OUTPUT output = (SUBLIGHTING_OUTPUT)0;
    output.specularLight = float4(0,0,0,1);

    output.diffuseLight = float4(0,0,0,1);

    float3 toEyeVector = normalize(EyePos - position);
    //if(Lighting2D){toEyeVector = float3(0,0,1);}

    float3 lightVector = normalize(light_position - position);
    //if(Lighting2D){lightVector = float3(0,0,1);}

    //diffuse
    float s = max(dot(normal, lightVector), 0.0f);
    float3 diffuse = s*float3(light_diffuse.rgb);

    //specular
    float3 reflectVecor = reflect(-lightVector, normal);
    //float t = pow(max(dot(reflectVecor, toEyeVector),0.0f), specularPower);
    float t = pow(saturate(dot(reflectVecor, toEyeVector)), specularPower);
    float3 spec = t*float3(light_specular.rgb);
	
    //float d = distance(light_position, position);
    
    //float A = light_attenuation.x + light_attenuation.y*d + light_attenuation.z*d*d;
    //A = 1 / A;
    
//    float A = 1;
//    if(light_radius > 0)
//    {
//        A = light_attenuation.x;
//        A += light_attenuation.y * (1 - (d / light_radius));
//        A += light_attenuation.z * (1 - (d * d / (light_radius * light_radius)));
//        A = saturate(A);
//        
//    }       
	
    output.diffuseLight.rgb += (light_ambient.rgb + diffuse.rgb) * Attenuation;
    output.specularLight.rgb += spec.rgb * Attenuation;

    return output;
    
}



float3 SubLightingLocalLight(int i, float3 diffuse, float specular, float3 normal, float3 position)
{
    float3 retColor = float3(0,0,0);

    //if(i < TotalLights && Light_AreaRadii[i] > distance(Light_Positions[i], float3(position.xyz) ) )
    if(Light_AreaRadii[i] > distance(Light_Positions[i], float3(position.xyz) ) )
    {
        float ExtraA  = 1;
        bool skip = false;
        if(Light_IsDirectionals[i])
        {
            //angle = invcos(L.D)
            float3 toPixel = normalize(position - Light_Positions[i]);
            float angle = abs(acos(dot(toPixel, Light_Directions[i])));
            //skip = Light_Angles[i] < angle;

            if(angle > Light_AngleMins[i])
            {
                skip = Light_AngleMaxs[i] < angle;
                //ExtraA = 1 - ((angle - Light_AngleMins[i]) / (Light_AngleMaxs[i] - Light_AngleMins[i]));
                ExtraA = ((angle - Light_AngleMins[i]) / (Light_AngleMaxs[i] - Light_AngleMins[i]));
                ExtraA = 1 - ExtraA*ExtraA;

            }
            
        }
        if(!skip)
        {
            float d = distance(Light_Positions[i], position);
            float A = Light_Attenuations[i].x;
            A += Light_Attenuations[i].y * (1 - (d / Light_AreaRadii[i]));
            A += Light_Attenuations[i].z * (1 - (d * d / (Light_AreaRadii[i] * Light_AreaRadii[i])));
            A = ExtraA * saturate(A);

            SUBLIGHTING_OUTPUT lighting = SubLightingTransformTest(
                Light_Positions[i], Light_Ambients[i], Light_Diffuses[i], Light_Speculars[i], Light_AreaRadii[i],
                position, normal,  MtrlSpecPwr, A);
            
            retColor.rgb = (diffuse.rgb * lighting.diffuseLight.rgb) + (specular * lighting.specularLight.rgb);
        }
    }
    return retColor;
}



PSTEST_OUTPUT CreateLitOutput4Lights(float3 diffuse, float specular, float emissive, float3 normal, float3 position, float alpha)
{
    clip(alpha - AlphaTest);

    SUBLIGHTING_OUTPUT lighting = SubLightingTransformTest(
                GlobalLight_Position, GlobalLight_Ambient, GlobalLight_Diffuse, GlobalLight_Specular, -1,
                position, normal, MtrlSpecPwr, 1);


    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
    output.diffuse.rgb = (diffuse.rgb * (emissive + lighting.diffuseLight.rgb)) + (specular * lighting.specularLight.rgb);
    
    
    //output.diffuse.rgb += SubLightingLocalLight(1, diffuse, specular, normal, position).rgb;
    
    output.diffuse.rgb += SubLightingLocalLight(0, diffuse, specular, normal, position).rgb;
    output.diffuse.rgb += SubLightingLocalLight(1, diffuse, specular, normal, position).rgb;
    output.diffuse.rgb += SubLightingLocalLight(2, diffuse, specular, normal, position).rgb;
    output.diffuse.rgb += SubLightingLocalLight(3, diffuse, specular, normal, position).rgb;


    output.diffuse = EncodeFromColor(output.diffuse.rgb, alpha);

    return output;
}
PSTEST_OUTPUT CreateLitOutput3Lights(float3 diffuse, float specular, float emissive, float3 normal, float3 position, float alpha)
{
    clip(alpha - AlphaTest);

    SUBLIGHTING_OUTPUT lighting = SubLightingTransformTest(
                GlobalLight_Position, GlobalLight_Ambient, GlobalLight_Diffuse, GlobalLight_Specular, -1,
                position, normal, MtrlSpecPwr, 1);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
    output.diffuse.rgb = (diffuse.rgb * (emissive + lighting.diffuseLight.rgb)) + (specular * lighting.specularLight.rgb);
   
    output.diffuse.rgb += SubLightingLocalLight(0, diffuse, specular, normal, position).rgb;
    output.diffuse.rgb += SubLightingLocalLight(1, diffuse, specular, normal, position).rgb;
    output.diffuse.rgb += SubLightingLocalLight(2, diffuse, specular, normal, position).rgb;


    output.diffuse = EncodeFromColor(output.diffuse.rgb, alpha);

    return output;
}
PSTEST_OUTPUT CreateLitOutput2Lights(float3 diffuse, float specular, float emissive, float3 normal, float3 position, float alpha)
{
    clip(alpha - AlphaTest);

    SUBLIGHTING_OUTPUT lighting = SubLightingTransformTest(
                GlobalLight_Position, GlobalLight_Ambient, GlobalLight_Diffuse, GlobalLight_Specular, -1,
                position, normal, MtrlSpecPwr, 1);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
    output.diffuse.rgb = (diffuse.rgb * (emissive + lighting.diffuseLight.rgb)) + (specular * lighting.specularLight.rgb);
    
    output.diffuse.rgb += SubLightingLocalLight(0, diffuse, specular, normal, position).rgb;
    output.diffuse.rgb += SubLightingLocalLight(1, diffuse, specular, normal, position).rgb;

    output.diffuse = EncodeFromColor(output.diffuse.rgb, alpha);

    return output;
}
PSTEST_OUTPUT CreateLitOutput1Lights(float3 diffuse, float specular, float emissive, float3 normal, float3 position, float alpha)
{
    clip(alpha - AlphaTest);

    SUBLIGHTING_OUTPUT lighting = SubLightingTransformTest(
                GlobalLight_Position, GlobalLight_Ambient, GlobalLight_Diffuse, GlobalLight_Specular, -1,
                position, normal, MtrlSpecPwr, 1);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
    output.diffuse.rgb = (diffuse.rgb * (emissive + lighting.diffuseLight.rgb)) + (specular * lighting.specularLight.rgb);
    
    
    output.diffuse.rgb += SubLightingLocalLight(0, diffuse, specular, normal, position).rgb;

    output.diffuse = EncodeFromColor(output.diffuse.rgb, alpha);

    return output;
}
PSTEST_OUTPUT CreateLitOutput0Lights(float3 diffuse, float specular, float emissive, float3 normal, float3 position, float alpha)
{
    clip(alpha - AlphaTest);

    SUBLIGHTING_OUTPUT lighting = SubLightingTransformTest(
                GlobalLight_Position, GlobalLight_Ambient, GlobalLight_Diffuse, GlobalLight_Specular, -1,
                position, normal, MtrlSpecPwr, 1);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
    output.diffuse.rgb = (diffuse.rgb * (emissive + lighting.diffuseLight.rgb)) + (specular * lighting.specularLight.rgb);
    
    output.diffuse = EncodeFromColor(output.diffuse.rgb, alpha);

    return output;
}




    ";
            }
        }


        public static string SceneMergePixelShader
        {
            get
            {
                return @"

        
        extern Texture SceneTexture;
        sampler SceneTextureSampler = sampler_state
        {
	        Texture = (SceneTexture);
	        MinFilter = POINT;
	        MagFilter = POINT;
	        MipFilter = POINT;
	        AddressU = WRAP;
	        AddressV = WRAP;
        };

        extern Texture AlphaTexture;
        sampler AlphaTextureSampler = sampler_state
        {
	        Texture = (AlphaTexture);
	        MinFilter = POINT;
	        MagFilter = POINT;
	        MipFilter = POINT;
	        AddressU = WRAP;
	        AddressV = WRAP;
        };

       
        struct REDRAWPS_OUTPUT
        {
	        float4 color : COLOR0;
        };

        REDRAWPS_OUTPUT SceneMergePixelShader(PS_INPUT input)
        {
            float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
            screen_pos.xyz = screen_pos.xyz / screen_pos.w;

            float2 texCoords;

            texCoords.x = .5f + screen_pos.x / 2;
            texCoords.y = .5f - screen_pos.y / 2;

            texCoords.x -= HalfPixelSizeX;
            texCoords.y -= HalfPixelSizeY;
            
            REDRAWPS_OUTPUT output =(REDRAWPS_OUTPUT)0;

            float4 sceneColor = tex2D(SceneTextureSampler, texCoords);
            float4 alphaColor = tex2D(AlphaTextureSampler, texCoords);

            output.color.rgb = ((1 - alphaColor.a) * sceneColor.rgb) + ((alphaColor.a) * alphaColor.rgb);
        
            return output;
        }


   
            ";
            }
        }



        private static string LogLuvEncoding
        {
            get
            {
                return @"
// M matrix, for encoding
const static float3x3 M = float3x3(
    0.2209, 0.3390, 0.4184,
    0.1138, 0.6780, 0.7319,
    0.0102, 0.1130, 0.2969);

// Inverse M matrix, for decoding
const static float3x3 InverseM = float3x3(
	6.0013,	-2.700,	-1.7995,
	-1.332,	3.1029,	-5.7720,
	.3007,	-1.088,	5.6268);	



const static float3x3 M2 = float3x3(
 0.4125, 0.3576, 0.1805,
 0.2126, 0.7152, 0.0722,
 0.0193, 0.1192, 0.9505);

const static float3x3 InverseM2 = float3x3(
 3.2410, -1.5374, -0.4986,
 -0.9692, 1.8760, 0.0416,
 0.0556, -0.2040, 1.0570);


const static float3x3 M3 = float3x3(
0.5141364, 0.3238786, 0.16036376,
0.265068, 0.67023428, 0.06409157,
0.0241188, 0.1228178, 0.84442666);


const static float3x3 InverseM3 = float3x3(
2.5651,-1.1665,-0.3986,
-1.0217, 1.9777, 0.0439,
0.0753, -0.2543, 1.1892);



float4 LogLuvEncode(in float3 vRGB) 
{		 
    float4 vResult; 
    float3 Xp_Y_XYZp = mul(vRGB, M);                                //Xp_Y_XYZp ->0,0,0
    Xp_Y_XYZp = max(Xp_Y_XYZp, float3(1e-6, 1e-6, 1e-6));           //Xp_Y_XYZp -> 1e-6, 1e-6, 1e-6
    vResult.xy = Xp_Y_XYZp.xy / Xp_Y_XYZp.z;                        //vResult -> 1,1,?,?
    float Le = 2 * log2(Xp_Y_XYZp.y) + 127;                         //Le -> 127
    vResult.w = frac(Le);                                           //vResult -> 1,1,?,0
    vResult.z = (Le - (floor(vResult.w*255.0f))/255.0f)/255.0f;     //vResult -> 1,1,.5 ,0
    return vResult;
    //0 -> 1,1,0, .5f ?
}

float3 LogLuvDecode(in float4 vLogLuv)
{	
	float Le = vLogLuv.z * 255 + vLogLuv.w;
	float3 Xp_Y_XYZp;
	Xp_Y_XYZp.y = exp2((Le - 127) / 2);
	Xp_Y_XYZp.z = Xp_Y_XYZp.y / vLogLuv.y;
	Xp_Y_XYZp.x = vLogLuv.x * Xp_Y_XYZp.z;
	float3 vRGB = mul(Xp_Y_XYZp, InverseM);
	return max(vRGB, 0);
}




float4 LogLuvEncode2(in float3 vRGB) 
{		 
    float4 vResult; 
    vResult.a = length(vRGB);
//    if(vResult.a < 1)
//    {
//        vResult.a = 1;
//    }
    vResult.rgb = vRGB.rgb / vResult.a;
    vResult.a = vResult.a / 5;
    return vResult;
}

float3 LogLuvDecode2(in float4 vLogLuv)
{	
	float3 vResult; 
    vResult.rgb = vLogLuv.rgb * vLogLuv.a * 5;
    return vResult;
}








float4 LogLuvEncode3(in float3 vRGB) 
{		 
    float4 vResult; 
    float3 Xp_Y_XYZp = mul(vRGB, M3);                                //Xp_Y_XYZp ->0,0,0
    Xp_Y_XYZp = max(Xp_Y_XYZp, float3(1e-6, 1e-6, 1e-6));           //Xp_Y_XYZp -> 1e-6, 1e-6, 1e-6
    vResult.xy = Xp_Y_XYZp.xy / Xp_Y_XYZp.z;                        //vResult -> 1,1,?,?
    float Le = 2 * log2(Xp_Y_XYZp.y) + 127;                         //Le -> 127
    vResult.w = frac(Le);                                           //vResult -> 1,1,?,0
    vResult.z = (Le - (floor(vResult.w*255.0f))/255.0f)/255.0f;     //vResult -> 1,1,.5 ,0
    return vResult;
    //0 -> 1,1,0, .5f ?
}

float3 LogLuvDecode3(in float4 vLogLuv)
{	
	float Le = vLogLuv.z * 255 + vLogLuv.w;
	float3 Xp_Y_XYZp;
	Xp_Y_XYZp.y = exp2((Le - 127) / 2);
	Xp_Y_XYZp.z = Xp_Y_XYZp.y / vLogLuv.y;
	Xp_Y_XYZp.x = vLogLuv.x * Xp_Y_XYZp.z;
	float3 vRGB = mul(Xp_Y_XYZp, InverseM3);
	return max(vRGB, 0);
}




";
            }
        }

        public static string LightBlendPixelShader
        {
            get
            {
                return @"

shared extern float MaxLight;

extern Texture DiffuseTexture;
extern Texture DiffuseLightTexture;
extern Texture SpecularLightTexture;
extern Texture ExtrasTexture;


sampler DiffuseTextureSampler = sampler_state
{
	Texture = (DiffuseTexture);
	MinFilter = POINT;
	MagFilter = POINT;
	MipFilter = POINT;
	AddressU = WRAP;
	AddressV = WRAP;
};

sampler DiffuseLightTextureSampler = sampler_state
{
	Texture = (DiffuseLightTexture);
	MinFilter = POINT;
	MagFilter = POINT;
	MipFilter = POINT;
	AddressU = WRAP;
	AddressV = WRAP;
};

sampler SpecularLightTextureSampler = sampler_state
{
	Texture = (SpecularLightTexture);
	MinFilter = POINT;
	MagFilter = POINT;
	MipFilter = POINT;
	AddressU = WRAP;
	AddressV = WRAP;
};

sampler ExtrasTextureSampler = sampler_state
{
	Texture = (ExtrasTexture);
	MinFilter = POINT;
	MagFilter = POINT;
	MipFilter = POINT;
	AddressU = WRAP;
	AddressV = WRAP;
};


struct BLENDPS_OUTPUT
{
    float4 color : COLOR0;
};


BLENDPS_OUTPUT LightBlendPixelShader(PS_INPUT input)
{
    BLENDPS_OUTPUT output = (BLENDPS_OUTPUT)0;


    float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
    screen_pos.xyz = screen_pos.xyz / screen_pos.w;

    float2 texCoords;

    texCoords.x = .5f + screen_pos.x / 2;
    texCoords.y = .5f - screen_pos.y / 2;

    texCoords.x -= HalfPixelSizeX;
    texCoords.y -= HalfPixelSizeY;

    float4 temp = tex2D(ExtrasTextureSampler, texCoords);
    float SpecularIntensity = temp.b;


    float4 diffuse = tex2D(DiffuseTextureSampler, texCoords);
    float4 diffuseLight = tex2D(DiffuseLightTextureSampler, texCoords) * MaxLight;
    float4 specularLight = tex2D(SpecularLightTextureSampler, texCoords) * MaxLight;
    



    float3 color;
    color.rgb =  (diffuse.rgb * diffuseLight.rgb) + (SpecularIntensity * specularLight.rgb);

    output.color = EncodeFromColor(color,1);

    return output;
}


    

    ";
            }
        }




        public static string GlowRedrawPixelShader
        {
            get
            {
                return @"" + LuminanceCommon + @"

        extern bool ToneMapScene;

        extern Texture GlowTexture;
        sampler GlowTextureSampler = sampler_state
        {
	        Texture = (GlowTexture);
	        MinFilter = LINEAR;
	        MagFilter = LINEAR;
	        MipFilter = LINEAR;
	        AddressU = BORDER;
	        AddressV = BORDER;
            BorderColor = 0;
        };

        extern Texture FinalSceneTexture;
        sampler FinalSceneTextureSampler = sampler_state
        {
	        Texture = (FinalSceneTexture);
	        MinFilter = POINT;
	        MagFilter = POINT;
	        MipFilter = POINT;
	        AddressU = WRAP;
	        AddressV = WRAP;
        };

        struct REDRAWPS_OUTPUT
        {
	        float4 color : COLOR0;
        };

        REDRAWPS_OUTPUT GlowRedrawPixelShader(PS_INPUT input)
        {
            float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
            screen_pos.xyz = screen_pos.xyz / screen_pos.w;

            float2 texCoords;

            texCoords.x = .5f + screen_pos.x / 2;
            texCoords.y = .5f - screen_pos.y / 2;

            texCoords.x -= HalfPixelSizeX;
            texCoords.y -= HalfPixelSizeY;
            

            REDRAWPS_OUTPUT output =(REDRAWPS_OUTPUT)0;
        
            output.color = float4(DecodeToColor(tex2D(FinalSceneTextureSampler, texCoords)).rgb, 1);

            float3 glow = DecodeToColor(tex2D(GlowTextureSampler, texCoords));
            //if(ToneMapScene)
            {
                output.color.rgb = ToneMap(output.color.rgb).rgb + glow.rgb;
            }
//            else
//            {
//                output.color.rgb = output.color.rgb + glow.rgb;
//            }


            return output;
        }


   
            ";
            }
        }

        static string LuminanceCommon
        {
            get
            {
                return @"


extern Texture FinalLuminanceTexture;
sampler FinalLuminanceTextureSampler = sampler_state
{
	Texture = (FinalLuminanceTexture);
	MinFilter = POINT;
	MagFilter = POINT;
	MipFilter = POINT;
	AddressU = WRAP;
	AddressV = WRAP;	
};

static const float4 LUM_CONVERT = float4(0.299f, 0.587f, 0.114f, 0);
//static const float4 LUM_CONVERT = float4(.2126f, .7152f, .0722, 0);

float GetLuminance(float3 color)
{
    //return clamp(dot(color, LUM_CONVERT), 0, MAXLUM);
    return dot(color, LUM_CONVERT);
}
    
struct LUMINANCEPS_OUTPUT
{
    float4 luminance : COLOR0;
};






//Reinhard1:
//average_luminance = exp(1/n * sigma(log(delta + pixel_luminance)));
//image_key = some constant (tipically 0.18);
//exposure = image_key / average_luminance; (or user defined)
//luminance_scaled = exposure * color;
//tone_mapped = luminance_scaled / (1.0 + luminance_scaled);
//float3 ToneMap_Reinhard1(float3 vColor)
//{
//	// Get the calculated average luminance 
//	float fLumAvg = tex2D(FinalLuminanceTextureSampler, float2(0.5f, 0.5f)).r;	
//	
//	float exposure = .18f / fLumAvg;
//	float3 luminance_scaled = exposure * vColor;
//    float3 tone_mapped = luminance_scaled / (1.0 + luminance_scaled);
//	
//	return tone_mapped;
//}

//Reinhard2:
//same as before, except
//luminance_white = maximum value mapped to pure white; (should be use maximum luminance of the scene? should it be user defined?)
//tone_mapped = (luminance_scaled * (1.0 + luminance_scaled / (luminance_white^2))) / (1.0 + luminance_scaled);
//
//Exponential:
//exposure = same as in Reinhard
//tone_mapped = 1.0 - exp(-exposure * color);



//float MiddleGrey = 0.6f;
//float MaxLuminance = 5; //16.0f;

float3 ToneMap(float3 vColor)
{
   
    //return ToneMap_Reinhard1(vColor);
	// Get the calculated average luminance 
    //float4 lum = tex2D(FinalLuminanceTextureSampler, float2(0.5f, 0.5f));
	//float fLumAvg = lum.r;
    //float MaxLuminance =  lum.g;	
    //float MaxLuminance =  10;
	
	// Calculate the luminance of the current pixel
	//float fLumPixel = dot(vColor, LUM_CONVERT);	
	
	// Apply the modified operator (Eq. 4)
	//float fLumScaled = (fLumPixel * MiddleGrey) / fLumAvg;	
	//float fLumCompressed = (fLumScaled * (1 + (fLumScaled / (MaxLuminance * MaxLuminance)))) / (1 + fLumScaled);
	//return fLumCompressed * vColor;


    float fLumAvg = tex2D(FinalLuminanceTextureSampler, float2(0.5f, 0.5f)).r;

    float fLumPixel = GetLuminance(vColor);
    float a = .72f;
    float lum = (fLumPixel * a) / fLumAvg;    //(10.10)
    //lum = lum / (1 + lum);  //(10.11)    
    float lWhite = 10;
    lum = (lum * (1 + (lum / (lWhite * lWhite)))) / (1 + lum); //(10.12)
    return lum * vColor;
}
    ";
            }
        }

        public static string LuminancePixelShader
        {
            get
            {
                return LuminanceCommon + @"

extern Texture FinalSceneTexture;
sampler FinalSceneTextureSampler = sampler_state
{
	Texture = (FinalSceneTexture);
	MinFilter = POINT;
	MagFilter = POINT;
	MipFilter = POINT;
	AddressU = WRAP;
	AddressV = WRAP;	
};

//extern Texture DiffuseTexture;
//sampler DiffuseTextureSampler = sampler_state
//{
//	Texture = (DiffuseTexture);
//	MinFilter = POINT;
//	MagFilter = POINT;
//	MipFilter = POINT;
//	AddressU = WRAP;
//	AddressV = WRAP;	
//};
//
//extern Texture ExtrasTexture;
//sampler ExtrasTextureSampler = sampler_state
//{
//    Texture = (ExtrasTexture);
//    MinFilter = POINT;
//    MagFilter = POINT;
//    MipFilter = POINT;
//    AddressU = WRAP;
//    AddressV = WRAP;
//    BorderColor = 0;
//};

LUMINANCEPS_OUTPUT LuminanceTexture(PS_INPUT input)
{
    float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
    screen_pos.xyz = screen_pos.xyz / screen_pos.w;

    float2 texCoords;

    texCoords.x = .5f + screen_pos.x / 2;
    texCoords.y = .5f - screen_pos.y / 2;

    texCoords.x -= HalfPixelSizeX;
    texCoords.y -= HalfPixelSizeY;

    float3 color = DecodeToColor(tex2D(FinalSceneTextureSampler, texCoords));

    

    //float tempr = tex2D(ExtrasTextureSampler, texCoords).r;
    //float emissive = tempr * MaxEmissive;

    LUMINANCEPS_OUTPUT output =(LUMINANCEPS_OUTPUT)0;

    //output.luminance.r = GetLuminance(emissive * basecolor + color);
    output.luminance.r = log(.0001f + GetLuminance(color));
    //output.luminance.g = output.luminance.r;
    
    
    
    return output;
}

    ";
            }
        }


        public static string LuminanceDownSizePixelShader
        {
            get
            {
                return LuminanceCommon + @"


extern bool IsFinalTexture;

extern Texture PreviousTexture;
sampler PreviousTextureSampler = sampler_state
{
	Texture = (PreviousTexture);
	MinFilter = POINT;
	MagFilter = POINT;
	MipFilter = POINT;
	AddressU = WRAP;
	AddressV = WRAP;	
};


extern float LastLuminancePerSecond;
extern Texture LastLuminanceTexture;
sampler LastLuminanceTextureSampler = sampler_state
{
	Texture = (LastLuminanceTexture);
	MinFilter = POINT;
	MagFilter = POINT;
	MipFilter = POINT;
	AddressU = WRAP;
	AddressV = WRAP;	
};

static const float Offsets[4] = {-1.5f, -0.5f, 0.5f, 1.5f};
LUMINANCEPS_OUTPUT DownSizeTexture(PS_INPUT input)
{
    float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
    screen_pos.xyz = screen_pos.xyz / screen_pos.w;

    float2 texCoords;
    texCoords.x = .5f + screen_pos.x / 2;
    texCoords.y = .5f - screen_pos.y / 2;

    //texCoords.x -= HalfPixelSizeX;
    //texCoords.y -= HalfPixelSizeY;
    float2 DOffset = 0.5f / DestDimensions;
    texCoords.xy = texCoords.xy + DOffset.xy;

    LUMINANCEPS_OUTPUT output =(LUMINANCEPS_OUTPUT)0;
	for (int x = 0; x < 4; x++)
	{
		for (int y = 0; y < 4; y++)
		{
			float2 Offset = float2(Offsets[x], Offsets[y]) / SourceDimensions;
            float4 lum = tex2D(PreviousTextureSampler, texCoords + Offset);
	        output.luminance.r += lum.r;
            //output.luminance.g = max(output.luminance.g, lum.g);
		}
	}
	output.luminance.r /= 16.0f;
    
    if(IsFinalTexture)
    {
        //convert to luminance
        output.luminance.r = exp(output.luminance.r);
        //output.luminance.g = exp(output.luminance.g);
        float lastlum = tex2D(LastLuminanceTextureSampler, texCoords).r;
        //float c = .54f * ElapsedSeconds; //%of diff per sec
        float c = saturate(LastLuminancePerSecond * ElapsedSeconds); //%of diff per sec
        //float c = saturate(ElapsedSeconds / LastLuminancePerSecond); //%of diff per sec
        //float c = ElapsedSeconds / LastLuminancePerSecond; //ElapsedSeconds / LastLuminancePerSecond; //%of diff per sec

        output.luminance.r = lastlum + c * (output.luminance.r - lastlum);
    }

    return output;
}


    ";
            }
        }


        public static string MSJaggyBlurBlurShader
        {
            get
            {
                return @"
extern float IntensityThreshold;

extern Texture SceneTexture;
sampler SceneTextureSampler = sampler_state
{
    Texture = (SceneTexture);
    MinFilter = POINT;
    MagFilter = POINT;
    MipFilter = POINT;
    AddressU = BORDER;
    AddressV = BORDER;
    //BorderColor = {1,1,0,.5};
    BorderColor = {0,0,0,1};
};

float3 DistCheck(float3 color, float2 texCoords, int i, int j)
{
    float2 localTexCoords;
    localTexCoords.x = texCoords.x + i * 2.0f * HalfPixelSizeX;
    localTexCoords.y = texCoords.y + j * 2.0f * HalfPixelSizeY;
    return DecodeToColor(tex2D(SceneTextureSampler, localTexCoords));
}

struct BLURPS_OUTPUT
{
    float4 color : COLOR0;
};

BLURPS_OUTPUT MSJaggyBlurPixelShader(PS_INPUT input)
{
    float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
    screen_pos.xyz = screen_pos.xyz / screen_pos.w;

    float2 texCoords;
    texCoords.x = .5f + screen_pos.x / 2;
    texCoords.y = .5f - screen_pos.y / 2;

    texCoords.x -= HalfPixelSizeX;
    texCoords.y -= HalfPixelSizeY;
    
    float3 color = DecodeToColor(tex2D(SceneTextureSampler, texCoords));
    float3 aveColor = float3(0,0,0);
    float totaldist = 0;
    float3 test;

    test = DistCheck(color, texCoords, 0,1);
    totaldist += distance(color, test);
    aveColor += test;

    test = DistCheck(color, texCoords, 1,0);
    totaldist += distance(color, test);
    aveColor += test;

    test = DistCheck(color, texCoords, 0,-1);
    totaldist += distance(color, test);
    aveColor += test;

    test = DistCheck(color, texCoords, -1,0);
    totaldist += distance(color, test);
    aveColor += test;

    aveColor = aveColor / 4.0f;
    totaldist = totaldist / 4.0f;

    BLURPS_OUTPUT output =(BLURPS_OUTPUT)0;

    if(totaldist > IntensityThreshold)
    {
        output.color.rgb = aveColor.rgb;
    }
    else
    {
        //output.color = float4(0,0,0,1);
        output.color.rgb = color;
    }

   

    
    
    output.color = EncodeFromColor(float3(output.color.rgb),1);

    return output;
}

            ";
            }
        }

        public static string CommonVars
        {
            get
            {
                return LogLuvEncoding +
                    @"

struct PSTEST_OUTPUT
{
	float4 diffuse : COLOR0;
};

struct POSITION_OUTPUT
{
    float4 position : COLOR0;
};



//shared extern float4x4 ViewProj;
shared extern bool Lighting2D;

shared extern float4x4 ViewProj2D;
shared extern float4x4 ViewProj3D;
shared extern float4x4 InvViewProj3D;
shared extern float4x4 InvViewProj2D;
shared extern float HalfPixelSizeX; //xbox offset (0,0) is center of pixel
shared extern float HalfPixelSizeY;
shared extern float3 EyePos;
shared extern float MaxEmissive;
shared extern float MaxSpecularPower;
shared extern float ElapsedSeconds;

extern float AlphaTest;

//extern float3 GlobalPosition;
extern bool UseDepthTexture;
extern bool UseGlobalPosition;

extern bool IsBoned;
extern float4x4 World;
extern float4x4 WorldInv;

extern float2 TextureOffset;
extern float2 TextureScale;

extern float Alpha;
extern float3 MtrlDiffuse;
extern float MtrlSpecular;
extern float MtrlSpecPwr;
extern float MtrlEmissive;
extern float FallOffMultiplier;
extern float3 MtrlFallOff;

extern int ObjectID;
shared extern float MaxObjectID;
shared extern float MaxShadowID;
extern float SplatterIntensity;
extern float ShadowIntensity;

extern bool CanGlow;
extern bool UseLighting;
extern float EnvironmentMapLerpVal; //for environment mapping

//shared extern float MaxAlphaEmissive;

extern Texture PositionTexture;

sampler PositionTextureSampler = sampler_state
{
	Texture = (PositionTexture);
	MinFilter = POINT;
	MagFilter = POINT;
	MipFilter = POINT;
	AddressU = WRAP;
	AddressV = WRAP;
	
};


extern bool UseBaseTexture;
extern Texture BaseTexture;
sampler BaseTextureSampler = sampler_state
{
	Texture = (BaseTexture);
	MinFilter = LINEAR;
	MagFilter = LINEAR;
	MipFilter = LINEAR;
	AddressU = WRAP;
	AddressV = WRAP;
};

extern bool UseBumpMap;
extern Texture BumpMap;
sampler BumpSampler = sampler_state
{
	Texture = (BumpMap);
	MinFilter = ANISOTROPIC;
    MaxAnisotropy = 8;
	MagFilter = LINEAR;
	MipFilter = LINEAR;
	AddressU = WRAP;
	AddressV = WRAP;
};

extern bool UseEnvironmentTexture;
extern Texture EnvironmentTexture;
sampler EnvironmentTextureSampler = sampler_state
{
	Texture = (EnvironmentTexture);
	MinFilter = LINEAR;
	MagFilter = LINEAR;
	MipFilter = LINEAR;
	AddressU = WRAP;
	AddressV = WRAP;
};

extern bool UseEnvironmentTextureMap;
extern Texture EnvironmentTextureMap;
sampler EnvironmentTextureMapSampler = sampler_state
{
	Texture = (EnvironmentTextureMap);
	MinFilter = LINEAR;
	MagFilter = LINEAR;
	MipFilter = LINEAR;
	AddressU = WRAP;
	AddressV = WRAP;
};

extern bool UseEmissiveMap;
extern Texture EmissiveMap;
sampler EmissiveSampler = sampler_state
{
	Texture = (EmissiveMap);
	MinFilter = LINEAR;
	MagFilter = LINEAR;
	MipFilter = LINEAR;
	AddressU = WRAP;
	AddressV = WRAP;
};

extern bool UseSpecularMap;
extern Texture SpecularMap;
sampler SpecularSampler = sampler_state
{
	Texture = (SpecularMap);
	MinFilter = LINEAR;
	MagFilter = LINEAR;
	MipFilter = LINEAR;
	AddressU = WRAP;
	AddressV = WRAP;
};


extern bool UseBumpMergeTexture;
extern float BumpMergeValue;
extern Texture BumpMergeTexture;
sampler BumpMergeTextureSampler = sampler_state
{
	Texture = (BumpMergeTexture);
	MinFilter = LINEAR;
	MagFilter = LINEAR;
	MipFilter = LINEAR;
	AddressU = WRAP;
	AddressV = WRAP;
	
};

extern bool UseMergeTexture;
extern float MergeValue;
extern Texture MergeTexture;
sampler MergeTextureSampler = sampler_state
{
	Texture = (MergeTexture);
	MinFilter = LINEAR;
	MagFilter = LINEAR;
	MipFilter = LINEAR;
	AddressU = WRAP;
	AddressV = WRAP;
	
};


extern bool UseAlphaMap;
extern float AlphaMapMultiplier;
extern Texture AlphaMapTexture;
sampler AlphaMapTextureSampler = sampler_state
{
	Texture = (AlphaMapTexture);
	MinFilter = LINEAR;
	MagFilter = LINEAR;
	MipFilter = LINEAR;
	AddressU = WRAP;
	AddressV = WRAP;
};

shared extern int LogLuvMode;
shared extern float NonLogLuvDivisor;
//shared extern bool PreMultiplyAlpha;

float4 EncodeFromColor(float3 RGBColor, float Alpha)
{
    float4 ret;

    ret = float4(RGBColor.rgb / NonLogLuvDivisor, Alpha);

//    if(PreMultiplyAlpha)
//    {
//        ret.rgb *= Alpha;
//    }

    //ret = float4(RGBColor.rgb / NonLogLuvDivisor, 0);
    
    return ret;
}

float3 DecodeToColor(float4 EncodedColor)
{
    float3 ret;
    ret = EncodedColor.rgb * NonLogLuvDivisor;

//    ret = EncodedColor.rgb;
//    if(EncodedColor.a < 0.001f)
//    {
//        ret *= NonLogLuvDivisor;
//    }
    
    return ret;
}


float3 GetPosWorld(float3 inputposition, float4x4 World)
{
    //return float3(mul(float4(inputposition.xyz, 1.0f), World).xyz);
    float4 temp = mul(float4(inputposition.xyz, 1.0f), World);
    return float3(temp.xyz / temp.w);
}

float4 GetPosition(float3 PosWorld, float4x4 ViewProj)
{
    float4 position = mul(float4(PosWorld.xyz, 1.0f), ViewProj);
    //position.z = position.w * position.w / ZFarPlane;
//    if(ZTest)
//    {
//    }
    return position;
}


void DepthCheck(float3 position, float2 PosZW)
{
    if(UseDepthTexture)
    {
        float4 ScreenPos = mul(float4(position.xyz, 1.0f), ViewProj3D);
        ScreenPos.xyz = ScreenPos.xyz / ScreenPos.w;
        float2 texCoords;
        texCoords.x = .5f + ScreenPos.x / 2 - HalfPixelSizeX;
        texCoords.y = .5f - ScreenPos.y / 2 - HalfPixelSizeY;
       
        //float temp = tex2D(PositionTextureSampler, texCoords).r;

        //float4 currentPosition = mul(float4(ScreenPos.x, ScreenPos.y, temp.r,1), InvViewProj3D);
        //currentPosition.xyzw /= currentPosition.w;

        //float currentDepth = distance(float3(currentPosition.xyz), EyePos);
        //float newDepth = distance(position, EyePos);
        //clip(currentDepth  - newDepth);

        float currentDepth = tex2D(PositionTextureSampler, texCoords).r;
        float Depth = PosZW.x / PosZW.y;

        clip(currentDepth - Depth);
        
    }
}


" + SubLightingPixelShader + Fog + @"















//
//struct PS_OUTPUT
//{
//	float4 diffuse : COLOR0;
//    float4 position : COLOR1;
//    float4 normal : COLOR2;
//    float4 extras : COLOR3;
//};
//
//
//
//
//PS_OUTPUT CreateOutput(float3 diffuse, float specular, float emissive, float3 normal, float3 position, float2 PosZW, float alpha)
//{
//    DepthCheck(position, PosZW);
//
//    PS_OUTPUT output = (PS_OUTPUT)0;
//
//    output.diffuse = float4(diffuse.rgb, alpha);
//
//    if(UseGlobalPosition)
//    {
//        output.position.r = 1;
//    }
//    else
//    {
//        output.position.r = PosZW.x / PosZW.y;
//    }
//
//    output.extras.r = emissive / MaxEmissive;
//    //output.extras.g = round(100 * (.1f + .7f * clamp(ShadowIntensity, -.1f, 1)))  + (.1f + .7f * clamp(SplatterIntensity, -.1f, 1));
//    output.extras.g = ObjectID / MaxObjectID;
//    output.extras.b = specular;
//    output.extras.a = MtrlSpecPwr / MaxSpecularPower;
//
//    output.normal.rgb = .5f + .5f * normal.xyz;
//
//    //4 vlues :  0, .33, .66, 1
//    if(UseLighting)
//    {
//        output.normal.a = 1;
//    }
//    
//
//
//    return output;
//}

//
//shared extern bool TestingModeLighting;
//
//PS_OUTPUT CreateLitOutput(float3 diffuse, float specular, float emissive, float3 normal, float3 position, float2 PosZW, float alpha)
//{
//    DepthCheck(position, PosZW);
//
//    PS_OUTPUT output = (PS_OUTPUT)0;
//
//    SUBLIGHTING_OUTPUT lighting = SubLightingTransform(
//        GlobalLight_Position, GlobalLight_Ambient, GlobalLight_Diffuse, GlobalLight_Specular, GlobalLight_Attenuation, -1,
//        position, normal, emissive, MtrlSpecPwr, UseLighting);
//
//    output.diffuse.rgb = diffuse.rgb * lighting.diffuseLight.rgb + specular * lighting.specularLight.rgb;
//
//    if(!TestingModeLighting)
//{
//
//    output.diffuse.rgb = FogBlend(position, output.diffuse.rgb);
//
//    output.diffuse.rgb /= MaxAlphaEmissive;
//}
//
//    output.diffuse.a = alpha;
//
//    return output;
//}








    ";
            }
        }
        public static string VertexShader3D
        {
            get
            {
                return CommonVars + Boning + @"



struct VS_INPUT
{
	float3 position : POSITION0;
	float3 normal : NORMAL0;
	float2 texCoords : TEXCOORD0;
	float4 blendWeights : BLENDWEIGHT0;
	int4 blendIndices : BLENDINDICES0;
    float4 tangent : TANGENT0;
    float3 vcolor : COLOR0;
};

struct VS_OUTPUT
{
	float4 position: POSITION;
    float2 texCoords : TEXCOORD0;
    float3 normal: TEXCOORD1;
    float3 posWorld: TEXCOORD2;
    float3 tangent: TEXCOORD3;
    float2 PosZW: TEXCOORD4;
};

struct PS_INPUT
{
    float2 texCoords : TEXCOORD0;
    float3 normal: TEXCOORD1;
    float3 posWorld: TEXCOORD2;
    float3 tangent: TEXCOORD3;
    float2 PosZW: TEXCOORD4;
};

extern bool UseNormalVertexOffset;
extern float NormalVertexOffset;

VS_OUTPUT VertexTransform(VS_INPUT input)
{
	VS_OUTPUT output = (VS_OUTPUT)0;
	
    BLEND_INPUT blend_in = (BLEND_INPUT)0;
    blend_in.position = input.position;
    blend_in.normal = input.normal;
    blend_in.tangent = input.tangent;
    blend_in.blendWeights = input.blendWeights;
    blend_in.blendIndices = input.blendIndices;
	BLEND_OUTPUT blend_struct = BlendingTransform(blend_in);
	float3 position = float3(blend_struct.position.xyz);
	float3 normal = float3(blend_struct.normal.xyz);
    float3 tangent = float3(blend_struct.tangent.xyz);

if(UseNormalVertexOffset)
{
    position.xyz += (.99f - input.vcolor.r) * NormalVertexOffset * normal.xyz;
    //position.xyz += (input.vcolor.r - .01f) * NormalVertexOffset * normal.xyz;
}
    
    output.posWorld = GetPosWorld(position, World);
    output.position = GetPosition(output.posWorld, ViewProj3D);

    output.tangent = normalize(mul(float4(tangent.xyz, 0), World).xyz);

    output.normal = normalize(mul(float4(normal.xyz, 0), World).xyz);
    output.texCoords = input.texCoords;
    output.texCoords.x = output.texCoords.x * TextureScale.x + TextureOffset.x;
    output.texCoords.y = output.texCoords.y * TextureScale.y + TextureOffset.y;
    
    //if(UseGlobalPosition) { output.position.z = output.position.w; } wtf?

    output.PosZW.xy = output.position.zw;


//output.posWorld.xyz = input.vcolor.rgb;

	return output;
}




    ";
            }
        }

        public static string GaussianSceneBlurShader
        {
            get
            {
                return @"

extern bool XBlur;

extern Texture BlurTexture;
sampler BlurTextureSampler = sampler_state
{
    Texture = (BlurTexture);
    MinFilter = LINEAR;
    MagFilter = LINEAR;
    MipFilter = LINEAR;
    AddressU = BORDER;
    AddressV = BORDER;
    //BorderColor = {1,1,0,.5};
    BorderColor = {0,0,0,1};
};


float CalcGaussianWeight(int iSamplePoint)
{
    //(1/ s^2rt(2pi)) exp(-x^2 / 2s^2)
	//float g = 1.0f / sqrt(2.0f * 3.14159 * g_fSigma * g_fSigma);  
	//return (g * exp(-(iSamplePoint * iSamplePoint) / (2 * g_fSigma * g_fSigma)));
    float stddev = .9f;
    float g = 1.0f / (stddev *stddev * sqrt(2.0f * 3.14159));
    return (g * exp(-(iSamplePoint * iSamplePoint) / (2 * stddev * stddev)));


}


float3 GaussianBlur (	in float2 TexCoords, float XStep, float YStep)
{
    //return DecodeToColor(tex2D(GlowTextureSampler, TexCoords));

    float3 retColor = float3(0,0,0);
	float2 localTexCoords = TexCoords;
    float totalWeight = 0;

    for (int i = -6; i < 6; i++)
    {   
		float fWeight = CalcGaussianWeight(i);
        totalWeight += fWeight;
		localTexCoords.x = saturate(TexCoords.x + i * XStep);
        localTexCoords.y = clamp(TexCoords.y + i * YStep, 0, .99f);
		float3 sample = DecodeToColor(tex2D(BlurTextureSampler, localTexCoords));
		retColor.rgb += sample.rgb * fWeight;
    }
    retColor = retColor / totalWeight;

	return retColor;
}

struct BLURPS_OUTPUT
{
    float4 color : COLOR0;
};



BLURPS_OUTPUT SceneBlurPixelShader(PS_INPUT input)
{
    float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
    screen_pos.xyz = screen_pos.xyz / screen_pos.w;

    float2 texCoords;

    texCoords.x = .5f + screen_pos.x / 2;
    texCoords.y = .5f - screen_pos.y / 2;

    //texCoords.x -= HalfPixelSizeX;
    //texCoords.y -= HalfPixelSizeY;
    float2 DOffset = 0.5f / DestDimensions;
    texCoords.xy = texCoords.xy + DOffset.xy;

    BLURPS_OUTPUT output =(BLURPS_OUTPUT)0;

    if(XBlur)
    {
        output.color.rgb = GaussianBlur(texCoords, 1 / DestDimensions.x, 0);
    }
    else
    {
        output.color.rgb = GaussianBlur(texCoords, 0, 1 / DestDimensions.y);
    }
    
    output.color = EncodeFromColor(float3(output.color.rgb),1);

    return output;
}

            ";
            }
        }

        public static string GaussianGlowBlurShader
        {
            get
            {
                return @"

//extern int XRadius;
//extern int YRadius;

extern Texture GlowTexture;
sampler GlowTextureSampler = sampler_state
{
    Texture = (GlowTexture);
    MinFilter = POINT;
    MagFilter = POINT;
    MipFilter = POINT;
    AddressU = BORDER;
    AddressV = BORDER;
    //BorderColor = {1,1,0,.5};
    BorderColor = {0,0,0,1};
};

//extern bool BlendWithLast;
extern float BlendWithLastPerSec;
extern Texture LastGlowTexture;
sampler LastGlowTextureSampler = sampler_state
{
    Texture = (LastGlowTexture);
    MinFilter = POINT;
    MagFilter = POINT;
    MipFilter = POINT;
    AddressU = BORDER;
    AddressV = BORDER;
    //BorderColor = {1,1,0,.5};
    BorderColor = {0,0,0,1};
};

//float g_fSigma = 0.5f;


float CalcGaussianWeight(int iSamplePoint)
{
    //(1/ s^2rt(2pi)) exp(-x^2 / 2s^2)
	//float g = 1.0f / sqrt(2.0f * 3.14159 * g_fSigma * g_fSigma);  
	//return (g * exp(-(iSamplePoint * iSamplePoint) / (2 * g_fSigma * g_fSigma)));
    float stddev = .9f;
    float g = 1.0f / (stddev *stddev * sqrt(2.0f * 3.14159));
    return (g * exp(-(iSamplePoint * iSamplePoint) / (2 * stddev * stddev)));


}


float3 GaussianBlur (	in float2 TexCoords, float XStep, float YStep)
{
    //return DecodeToColor(tex2D(GlowTextureSampler, TexCoords));

    float3 retColor = float3(0,0,0);
	float2 localTexCoords = TexCoords;
    float totalWeight = 0;

    for (int i = -6; i <= 6; i++)
    {   
		float fWeight = CalcGaussianWeight(i);
        totalWeight += fWeight;
		localTexCoords.x = saturate(TexCoords.x + i * XStep);
        localTexCoords.y = clamp(TexCoords.y + i * YStep, 0, .99f);
		float3 sample = DecodeToColor(tex2D(GlowTextureSampler, localTexCoords));
		retColor.rgb += sample.rgb * fWeight;
    }
    retColor = retColor / totalWeight;

	return retColor;
}

//
//float3 SubGaussianBlurTest (float2 TexCoords, int i, float XStep, float YStep, float fWeight)
//{
//        //float fWeight = CalcGaussianWeight(i);
//        //totalWeight += fWeight;
//        float2 localTexCoords;
//		localTexCoords.x = saturate(TexCoords.x + i * XStep);
//        localTexCoords.y = clamp(TexCoords.y + i * YStep, 0, .99f);
//		float3 sample = DecodeToColor(tex2D(GlowTextureSampler, localTexCoords));
//		return sample.rgb * fWeight;
//}
//
//
//
//#define FWEIGHT0 0.4925216f
//#define FWEIGHT1 0.2656698f
//#define FWEIGHT2 0.04169588f
//#define FWEIGHT3 0.001904048f
//#define FWEIGHT4 2.529861E-05f
//#define FWEIGHT5 9.780243E-08f
//#define FWEIGHT6 1.10011E-10f
//#define TOTALFWEIGHT 1.111112f
//
//
////extern float TOTALFWEIGHT;
////extern float FWEIGHT[14];
////{
////    0.4925216,
////    0.2656698,
////    0.04169588,
////    0.001904048,
////    2.529861E-05,
////    9.780243E-08,
////    1.10011E-10,
////};
//
//float3 GaussianBlurTest (	in float2 TexCoords, float XStep, float YStep)
//{
//    float3 retColor = float3(0,0,0);
// 
//    retColor.rgb += SubGaussianBlurTest(TexCoords, -6, XStep, YStep, FWEIGHT6);
//    retColor.rgb += SubGaussianBlurTest(TexCoords, -5, XStep, YStep, FWEIGHT5);
//    retColor.rgb += SubGaussianBlurTest(TexCoords, -4, XStep, YStep, FWEIGHT4);
//    retColor.rgb += SubGaussianBlurTest(TexCoords, -3, XStep, YStep, FWEIGHT3);
//    retColor.rgb += SubGaussianBlurTest(TexCoords, -2, XStep, YStep, FWEIGHT2);
//    retColor.rgb += SubGaussianBlurTest(TexCoords, -1, XStep, YStep, FWEIGHT1);
//    retColor.rgb += SubGaussianBlurTest(TexCoords, 0, XStep, YStep, FWEIGHT0);
//    retColor.rgb += SubGaussianBlurTest(TexCoords, 1, XStep, YStep, FWEIGHT1);
//    retColor.rgb += SubGaussianBlurTest(TexCoords, 2, XStep, YStep, FWEIGHT2);
//    retColor.rgb += SubGaussianBlurTest(TexCoords, 3, XStep, YStep, FWEIGHT3);
//    retColor.rgb += SubGaussianBlurTest(TexCoords, 4, XStep, YStep, FWEIGHT4);
//    retColor.rgb += SubGaussianBlurTest(TexCoords, 5, XStep, YStep, FWEIGHT5);
//    retColor.rgb += SubGaussianBlurTest(TexCoords, 6, XStep, YStep, FWEIGHT6);
//
////    for (int i = -6; i <= 6; i++)
////    {  
////        //retColor.rgb += SubGaussianBlurTest(TexCoords, i, XStep, YStep, FWEIGHT[abs(i)]);
////        float2 localTexCoords;
////		localTexCoords.x = saturate(TexCoords.x + i * XStep);
////        localTexCoords.y = clamp(TexCoords.y + i * YStep, 0, .99f);
////		float3 sample = DecodeToColor(tex2D(GlowTextureSampler, localTexCoords));
////		retColor.rgb +=  sample.rgb *  fweights[abs(i)];
////    }
////
//    retColor.rgb = retColor.rgb / TOTALFWEIGHT;
//
//	return retColor;
//}
//
////shared extern float fweights[13];
////shared extern float totalFWeight;
////float3 GaussianBlurTest (	in float2 TexCoords, float XStep, float YStep)
////{
////    float3 retColor = float3(0,0,0);
////	float2 localTexCoords;
////
////
////    for (int i = -6; i <= 6; i++)
////    {   
////        localTexCoords.x = saturate(TexCoords.x + i * XStep);
////        localTexCoords.y = clamp(TexCoords.y + i * YStep, 0, .99f);
////		float3 sample = DecodeToColor(tex2D(GlowTextureSampler, localTexCoords));
////        retColor.rgb += sample.rgb * fweights[i+6];
////    }
////    retColor.rgb = retColor.rgb / totalFWeight;
////
////	return retColor;
////}

struct GLOWPS_OUTPUT
{
    float4 color : COLOR0;
};



GLOWPS_OUTPUT GlowBlurPixelShaderX(PS_INPUT input)
{
    float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
    screen_pos.xyz = screen_pos.xyz / screen_pos.w;

    float2 texCoords;

    texCoords.x = .5f + screen_pos.x / 2;
    texCoords.y = .5f - screen_pos.y / 2;

    //texCoords.x -= HalfPixelSizeX;
    //texCoords.y -= HalfPixelSizeY;
    float2 DOffset = 0.5f / DestDimensions;
    texCoords.xy = texCoords.xy + DOffset.xy;

    GLOWPS_OUTPUT output =(GLOWPS_OUTPUT)0;

    
    output.color.rgb = GaussianBlur(texCoords, 1 / SourceDimensions.x, 0);
    output.color = EncodeFromColor(float3(output.color.rgb),1);

    return output;
}
GLOWPS_OUTPUT GlowBlurPixelShaderY(PS_INPUT input)
{
    float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
    screen_pos.xyz = screen_pos.xyz / screen_pos.w;

    float2 texCoords;

    texCoords.x = .5f + screen_pos.x / 2;
    texCoords.y = .5f - screen_pos.y / 2;

    //texCoords.x -= HalfPixelSizeX;
    //texCoords.y -= HalfPixelSizeY;
    float2 DOffset = 0.5f / DestDimensions;
    texCoords.xy = texCoords.xy + DOffset.xy;

    GLOWPS_OUTPUT output =(GLOWPS_OUTPUT)0;

    
    output.color.rgb = GaussianBlur(texCoords, 0, 1 / SourceDimensions.y);
    
    if(BlendWithLastPerSec > 0)
    {
        float3 lastglow = DecodeToColor(tex2D(LastGlowTextureSampler, saturate(texCoords)));
        //float c = 4.3f * ElapsedSeconds; //%of diff per sec
        float c = saturate(BlendWithLastPerSec * ElapsedSeconds); //%of diff per sec
        //float c = saturate(ElapsedSeconds / BlendWithLastPerSec); //%of diff per sec
        output.color.rgb = lastglow.rgb + c * (output.color.rgb - lastglow.rgb);
        
    }
    output.color = EncodeFromColor(float3(output.color.rgb),1);

    return output;
}

";
            }
        }




        public static string InstancedParticleVertexShader3D
        {
            get
            {
                return @"#define ViewProj ViewProj3D
                      #define TwoD false" + CommonVars + @"



#define MAXINSTANCEDCOUNT 48
//48

extern float4x4 Worlds[MAXINSTANCEDCOUNT];
extern float4 MaterialSet[MAXINSTANCEDCOUNT];

struct VS_INPUT
{
	float3 position : POSITION0;
	float3 normal : NORMAL0;
	float2 texCoords : TEXCOORD0;
    float2 instance : TEXCOORD1;
};

struct VS_OUTPUT
{
	float4 position: POSITION;
    float2 texCoords : TEXCOORD0;
    float4 Material : TEXCOORD1;
	float2 PosZW : TEXCOORD2;
    float3 normalWorld : TEXCOORD3;
    float3 posWorld : TEXCOORD4;
};

struct PS_INPUT
{
    float2 texCoords : TEXCOORD0;
    float4 Material : TEXCOORD1;
	float2 PosZW : TEXCOORD2;
    float3 normalWorld : TEXCOORD3;
    float3 posWorld : TEXCOORD4;
};

VS_OUTPUT VertexTransform(VS_INPUT input)
{
	VS_OUTPUT output = (VS_OUTPUT)0;
	
    
    output.posWorld = GetPosWorld(input.position, Worlds[input.instance.x]);
	
    output.position = GetPosition(output.posWorld, ViewProj3D);

    output.Material = MaterialSet[input.instance.x];
    output.texCoords = input.texCoords;
    output.PosZW.xy = output.position.zw;

	return output;
}




VS_OUTPUT VertexTransform2D(VS_INPUT input)
{
	VS_OUTPUT output = (VS_OUTPUT)0;
	
    
    output.posWorld = GetPosWorld(input.position, Worlds[input.instance.x]);
	
    output.position = GetPosition(output.posWorld, ViewProj2D);

    output.Material = MaterialSet[input.instance.x];
    output.texCoords = input.texCoords;
    output.PosZW.xy = output.position.zw;

	return output;
}

    ";
            }
        }

        public static string StandardPixelShader_Base
        {
            get
            {
                return @"

    ";
            }
        }

        static string STANDARDPIXELBASE
        {
            get
            {
                return @"

DepthCheck(input.posWorld, input.PosZW);

    float4 color = float4(1,1,1,1);
    if(UseBaseTexture)
    {
        color = tex2D(BaseTextureSampler, input.texCoords);
    }

    if(UseMergeTexture)
    {
        color = lerp(color, tex2D(MergeTextureSampler, input.texCoords), MergeValue);
    }

if(UseAlphaMap)
{
    //doing all color for fur, could use white color for just alpha map
    color.rgba *= tex2D(AlphaMapTextureSampler, AlphaMapMultiplier * input.texCoords).rgba;
}

    float3 normal = input.normal;
    if(UseBumpMap)
    {

        float3 samp = tex2D(BumpSampler, input.texCoords);
        if(UseBumpMergeTexture)
        {
            samp = lerp(samp, tex2D(BumpMergeTextureSampler, input.texCoords), BumpMergeValue);
        }

        //normal = normalize(2.0f * tex2D(BumpSampler, input.texCoords) - 1.0f);
        normal = normalize(2.0f * samp - 1.0f);
        float3 facenormal = normalize(input.normal);
        float3 tangent = normalize(input.tangent);

        float3x3 TBN;
        TBN[0] = tangent;
        TBN[1] = cross(float3(tangent.xyz), facenormal);
        TBN[2] = facenormal;

        normal = normalize(mul(normal, TBN));
    }

    if(UseEnvironmentTexture)
    {
        float3 envcolor = float3(texCUBE(EnvironmentTextureSampler, reflect(input.posWorld - EyePos, normal)).rgb);
        float lerpval = EnvironmentMapLerpVal;
        if(UseEnvironmentTextureMap)
        {
            lerpval = lerpval * tex2D(EnvironmentTextureMapSampler, input.texCoords).r;
        }
        color.rgb = lerp(color.rgb, envcolor.rgb, lerpval);
    }

    float emissive = MtrlEmissive;
    if(UseEmissiveMap)
    {
        emissive = tex2D(EmissiveSampler, input.texCoords).g * MtrlEmissive; 
    }

    float specular = MtrlSpecular;
    if(UseSpecularMap)
    {
        specular = tex2D(SpecularSampler, input.texCoords).b * MtrlSpecular; 
    }

    float3 diffuse = MtrlDiffuse;

    if(FallOffMultiplier > 0)
    {
        float lval = saturate(FallOffMultiplier * (1 - dot(normal, normalize(EyePos - input.posWorld))));
        diffuse.rgb = lerp(MtrlDiffuse.rgb, MtrlFallOff.rgb, lval);
    }

    diffuse = diffuse * float3(color.rgb);

//diffuse.rgb = input.posWorld.rgb;
";
            }
        }
        public static string StandardPixelShader_GlobalLocalLighting
        {
            get
            {
                return @"


PSTEST_OUTPUT CreateLitOutputGlobalLight(float3 diffuse, float specular, float emissive, float3 normal, float3 position, float alpha)
{
    clip(alpha - AlphaTest);

    SUBLIGHTING_OUTPUT lighting = SubLightingTransformTest(
                Light_Positions[0], Light_Ambients[0], Light_Diffuses[0], Light_Speculars[0],  -1,
                position, normal, MtrlSpecPwr, 1);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
    output.diffuse = EncodeFromColor((diffuse.rgb * (emissive + lighting.diffuseLight.rgb)) + (specular * lighting.specularLight.rgb), alpha);
    output.diffuse.a = alpha;
    

    return output;
}


PSTEST_OUTPUT CreateLitOutputLocalLight(float3 diffuse, float specular, float3 normal, float3 position, float alpha)
{
    clip(alpha - AlphaTest);

    int i = CurrentLightIndex;

    clip(Light_AreaRadii[i] - distance(Light_Positions[i], float3(position.xyz)));
    
    float ExtraA = 1;
    if(Light_IsDirectionals[i])
    {
        //angle = invcos(L.D)
        float3 toPixel = normalize(position - Light_Positions[i]);
        float angle = abs(acos(dot(toPixel, Light_Directions[i])));
        //clip(Light_Angles[i] - abs(angle));
        if(angle > Light_AngleMins[i])
        {
            clip(Light_AngleMaxs[i] - abs(angle));
            //ExtraA = 1 - ((angle - Light_AngleMins[i]) / (Light_AngleMaxs[i] - Light_AngleMins[i]));
                ExtraA = ((angle - Light_AngleMins[i]) / (Light_AngleMaxs[i] - Light_AngleMins[i]));
                ExtraA = 1 - ExtraA*ExtraA;
        }
    }

    float d = distance(Light_Positions[i], position);
    float A  = Light_Attenuations[i].x;
    A += Light_Attenuations[i].y * (1 - (d / Light_AreaRadii[i]));
    A += Light_Attenuations[i].z * (1 - (d * d / (Light_AreaRadii[i] * Light_AreaRadii[i])));
    A = ExtraA * saturate(A);
           

    SUBLIGHTING_OUTPUT lighting = SubLightingTransformTest(
        Light_Positions[i], Light_Ambients[i], Light_Diffuses[i], Light_Speculars[i], Light_AreaRadii[i],
        position, normal,  MtrlSpecPwr, A);
    
    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
    output.diffuse = EncodeFromColor((diffuse.rgb * lighting.diffuseLight.rgb) + (specular * lighting.specularLight.rgb), alpha);
    output.diffuse.a = alpha;
    

    return output;
}




PSTEST_OUTPUT StandardPixelShaderGlobalLight(PS_INPUT input)
{
    " + STANDARDPIXELBASE + @"

    return CreateLitOutputGlobalLight(diffuse, specular, emissive, normal, input.posWorld, color.a * Alpha);
};


PSTEST_OUTPUT StandardPixelShaderLocalLight(PS_INPUT input)
{
    " + STANDARDPIXELBASE + @"

    return CreateLitOutputLocalLight(diffuse, specular, normal, input.posWorld, color.a * Alpha);
};

    ";
            }
        }


        public static string StandardPixelShader_AlphaBlend
        {
            get
            {
                return @"

PSTEST_OUTPUT StandardPixelShaderAlphaBlend(PS_INPUT input)
{
    //DepthCheck(input.posWorld, input.PosZW);

    " + STANDARDPIXELBASE + @"


    float alpha = saturate(color.a * Alpha);

    clip(alpha - AlphaTest);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
   
    diffuse.rgb = diffuse.rgb * alpha; //premultiplied alpha

    output.diffuse = EncodeFromColor(diffuse.rgb * (emissive + 1), alpha);

    output.diffuse.a = alpha;
    

    return output;    
};


    ";
            }
        }

        public static string StandardPixelShader_Shadow
        {
            get
            {
                return @"


shared extern float4x4 GlobalLightViewProj3D;
shared extern float3 GlobalLightPosition;
shared extern float GlobalLightMaxDistance;
extern Texture ShadowTexture;


sampler ShadowTextureSampler = sampler_state
{
	Texture = (ShadowTexture);
	MinFilter = POINT;
	MagFilter = POINT;
	MipFilter = POINT;
	AddressU = Border;
	AddressV = Border;
    BorderColor = 0x0; // 0xffffff;
};

float ShadowTexelCheck(float i, float j, float2 texCoords, float dist, int ShadowID)
{
    //texCoords.xy = clamp(float2(texCoords.x + i*2*HalfPixelSizeX, texCoords.y + j*2*HalfPixelSizeY).xy, 0, 1);
    texCoords.xy = float2(texCoords.x + i*2*HalfPixelSizeX, texCoords.y + j*2*HalfPixelSizeY).xy;
    float4 color = tex2D(ShadowTextureSampler, texCoords);
    //int index = round(MaxObjectID * color.g);
    int index = round(color.g);
    float ret = 0;

//    if(index != 0 && index == ShadowID)
//    {
//        dist -= .2f;
//    }

    if(color.r > 0  && color.r < dist && (index == 0 || index != ShadowID))
    {
        ret = 1;
    }
    return ret;
}


PSTEST_OUTPUT RenderWithShadowShader(PS_INPUT input)
{
//        //get shadow map value
        float4 lightCoords = mul(float4(input.posWorld.xyz, 1.0f), GlobalLightViewProj3D);
        lightCoords.xyz = lightCoords.xyz / lightCoords.w;
        lightCoords.x = 0.5f*lightCoords.x + 0.5f;
        lightCoords.y = -0.5f*lightCoords.y + 0.5f;
        

        float dist = abs(distance(GlobalLightPosition, float3(input.posWorld.xyz)));

        //dist = dist / GlobalLightMaxDistance;
        //clip(1 - dist);
        clip(GlobalLightMaxDistance - dist);
                
        float val = ShadowTexelCheck(0,0,lightCoords.xy,dist,ObjectID);

        clip(val - .5f);


//        val += ShadowTexelCheck(1,0,lightCoords.xy,dist,ObjectID);
//        val += ShadowTexelCheck(0,1,lightCoords.xy,dist,ObjectID);
//        val += ShadowTexelCheck(-1,0,lightCoords.xy,dist,ObjectID);
//        val += ShadowTexelCheck(0,-1,lightCoords.xy,dist,ObjectID);
//        float shadowIntensity = ShadowIntensity * val / 5;

        float shadowIntensity = ShadowIntensity;

        PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
        output.diffuse = float4(shadowIntensity,shadowIntensity,shadowIntensity,0);

    
        return output;
};

    ";
            }
        }

        public static string StandardPixelShader_Post
        {
            get
            {
                return @"

PSTEST_OUTPUT StandardPixelShaderPost(PS_INPUT input)
{
    " + STANDARDPIXELBASE + @"

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
    output.diffuse.rgb = diffuse.rgb;
    output.diffuse.a = color.a * Alpha;

    clip(color.a * Alpha - AlphaTest);

    return output;    
};
";
            }
        }


        public static string StandardPixelShader_MultiLights
        {
            get
            {
                return @"




PSTEST_OUTPUT StandardPixelShaderNoLight(PS_INPUT input)
{
    " + STANDARDPIXELBASE + @"

    clip(color.a * Alpha - AlphaTest);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;

    output.diffuse = EncodeFromColor(diffuse.rgb * (emissive + 1), color.a * Alpha);

    //output.diffuse.a = color.a * Alpha;
    

    return output;    
};

PSTEST_OUTPUT StandardPixelShader0Lights(PS_INPUT input)
{
    " + STANDARDPIXELBASE + @"

    return CreateLitOutput0Lights(diffuse, specular, emissive, normal, input.posWorld, color.a * Alpha);
};

PSTEST_OUTPUT StandardPixelShader1Lights(PS_INPUT input)
{
    " + STANDARDPIXELBASE + @"

    return CreateLitOutput1Lights(diffuse, specular, emissive, normal, input.posWorld, color.a * Alpha);
};

PSTEST_OUTPUT StandardPixelShader2Lights(PS_INPUT input)
{
    " + STANDARDPIXELBASE + @"

    return CreateLitOutput2Lights(diffuse, specular, emissive, normal, input.posWorld, color.a * Alpha);
};

PSTEST_OUTPUT StandardPixelShader3Lights(PS_INPUT input)
{
    " + STANDARDPIXELBASE + @"

    return CreateLitOutput3Lights(diffuse, specular, emissive, normal, input.posWorld, color.a * Alpha);
};

PSTEST_OUTPUT StandardPixelShader4Lights(PS_INPUT input)
{
    " + STANDARDPIXELBASE + @"

    return CreateLitOutput4Lights(diffuse, specular, emissive, normal, input.posWorld, color.a * Alpha);
};

    ";
            }
        }

        public static string StandardPixelShader_Position
        {
            get
            {
                return @"



POSITION_OUTPUT StandardPositionShader(PS_INPUT input)
{
    POSITION_OUTPUT output = (POSITION_OUTPUT)0;

    if(UseGlobalPosition)
    {
        output.position.r = 1;
    }
    else
    {
        output.position.r = input.PosZW.x / input.PosZW.y;
    }
    output.position.g = ObjectID; // / MaxObjectID;
    
    
    return output;
};


    ";
            }
        }

        public static string ReflectPixelShader
        {
            get
            {
                return @"


PSTEST_OUTPUT ReflectPixelShader(PS_INPUT input)
{
    

    float4 reflCoords = mul(float4(input.posWorld.xyz, 1.0f), ViewProj3D);
    reflCoords.xyz = (reflCoords.xyz) / reflCoords.w;
    reflCoords.x = 0.5f*reflCoords.x + 0.5f;
    reflCoords.y = -0.5f*reflCoords.y + 0.5f;

    float3 color = float3(1,1,1);
    //if(UseBaseTexture)
    {
        color = DecodeToColor( tex2D(BaseTextureSampler, reflCoords.xy) );
    }

    float emissive = MtrlEmissive;
    float specular = MtrlSpecular;
    float3 diffuse = MtrlDiffuse;

    if(FallOffMultiplier > 0)
    {
        float lval = saturate(FallOffMultiplier * (1 - dot(input.normal, normalize(EyePos - input.posWorld))));
        diffuse.rgb = lerp(MtrlDiffuse.rgb, MtrlFallOff.rgb, lval);
    }

    diffuse.rgb *= color.rgb;

    float alpha = saturate(Alpha);

    clip(alpha - AlphaTest);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
   
    //diffuse.rgb = diffuse.rgb * alpha; //premultiplied alpha

    output.diffuse = EncodeFromColor(diffuse.rgb * (emissive + 1), alpha);

    //output.diffuse.a = alpha;
    

    return output;    
};



PSTEST_OUTPUT ReflectPixelShaderAlphaBlended(PS_INPUT input)
{
    DepthCheck(input.posWorld, input.PosZW);

    float4 reflCoords = mul(float4(input.posWorld.xyz, 1.0f), ViewProj3D);
    reflCoords.xyz = (reflCoords.xyz) / reflCoords.w;
    reflCoords.x = 0.5f*reflCoords.x + 0.5f;
    reflCoords.y = -0.5f*reflCoords.y + 0.5f;

    float4 tempFour = tex2D(BaseTextureSampler, reflCoords.xy);
    float3 color = DecodeToColor( tempFour );
    float alpha = saturate(Alpha * tempFour.a);


    float emissive = MtrlEmissive;
    float specular = MtrlSpecular;
    float3 diffuse = MtrlDiffuse;

    if(FallOffMultiplier > 0)
    {
        float lval = saturate(FallOffMultiplier * (1 - dot(input.normal, normalize(EyePos - input.posWorld))));
        diffuse.rgb = lerp(MtrlDiffuse.rgb, MtrlFallOff.rgb, lval);
    }

    diffuse.rgb *= color.rgb;

    

    clip(alpha - AlphaTest);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
   
    diffuse.rgb = diffuse.rgb * alpha; //premultiplied alpha

    output.diffuse = EncodeFromColor(diffuse.rgb * (emissive + 1), alpha);

    output.diffuse.a = alpha;
    

    return output;    
};
    ";
            }
        }

        public static string SharedVars
        {
            get
            {
                return @"
shared extern float ElapsedSeconds;

shared extern bool Lighting2D;

shared extern float4x4 ViewProj3D;
shared extern float4x4 InvViewProj3D;

shared extern float4x4 ViewProj2D;
shared extern float4x4 InvViewProj2D;

shared extern float3 EyePos;

shared extern float HalfPixelSizeX; //xbox offset (0,0) is center of pixel
shared extern float HalfPixelSizeY;


shared extern float4x4 GlobalLightViewProj3D;
shared extern float3 GlobalLightPosition;
shared extern float GlobalLightMaxDistance;

shared extern float MaxEmissive;
shared extern float MaxSpecularPower;

shared extern float3 GlobalLight_Position;
shared extern float3 GlobalLight_Ambient;
shared extern float3 GlobalLight_Diffuse;
shared extern float3 GlobalLight_Specular;
shared extern float3 GlobalLight_Attenuation;
shared extern float3 GlobalLight_NoLightDiffuse;

shared extern float NonLogLuvDivisor;

shared extern int LogLuvMode;

shared extern bool FogOn;
shared extern bool FogExponential;
shared extern float3 FogColor;
shared extern float FogStart;
shared extern float FogEnd;
shared extern float FogMaxDensity;



shared extern float MaxObjectID;
shared extern float MaxShadowID;


//shared extern bool PreMultiplyAlpha;


#define LIGHTCOUNT 4
shared extern float3 Light_Positions[LIGHTCOUNT];
shared extern float3 Light_Ambients[LIGHTCOUNT];
shared extern float3 Light_Diffuses[LIGHTCOUNT];
shared extern float3 Light_Speculars[LIGHTCOUNT];
shared extern float3 Light_Attenuations[LIGHTCOUNT];

shared extern float Light_AreaRadii[LIGHTCOUNT];
shared extern bool Light_IsDirectionals[LIGHTCOUNT];
shared extern float3 Light_Directions[LIGHTCOUNT];
shared extern float Light_AngleMins[LIGHTCOUNT];
shared extern float Light_AngleMaxs[LIGHTCOUNT];






technique FakeShader
{

}



    ";
            }
        }


        public static string DebugRenderPixelShader
        {
            get
            {
                return @"
        
        extern bool IsPos;
        extern bool Decode;

        struct DEBUGPS_OUTPUT
        {
	        float4 color : COLOR0;
        };

        DEBUGPS_OUTPUT DebugRenderPixelShader(PS_INPUT input)
        {
            float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
            screen_pos.xyz = screen_pos.xyz / screen_pos.w;

            float2 texCoords;

            texCoords.x = .5f + screen_pos.x / 2;
            texCoords.y = .5f - screen_pos.y / 2;

            texCoords.x -= HalfPixelSizeX;
            texCoords.y -= HalfPixelSizeY;


            DEBUGPS_OUTPUT output =(DEBUGPS_OUTPUT)0;
        
            output.color = tex2D(BaseTextureSampler, texCoords);

            if(Decode)
            {
                output.color = float4(DecodeToColor(output.color).rgb, 1);
            }

            if(IsPos)
            {
                float4 position = mul(float4(screen_pos.x, screen_pos.y, output.color.r,1), InvViewProj3D);
                output.color.rgb = position.rgb /  position.w;
//                if(output.color.r < 1)
//                {
//                    output.color = float4(screen_pos.x, screen_pos.y,0,1);
//                }
            }

//            if(length(float3(output.color.rgb)) > 3)
//            {
//                output.color = float4(1,0,0,1);           
//            }
//            else
//            {
//                output.color = float4(0,0,0,1);           
//            }

            output.color.a = 1;
            return output;
        }
        
      
            
";
            }
        }


        public static string LetterBasicPixelShader
        {
            get
            {
                return @"
extern float Letter;
extern float AlphabetSize;
extern float Columns;
//extern float LowerOffset;
extern float UpperOffset;
extern float HeightOffset;
extern float LettersPerColumn;

PSTEST_OUTPUT LetterTexture(PS_INPUT input)
{
    if(Letter < 0){clip(-1);}

    //float lperc = ceil(AlphabetSize / Columns);
    float column = floor(.001 + (Letter / LettersPerColumn));
    //float c_letter = floor(Letter - (column * lperc));
    float c_letter = Letter % LettersPerColumn;

    
    input.texCoords.x = (input.texCoords.x / Columns) + (column / Columns);
    input.texCoords.y = (1 - HeightOffset) * (UpperOffset + (input.texCoords.y / LettersPerColumn) + (c_letter / LettersPerColumn));
    //input.texCoords.y = UpperOffset + (input.texCoords.y / AlphabetSize) + (Letter / AlphabetSize);
	
    float4 color = tex2D(BaseTextureSampler, input.texCoords);
	
    float alpha = color.a * Alpha;

    //return CreateOutput(MtrlDiffuse, 0, 0, input.normal, input.posWorld, input.PosZW, alpha);

    float3 diffuse = MtrlDiffuse;
    
    clip(alpha - AlphaTest);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
   
    //diffuse.rgb = diffuse.rgb; //premultiplied alpha

    //output.diffuse = EncodeFromColor(diffuse.rgb * (emissive + 1));

    output.diffuse.rgb = diffuse.rgb; // * (emissive + 1));

    output.diffuse.a = alpha;
    

    return output;    

};



    ";
            }
        }


        public static string VertexShader2D
        {
            get
            {
                return CommonVars + @"



struct VS_INPUT
{
	float3 position : POSITION0;
	float3 normal : NORMAL0;
	float2 texCoords : TEXCOORD0;
};

struct VS_OUTPUT
{
	float4 position: POSITION;
    float2 texCoords : TEXCOORD0;
    float3 normalWorld: TEXCOORD1;
    float3 posWorld: TEXCOORD2;
    float3 tangent: TEXCOORD3;
	float2 PosZW : TEXCOORD4;
};

struct PS_INPUT
{
    float2 texCoords : TEXCOORD0;
    float3 normal: TEXCOORD1;
    float3 posWorld: TEXCOORD2;
    float3 tangent: TEXCOORD3;
    float2 PosZW: TEXCOORD4;
};

VS_OUTPUT VertexTransform(VS_INPUT input)
{
	VS_OUTPUT output = (VS_OUTPUT)0;
	
    output.posWorld = GetPosWorld(input.position, World);
	output.position = mul(float4(output.posWorld.xyz, 1.0f), ViewProj2D);

    //output.normalWorld = normalize(mul(float4(input.normal.xyz, 0.0f), World).xyz);
    output.texCoords = input.texCoords;
    output.texCoords.x = output.texCoords.x * TextureScale.x + TextureOffset.x;
    output.texCoords.y = output.texCoords.y * TextureScale.y + TextureOffset.y;


    output.PosZW.xy = output.position.zw;

    output.normalWorld = float3(0,0,1);
    output.tangent = float3(0,1,0);

	return output;
}


    ";
            }
        }

        public static string VertexShaderScreen2D
        {
            get
            {
                return CommonVars + @"



struct VS_INPUT
{
	float3 position : POSITION0;
	//float3 normal : NORMAL0;
	//float2 texCoords : TEXCOORD0;
};

struct VS_OUTPUT
{
	float4 position: POSITION;
    //float2 texCoords : TEXCOORD0;
    //float3 normalWorld: TEXCOORD1;
    float3 posWorld: TEXCOORD0;
    //float3 tangent: TEXCOORD3;
	//float2 PosZW : TEXCOORD4;
};

struct PS_INPUT
{
    //float2 texCoords : TEXCOORD0;
    //float3 normal: TEXCOORD1;
    float3 posWorld: TEXCOORD0;
    //float3 tangent: TEXCOORD3;
    //float2 PosZW: TEXCOORD4;
};

VS_OUTPUT VertexTransform(VS_INPUT input)
{
	VS_OUTPUT output = (VS_OUTPUT)0;
	
    output.posWorld = GetPosWorld(input.position, World);
	output.position = mul(float4(output.posWorld.xyz, 1.0f), ViewProj2D);

	return output;
}

extern float2 SourceDimensions;
extern float2 DestDimensions;

VS_OUTPUT VertexTransformSized(VS_INPUT input)
{
	VS_OUTPUT output = (VS_OUTPUT)0;
	
    output.posWorld = GetPosWorld(input.position, World);
	output.position = mul(float4(output.posWorld.xyz, 1.0f), ViewProj2D);

	return output;
}



    ";
            }
        }

        public static string RedrawPixelShader
        {
            get
            {
                return @"

        
        extern Texture RedrawTexture;
        sampler RedrawTextureSampler = sampler_state
        {
	        Texture = (RedrawTexture);
	        MinFilter = POINT;
	        MagFilter = POINT;
	        MipFilter = POINT;
	        AddressU = WRAP;
	        AddressV = WRAP;
        };

       
        struct REDRAWPS_OUTPUT
        {
	        float4 color : COLOR0;
        };

        REDRAWPS_OUTPUT RedrawPixelShader(PS_INPUT input)
        {
            float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
            screen_pos.xyz = screen_pos.xyz / screen_pos.w;

            float2 texCoords;

            texCoords.x = .5f + screen_pos.x / 2;
            texCoords.y = .5f - screen_pos.y / 2;

            texCoords.x -= HalfPixelSizeX;
            texCoords.y -= HalfPixelSizeY;
            
            REDRAWPS_OUTPUT output =(REDRAWPS_OUTPUT)0;

            output.color = tex2D(RedrawTextureSampler, texCoords);

            

            return output;
        }


   
            ";
            }
        }


        static string Boning
        {
            get
            {
                return @"
extern float4x4 BoneMatrices[50];


struct BLEND_OUTPUT
{
	float4 position;
	float4 normal;
    float4 tangent;
};

struct BLEND_INPUT
{
	float3 position;
	float3 normal;
    float3 tangent;
	float4 blendWeights;
	int4 blendIndices;
    
};

//float3 GetPosition(VS_INPUT input)
//{
//	float3 pos;
//	pos.xyz = MeshBlend[0] * input.blendPosition0.xyz;
//	pos.xyz += MeshBlend[1] * input.blendPosition1.xyz;
//	pos.xyz += MeshBlend[2] * input.blendPosition2.xyz;
//	pos.xyz += MeshBlend[3] * input.blendPosition3.xyz;
//	return pos;
//}


BLEND_OUTPUT BlendingTransform(BLEND_INPUT input)
{
	BLEND_OUTPUT output = (BLEND_OUTPUT)0;

	//float4 initial_position = float4(GetPosition(input).xyz, 0.0f);
    float4 initial_position = float4(input.position, 0.0f);
	
	float4 pos = initial_position;
	float4 norm = float4(input.normal, 0.0f);
    float4 tang = float4(input.tangent, 0.0f);
	
	if(IsBoned)
	{
		float blendWeight0 = input.blendWeights[0];
		float blendWeight1 = input.blendWeights[1];
		float blendWeight2 = input.blendWeights[2];
		float blendWeight3 = 0.0f;
		
		int boneIndex0 = input.blendIndices[0];
		int boneIndex1 = input.blendIndices[1];
		int boneIndex2 = input.blendIndices[2];
		int boneIndex3 = input.blendIndices[3];

		int NumBlend;
	
		if(blendWeight0 < 0.0f){NumBlend = 1; blendWeight0 = 1.0f;}
		else if(blendWeight1 < 0.0f){NumBlend = 2; blendWeight1 = 1.0f - blendWeight0;}
		else if(blendWeight2 < 0.0f){NumBlend = 3; blendWeight2 = 1.0f - (blendWeight0 + blendWeight1);}
		else {NumBlend = 4; blendWeight3 = 1.0f - (blendWeight0 + blendWeight1 + blendWeight2);}
	
	
		pos = blendWeight0 * mul(float4(initial_position.xyz, 1.0f), BoneMatrices[boneIndex0]);
		norm = blendWeight0 * mul(float4(input.normal.xyz, 0.0f), BoneMatrices[boneIndex0]);
        tang = blendWeight0 * mul(float4(input.tangent.xyz, 0.0f), BoneMatrices[boneIndex0]);
		if(NumBlend >= 2)
		{
			pos += blendWeight1 * mul(float4(initial_position.xyz, 1.0f), BoneMatrices[boneIndex1]);
			norm += blendWeight1 * mul(float4(input.normal.xyz, 0.0f), BoneMatrices[boneIndex1]);
            tang += blendWeight1 * mul(float4(input.tangent.xyz, 0.0f), BoneMatrices[boneIndex1]);
			if(NumBlend >= 3)
			{
				pos += blendWeight2 * mul(float4(initial_position.xyz, 1.0f), BoneMatrices[boneIndex2]);
				norm += blendWeight2 * mul(float4(input.normal.xyz, 0.0f), BoneMatrices[boneIndex2]);
                tang += blendWeight2 * mul(float4(input.tangent.xyz, 0.0f), BoneMatrices[boneIndex2]);
				if(NumBlend >= 4)
				{
					pos += blendWeight3 * mul(float4(initial_position.xyz, 1.0f), BoneMatrices[boneIndex3]);
					norm += blendWeight3 * mul(float4(input.normal.xyz, 0.0f), BoneMatrices[boneIndex3]);
                    tang += blendWeight3 * mul(float4(input.tangent.xyz, 0.0f), BoneMatrices[boneIndex3]);
				}
			}
		}
		
		norm.w = 0.0f;
		norm = normalize(norm);
        tang = normalize(tang);
	}
	
	output.position = pos;
	output.normal = norm;
    output.tangent = tang;
	
	return output;
	
}



    ";
            }
        }


        public static string TestPixelShader
        {
            get
            {
                return @"








        

";
            }
        }




        public static string InstancedParticlePixelShader3D
        {
            get
            {
                return @"



//PS_OUTPUT StandardPixelShader(PS_INPUT input)
//{
//    float4 color = float4(1,1,1,1);
//    if(UseBaseTexture)
//    {
//        color = tex2D(BaseTextureSampler, input.texCoords);
//    }
//
//    float3 diffuse;
//    diffuse.rgb = input.Material.rgb * color.rgb;
//    float alpha = color.a * Alpha * input.Material.a;
//
//    //return CreateOutput(diffuse, MtrlSpecular, MtrlEmissive, input.normalWorld, input.posWorld, input.PosZW, alpha);
//    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
//    output.diffuse = EncodeFromColor(diffuse.rgb * (emissive + 1));
//
//
//    //output.diffuse.a = color.a * Alpha;
//    clip(color.a * Alpha - AlphaTest);
//
//    return output;    
//
//};



//
//
//struct PSTEST_OUTPUT
//{
//	float4 diffuse : COLOR0;
//};


PSTEST_OUTPUT StandardInstancedPixelShader(PS_INPUT input)
{
    float4 color = float4(1,1,1,1);
    if(UseBaseTexture)
    {
        color = tex2D(BaseTextureSampler, input.texCoords);
    }

    float3 diffuse;
    diffuse.rgb = input.Material.rgb * color.rgb;
    float alpha = color.a * Alpha * input.Material.a;

    clip(alpha - AlphaTest);    

    //return CreateOutput(diffuse, MtrlSpecular, MtrlEmissive, input.normalWorld, input.posWorld, input.PosZW, alpha);
    //return CreateLitOutput0Lights(diffuse, MtrlSpecular, MtrlEmissive, input.normalWorld, input.posWorld, alpha);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;
    output.diffuse = EncodeFromColor(diffuse.rgb, color.a * Alpha); // emissive is in material * (MtrlEmissive + 1));


    //output.diffuse.a = color.a * Alpha;
    

    return output;    

};


PSTEST_OUTPUT StandardInstancedAlphaBlendedPixelShader(PS_INPUT input)
{
    DepthCheck(input.posWorld, input.PosZW);

    float4 color = float4(1,1,1,1);
    if(UseBaseTexture)
    {
        color = tex2D(BaseTextureSampler, input.texCoords);
    }

    float3 diffuse;
    diffuse.rgb = input.Material.rgb * color.rgb;
    float alpha = saturate(color.a * Alpha * input.Material.a);

    clip(alpha - AlphaTest);    

    //return CreateOutput(diffuse, MtrlSpecular, MtrlEmissive, input.normalWorld, input.posWorld, input.PosZW, alpha);
    //return CreateLitOutput0Lights(diffuse, 0, 0, input.normalWorld, input.posWorld, alpha);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;

    diffuse.rgb = diffuse.rgb * alpha; //premultiplied alpha

    output.diffuse = EncodeFromColor(diffuse.rgb, alpha); // * (MtrlEmissive + 1));

    output.diffuse.a = alpha;
    

    return output;    

};


PSTEST_OUTPUT StandardInstancedAlphaBlendedPixelShaderPost(PS_INPUT input)
{
    float4 color = float4(1,1,1,1);
    if(UseBaseTexture)
    {
        color = tex2D(BaseTextureSampler, input.texCoords);
    }

    float3 diffuse;
    diffuse.rgb = input.Material.rgb * color.rgb;
    float alpha = saturate(color.a * Alpha * input.Material.a);

    clip(alpha - AlphaTest);    

    //return CreateOutput(diffuse, MtrlSpecular, MtrlEmissive, input.normalWorld, input.posWorld, input.PosZW, alpha);
    //return CreateLitOutput0Lights(diffuse, 0, 0, input.normalWorld, input.posWorld, alpha);

    PSTEST_OUTPUT output = (PSTEST_OUTPUT)0;

    //diffuse.rgb = diffuse.rgb * alpha; //premultiplied alpha

    output.diffuse.rgb = diffuse.rgb; // * (MtrlEmissive + 1));

    output.diffuse.a = alpha;
    

    return output;    

};


POSITION_OUTPUT StandardPositionShader(PS_INPUT input)
{
    

    POSITION_OUTPUT output = (POSITION_OUTPUT)0;

    if(UseGlobalPosition)
    {
        output.position.r = 1;
    }
    else
    {
        output.position.r = input.PosZW.x / input.PosZW.y;
    }
    output.position.g = ObjectID; // / MaxObjectID;
    
    
    return output;
};


    ";
            }
        }

        public static string Fog
        {
            get
            {
                return @"

        shared extern bool FogOn;
        shared extern bool FogExponential;
        shared extern float3 FogColor;
        shared extern float FogStart;
        shared extern float FogEnd;
        shared extern float FogMaxDensity;

        float3 FogBlend(float3 position, float3 color)
        {
            float depth = distance(position, EyePos);
            if(FogOn && depth > FogStart)
            {
                float val = clamp((depth - FogStart) / (FogEnd - FogStart), 0, 1);
                if(FogExponential)
                {
                    val = val * val;
                }
                color.rgb = lerp(color.rgb, FogColor.rgb,  FogMaxDensity * val);
            }
            return color;
        }";
            }
        }

        public static string FogBlurRedrawPixelShader
        {
            get
            {
                return @"

        extern bool DepthBlurEnabled;
        extern float3 DepthBlur_FocusPoint;
        extern bool DepthBlur_Exponential;
        extern float DepthBlur_Start;
        extern float DepthBlur_End;
        extern float DepthBlur_MaxBlur;
        


        extern Texture InitialSceneTexture;
        sampler InitialSceneTextureSampler = sampler_state
        {
	        Texture = (InitialSceneTexture);
	        MinFilter = POINT;
	        MagFilter = POINT;
	        MipFilter = POINT;
	        AddressU = WRAP;
	        AddressV = WRAP;
        };

        extern Texture SceneBlurTexture;
        sampler SceneBlurTextureSampler = sampler_state
        {
	        Texture = (SceneBlurTexture);
	        MinFilter = LINEAR;
	        MagFilter = LINEAR;
	        MipFilter = LINEAR;
            AddressU = BORDER;
            AddressV = BORDER;
            //BorderColor = {1,1,0,.5};
            BorderColor = {0,0,0,1};
        };


//        extern float LastSceneMergePerSec;
//        extern Texture LastSceneTexture;
//        sampler LastSceneTextureSampler = sampler_state
//        {
//	        Texture = (LastSceneTexture);
//	        MinFilter = LINEAR;
//	        MagFilter = LINEAR;
//	        MipFilter = LINEAR;
//	        AddressU = WRAP;
//	        AddressV = WRAP;
//        };

//        float CalcGaussianWeight(int iSamplePoint)
//        {
//            //.5 * exp(-i*i /  1.8)
//            float stddev = .9f;
//            float g = 1.0f / (stddev *stddev * sqrt(2.0f * 3.14159));
//            return (g * exp(-(iSamplePoint * iSamplePoint) / (2 * stddev * stddev)));
//        }

        float3 DepthBlurTexelCheck(float i, float j, float2 texCoordsIn, float Mult)
        {
            float2 texCoords;
            texCoords.xy = clamp(float2(texCoordsIn.x + Mult*i*2*HalfPixelSizeX, texCoordsIn.y + Mult*j*2*HalfPixelSizeY).xy, 0, 1);
            //float3 tempcolor = DecodeToColor(tex2D(InitialSceneTextureSampler, texCoords));
            //weight = CalcGaussianWeight(abs(i)+abs(j));
            //color.rgb = lerp(color.rgb, tempcolor.rgb, weight);
            //color.rgb += tempcolor.rgb * weight;

            //return color;

            return DecodeToColor(tex2D(InitialSceneTextureSampler, texCoords));
        }

extern bool DepthBlurTest;        

        struct REDRAWPS_OUTPUT
        {
	        float4 color : COLOR0;
        };

        REDRAWPS_OUTPUT FogBlurRedrawPixelShader(PS_INPUT input)
        {
            float4 screen_pos = GetPosition(input.posWorld, ViewProj2D);
            screen_pos.xyz = screen_pos.xyz / screen_pos.w;

            float2 texCoords;
            texCoords.x = .5f + screen_pos.x / 2;
            texCoords.y = .5f - screen_pos.y / 2;

            texCoords.x -= HalfPixelSizeX;
            texCoords.y -= HalfPixelSizeY;
            
            float4 temp = tex2D(PositionTextureSampler, texCoords);
            float4 position = mul(float4(screen_pos.x, screen_pos.y, temp.r,1), InvViewProj3D);
            position.xyzw /= position.w;

            REDRAWPS_OUTPUT output =(REDRAWPS_OUTPUT)0;
        
            output.color.rgb = DecodeToColor(tex2D(InitialSceneTextureSampler, texCoords)).rgb;


            //depth blur
            float depth = distance(position, DepthBlur_FocusPoint);
            if(DepthBlurEnabled && depth > DepthBlur_Start)
            {
                float val = clamp((depth - DepthBlur_Start) / (DepthBlur_End - DepthBlur_Start), 0, 1);
                if(DepthBlur_Exponential)
                {
                    val = val * val;
                }


                float3 color = float3(0,0,0);
//if(DepthBlurTest)
//{
//                for(int i=-3;i<=3;i++)
//                {
//                    for(int j=-3;j<=3;j++)
//                    {
//                        color.rgb += DepthBlurTexelCheck(i,j,texCoords,DepthBlur_MaxBlur).rgb / 49.0f; //(((rad*2)+1)*((rad*2)+1));
//                    }
//                }
//}
//else
//{
                color = DecodeToColor(tex2D(SceneBlurTextureSampler, texCoords));
                val = saturate(val * DepthBlur_MaxBlur);
//}

                output.color.rgb = lerp(output.color.rgb, color.rgb, val);
                //output.color.rgb = color.rgb;
            }

            //fog
            output.color.rgb = FogBlend(position, output.color.rgb);

//            if(LastSceneMergePerSec > 0)
//            {
//                float3 lastScene = DecodeToColor(tex2D(LastSceneTextureSampler, texCoords));
//                float c = LastSceneMergePerSec * ElapsedSeconds; //%of diff per sec
//                output.color.rgb = lastScene.rgb + c * (output.color.rgb - lastScene.rgb);
//            }

            output.color = EncodeFromColor(output.color.rgb,1);

            return output;
        }

        
   
            ";
            }
        }


    }
}

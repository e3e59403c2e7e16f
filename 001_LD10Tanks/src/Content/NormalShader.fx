// Shader for the game's scene, depth, blur and ambient occlusion passes.

float4x4 World;
float4x4 WorldViewProj;
float4x4 View;
float4x4 Proj;
float4 LightColor;
float3 LightDir;
float3 LightPos;

texture Texture1;
texture Texture2;
sampler Texture1Sampler = sampler_state
{
    Texture = <Texture1>;
    MinFilter = Point;
    MagFilter = Point;
    AddressU = Clamp;
    AddressV = Clamp;
};
sampler Texture2Sampler = sampler_state
{
    Texture = <Texture2>;
    MinFilter = Point;
    MagFilter = Point;
    AddressU = Clamp;
    AddressV = Clamp;
};

float BlurWeights[9];
float2 PixelKernelW[9];
float2 PixelKernelH[9];
float2 AOSamples[8];

struct SceneVSOut
{
    float4 Position : POSITION0;
    float4 Color : COLOR0;
    float Depth : TEXCOORD0;
};

SceneVSOut NormalVS(float4 pos : POSITION0, float3 normal : NORMAL0, float4 color : COLOR0)
{
    SceneVSOut o;
    o.Position = mul(pos, WorldViewProj);
    float3 n = normalize(mul(normal, (float3x3)World));
    float light = 0.4 + 0.6 * saturate(dot(n, -LightDir));
    o.Color = float4(color.rgb * LightColor.rgb * light, color.a * LightColor.a);
    o.Depth = 0;
    return o;
}

SceneVSOut DepthVS(float4 pos : POSITION0)
{
    SceneVSOut o;
    o.Position = mul(pos, WorldViewProj);
    o.Color = 0;
    o.Depth = -mul(mul(pos, World), View).z;
    return o;
}

SceneVSOut AlphaVS(float4 pos : POSITION0, float4 color : COLOR0)
{
    SceneVSOut o;
    o.Position = mul(pos, WorldViewProj);
    o.Color = color;
    o.Depth = 0;
    return o;
}

float4 ColorPS(SceneVSOut i) : COLOR0
{
    return i.Color;
}

float4 DepthPS(SceneVSOut i) : COLOR0
{
    return float4(i.Depth, 0, 0, 1);
}

struct QuadVSOut
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

QuadVSOut QuadVS(float4 pos : POSITION0, float2 uv : TEXCOORD0)
{
    QuadVSOut o;
    o.Position = pos;
    o.TexCoord = uv;
    return o;
}

float4 BlurWPS(QuadVSOut i) : COLOR0
{
    float sum = 0;
    for (int k = 0; k < 9; k++)
        sum += tex2D(Texture1Sampler, i.TexCoord + PixelKernelW[k]).r * BlurWeights[k];
    return float4(sum, 0, 0, 1);
}

float4 BlurHPS(QuadVSOut i) : COLOR0
{
    float sum = 0;
    for (int k = 0; k < 9; k++)
        sum += tex2D(Texture1Sampler, i.TexCoord + PixelKernelH[k]).r * BlurWeights[k];
    return float4(sum, 0, 0, 1);
}

float4 ApplyAOPS(QuadVSOut i) : COLOR0
{
    float depth = tex2D(Texture1Sampler, i.TexCoord).r;
    float occlusion = 0;
    for (int k = 0; k < 8; k++)
    {
        float blurred = tex2D(Texture2Sampler, i.TexCoord + AOSamples[k]).r;
        occlusion += saturate((depth - blurred) * 4);
    }
    float ao = 1 - occlusion / 8 * 0.6;
    return float4(ao, ao, ao, 1);
}

technique NormalRenderTechnique
{
    pass P0
    {
        VertexShader = compile vs_2_0 NormalVS();
        PixelShader = compile ps_2_0 ColorPS();
    }
}

technique DepthRenderTechnique
{
    pass P0
    {
        VertexShader = compile vs_2_0 DepthVS();
        PixelShader = compile ps_2_0 DepthPS();
    }
}

technique GaussianBlurWTechnique
{
    pass P0
    {
        VertexShader = compile vs_2_0 QuadVS();
        PixelShader = compile ps_2_0 BlurWPS();
    }
}

technique GaussianBlurHTechnique
{
    pass P0
    {
        VertexShader = compile vs_2_0 QuadVS();
        PixelShader = compile ps_2_0 BlurHPS();
    }
}

technique ApplyAOTechnique
{
    pass P0
    {
        VertexShader = compile vs_2_0 QuadVS();
        PixelShader = compile ps_2_0 ApplyAOPS();
    }
}

technique AlphaRenderTechnique
{
    pass P0
    {
        VertexShader = compile vs_2_0 AlphaVS();
        PixelShader = compile ps_2_0 ColorPS();
    }
}

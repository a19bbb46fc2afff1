// Texture times vertex colour, alpha blended, with no culling and no lighting.
Shader "RalteNex/Sprite"
{
	Properties
	{
		_MainTex ("Texture", 2D) = "white" {}
	}
	SubShader
	{
		Tags { "Queue" = "Transparent" "IgnoreProjector" = "True" "RenderType" = "Transparent" }
		Cull Off
		Lighting Off
		ZWrite Off
		Blend SrcAlpha OneMinusSrcAlpha
		Pass
		{
			BindChannels
			{
				Bind "Vertex", vertex
				Bind "TexCoord", texcoord
				Bind "Color", color
			}
			SetTexture [_MainTex]
			{
				Combine texture * primary
			}
		}
	}
}

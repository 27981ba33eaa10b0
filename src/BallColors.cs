/*
 * Holds a fixed palette of eight colours indexed by colour type, each with a cached 1x1 texture
 * built once in the static constructor.
 */
using UnityEngine;

public class BallColors
{
	private static Color[] colors;
	private static Texture2D[] colorTextures;

	static BallColors()
	{
		colors = new Color[]
		{
			GetColor(0xdf1a1a),
			GetColor(0x9400d3),
			GetColor(0xcddc00),
			GetColor(0x4169e1),
			GetColor(0xff8c00),
			GetColor(0x20b2aa),
			GetColor(0xee62ee),
			GetColor(0x7cfc00)
		};

		colorTextures = new Texture2D[colors.Length];
		for ( var i = 0; i < colors.Length; i++ )
		{
			var c = colors[i];
			var texture = new Texture2D(1, 1);
			texture.SetPixel(0, 0, c);
			texture.Apply();
			colorTextures[i] = texture;
		}
	}

	public static int Count
	{
		get
		{
			return colors.Length;
		}
	}

	public static Color GetColor(int hex)
	{
		// Unpacks 0xRRGGBB into 0–1 channels; for example, 0xff8c00 gives red 255/255 = 1, green
		// 140/255 ≈ 0.55 and blue 0.
		return new Color(((hex & 0xff0000) >> 16) / 255f, ((hex & 0x00ff00) >> 8) / 255f, (hex & 0x0000ff) / 255f);
	}

	public static Color ColorByType(int colorType)
	{
		return colors[colorType];
	}

	public static Color LightColorByType(int colorType, float lightness)
	{
		// A lightness of 0 returns the palette colour and 1 returns white; values in between blend
		// linearly.
		return Color.Lerp(colors[colorType], Color.white, lightness);
	}

	public static Texture2D ColorTextureByType(int colorType)
	{
		return colorTextures[colorType];
	}
}

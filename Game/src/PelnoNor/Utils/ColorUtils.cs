/*
 * Builds random, blended and hex-parsed colors, derives new colors by replacing or scaling one HSB
 * component or the alpha, and formats colors as six-digit hex.
 */
using System.Globalization;
using UnityEngine;

namespace PelnoNor.Utils
{
	public static class ColorUtils
	{
		public static Color GetRandomColor()
		{
			return new Color(Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f));
		}

		public static Color GetColorBlend(Color fromColor, Color toColor, float distance)
		{
			// Interpolates each channel linearly without clamping, and the three-argument Color
			// sets alpha to 1; e.g. black to white at 0.25 gives (0.25, 0.25, 0.25).
			return new Color(
				 fromColor.r + (toColor.r - fromColor.r) * distance,
				 fromColor.g + (toColor.g - fromColor.g) * distance,
				 fromColor.b + (toColor.b - fromColor.b) * distance
				);
		}

		public static Color ParseHex(this string hex)
		{
			// The '#' is optional; after it the first six characters are read as RGB and any
			// further ones are ignored, so shorter input throws. E.g. "#FF8000" gives r 255, g
			// 128, b 0 with alpha 255.
			if (hex[0] == '#') hex = hex.Substring(1);
			byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
			return new Color32(r, g, b, 255);
		}
	}

	public static class ColorExtensions
	{
		public static string ToHexString(this Color c, bool withSharpSymbol = true)
		{
			// Truncates each channel times 255 and drops alpha; e.g. r 0.5 gives 127, written 7F.
			return
				 (withSharpSymbol ? "#" : string.Empty) +
				 ((int)(c.r * 255)).ToString("X2") +
				 ((int)(c.g * 255)).ToString("X2") +
				 ((int)(c.b * 255)).ToString("X2");
		}

		public static Color Brightness(this Color c, float brightness)
		{
			HSBColor hsb = new HSBColor(c);
			hsb.b = brightness;
			return hsb.ToColor();
		}

		public static Color BrightnessMul(this Color c, float multiplier)
		{
			HSBColor hsb = new HSBColor(c);
			return new HSBColor(hsb.h, hsb.s, hsb.b*multiplier, hsb.a).ToColor();
		}

		public static Color Saturation(this Color c, float saturation)
		{
			HSBColor hsb = new HSBColor(c);
			hsb.s = saturation;
			return hsb.ToColor();
		}

		public static Color SaturationMul(this Color c, float multiplier)
		{
			HSBColor hsb = new HSBColor(c);
			return new HSBColor(hsb.h, hsb.s * multiplier, hsb.b, hsb.a).ToColor();
		}

		public static Color Hue(this Color c, float hue)
		{
			HSBColor hsb = new HSBColor(c);
			hsb.h = hue;
			return hsb.ToColor();
		}

		public static Color Alpha(this Color c, float alpha)
		{
			return new Color(c.r, c.g, c.b, alpha);
		}

		public static string HexValue(this Color c)
		{
			// Goes through the Color32 conversion, unlike ToHexString, and never adds '#'.
			Color32 c32 = c;
			return c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2");
		}
	}
}

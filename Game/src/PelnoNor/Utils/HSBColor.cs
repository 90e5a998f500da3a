/*
 * Converts Unity colours to hue, saturation and brightness and back. The Color constructor finds
 * the largest and smallest channels and picks one of six hue sectors by which channel is largest.
 * ToColor rebuilds the channels sector by sector. Pure red gives h 0, s 1, b 1.
 */
using System;
using UnityEngine;

namespace PelnoNor.Utils
{
	/// <summary>
	/// Colour as hue, saturation, brightness and alpha, each from 0 to 1.
	/// </summary>
	public struct HSBColor
	{
		public float h;
		public float s;
		public float b;
		public float a;

		public HSBColor(float h, float s, float b, float a = 1f)
		{
			this.h = h;
			this.s = s;
			this.b = b;
			this.a = a;
		}

		public HSBColor(Color col)
		{
			float max = Math.Max(col.r, Math.Max(col.g, col.b));
			float delta = max - Math.Min(col.r, Math.Min(col.g, col.b));

			h = 0f;
			if (delta > 0f)
			{
				if (max == col.r)
					h = (col.g - col.b) / delta;
				else if (max == col.g)
					h = (col.b - col.r) / delta + 2f;
				else
					h = (col.r - col.g) / delta + 4f;
				// Adding 1 before % 1 wraps negative red-sector hues into 0..1: magenta (1,0,1)
				// gives -1/6, stored as 5/6.
				h = (h / 6f + 1f) % 1f;
			}

			s = max > 0f ? delta / max : 0f;
			b = max;
			a = col.a;
		}

		public Color ToColor()
		{
			// Keeps only the fractional part, so hue 1.25 acts as 0.25 and lands in sector 1.
			float sector = (h - (float)Math.Floor(h)) * 6f;
			int i = (int)sector;
			float f = sector - i;
			float p = b * (1f - s);
			float q = b * (1f - s * f);
			float t = b * (1f - s * (1f - f));

			switch (i)
			{
				case 0: return new Color(b, t, p, a);
				case 1: return new Color(q, b, p, a);
				case 2: return new Color(p, b, t, a);
				case 3: return new Color(p, q, b, a);
				case 4: return new Color(t, p, b, a);
				default: return new Color(b, p, q, a);
			}
		}
	}
}

// Stand-in for the Unity engine's textures and colours, not the engine. Rows run from the top of the
// image down throughout (pixels, v = 0 in GetPixelBilinear, and the encoders), so saved images are upright.
using System;
using StbImageSharp;

namespace UnityEngine
{
	public class Texture2D : Object
	{
		internal byte[] m_pixels;

		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D(int _width, int _height)
		{
			width = _width;
			height = _height;
			m_pixels = new byte[_width * _height * 4];
		}

		// Decodes a PNG or JPEG onto the texture; bad data throws.
		public bool LoadImage(byte[] _data)
		{
			var image = ImageResult.FromMemory(_data, ColorComponents.RedGreenBlueAlpha);
			width = image.Width;
			height = image.Height;
			m_pixels = image.Data;
			return true;
		}

		public Color32[] GetPixels32()
		{
			var pixels = new Color32[width * height];
			for (int i = 0; i < pixels.Length; ++i)
			{
				pixels[i] = new Color32(m_pixels[i * 4], m_pixels[i * 4 + 1], m_pixels[i * 4 + 2], m_pixels[i * 4 + 3]);
			}
			return pixels;
		}

		// Bilinear filtering between the four nearest texel centres, clamped at the edges.
		public Color GetPixelBilinear(float _u, float _v)
		{
			float x = _u * width - 0.5f;
			float y = _v * height - 0.5f;
			int x0 = (int)Math.Floor(x);
			int y0 = (int)Math.Floor(y);
			float fx = x - x0;
			float fy = y - y0;
			Color top = Texel(x0, y0) * (1.0f - fx) + Texel(x0 + 1, y0) * fx;
			Color bottom = Texel(x0, y0 + 1) * (1.0f - fx) + Texel(x0 + 1, y0 + 1) * fx;
			return top * (1.0f - fy) + bottom * fy;
		}

		private Color Texel(int _x, int _y)
		{
			int i = (Math.Clamp(_x, 0, width - 1) + Math.Clamp(_y, 0, height - 1) * width) * 4;
			return new Color(m_pixels[i] / 255.0f, m_pixels[i + 1] / 255.0f, m_pixels[i + 2] / 255.0f, m_pixels[i + 3] / 255.0f);
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float _r, float _g, float _b, float _a)
		{
			r = _r;
			g = _g;
			b = _b;
			a = _a;
		}

		public static Color operator +(Color _a, Color _b)
		{
			return new Color(_a.r + _b.r, _a.g + _b.g, _a.b + _b.b, _a.a + _b.a);
		}

		public static Color operator *(Color _color, float _scale)
		{
			return new Color(_color.r * _scale, _color.g * _scale, _color.b * _scale, _color.a * _scale);
		}

		public static implicit operator Color32(Color _color)
		{
			return new Color32(ToByte(_color.r), ToByte(_color.g), ToByte(_color.b), ToByte(_color.a));
		}

		private static byte ToByte(float _value)
		{
			return (byte)Math.Round(Math.Clamp(_value, 0.0f, 1.0f) * 255.0f);
		}
	}

	public struct Color32
	{
		public byte r, g, b, a;

		public Color32(byte _r, byte _g, byte _b, byte _a)
		{
			r = _r;
			g = _g;
			b = _b;
			a = _a;
		}
	}
}

// Replacement for the community JPGEncoder script: the same calls, encoding with StbImageWriteSharp.
using System.Collections;
using System.IO;
using StbImageWriteSharp;
using UnityEngine;

public class JPGEncoder
{
	private readonly Color32[] m_pixels;
	private readonly int m_width;
	private readonly int m_height;
	private readonly float m_quality;
	private byte[] m_bytes;

	public JPGEncoder(Texture2D _texture, float _quality) : this(_texture.GetPixels32(), _texture.width, _texture.height, _quality)
	{
	}

	public JPGEncoder(Color32[] _pixels, int _width, int _height, float _quality)
	{
		m_pixels = _pixels;
		m_width = _width;
		m_height = _height;
		m_quality = _quality;
	}

	// The script spreads its blocks over frames; this encoder does the whole image at once.
	public IEnumerator doEncoding(int _blocksPerFrame)
	{
		var rgba = new byte[m_pixels.Length * 4];
		for (int i = 0; i < m_pixels.Length; ++i)
		{
			rgba[i * 4] = m_pixels[i].r;
			rgba[i * 4 + 1] = m_pixels[i].g;
			rgba[i * 4 + 2] = m_pixels[i].b;
			rgba[i * 4 + 3] = m_pixels[i].a;
		}
		using (var stream = new MemoryStream())
		{
			new ImageWriter().WriteJpg(rgba, m_width, m_height, ColorComponents.RedGreenBlueAlpha, stream, (int)m_quality);
			m_bytes = stream.ToArray();
		}
		yield break;
	}

	public byte[] GetBytes()
	{
		return m_bytes;
	}
}

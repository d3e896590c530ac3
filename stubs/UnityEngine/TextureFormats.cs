// Stand-in for the Unity engine: texture formats, raw texture data decoded into the Texture2D's pixels, QualitySettings and SystemInfo.
using System;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13,
		RGBAFloat = 20, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34,
		ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47,
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public static partial class QualitySettings
	{
		public static int masterTextureLimit { get; set; }
	}

	/// <summary>A desktop machine: block formats of phones (ETC, PVRTC) are not supported.</summary>
	public static partial class SystemInfo
	{
		public static int maxTextureSize => 16384;
		public static bool SupportsTextureFormat(TextureFormat format) => format < TextureFormat.PVRTC_RGB2;
	}

	public partial class Texture2D
	{
		int m_mipCount = 1;
		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
		public override int mipmapCount => m_mipCount;

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			if (width <= 0 || height <= 0)
				throw new UnityException("Failed to create texture because of invalid parameters.");
			Resize(width, height);
			format = textureFormat;
			if (mipChain)
				for (int s = Math.Max(width, height); s > 1; s /= 2) m_mipCount++;
		}

		/// <summary>Bytes of the first level in the texture's format.</summary>
		int RawSize()
		{
			int bw = (width + 3) / 4, bh = (height + 3) / 4;
			switch (format)
			{
				case TextureFormat.Alpha8: return width * height;
				case TextureFormat.ARGB4444: case TextureFormat.RGBA4444: case TextureFormat.RGB565: return width * height * 2;
				case TextureFormat.RGB24: return width * height * 3;
				case TextureFormat.RGBAFloat: return width * height * 16;
				case TextureFormat.DXT1: case TextureFormat.ETC_RGB4: case TextureFormat.ETC2_RGB: case TextureFormat.ETC2_RGBA1: return bw * bh * 8;
				case TextureFormat.DXT5: case TextureFormat.ETC2_RGBA8: return bw * bh * 16;
				case TextureFormat.PVRTC_RGB2: case TextureFormat.PVRTC_RGBA2: return Math.Max(width, 16) * Math.Max(height, 8) / 4;
				case TextureFormat.PVRTC_RGB4: case TextureFormat.PVRTC_RGBA4: return Math.Max(width, 8) * Math.Max(height, 8) / 2;
				default: return width * height * 4;
			}
		}

		/// <summary>Decodes the first level of raw data (rows from the bottom up) into the pixels; ETC and PVRTC keep blank pixels.</summary>
		public void LoadRawTextureData(byte[] data)
		{
			if (data == null || data.Length < RawSize())
				throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
			int n = width * height;
			for (int i = 0; i < n; i++)
			{
				int v;
				switch (format)
				{
					case TextureFormat.Alpha8: m_pixels[i] = new Color32(255, 255, 255, data[i]); break;
					case TextureFormat.RGB24: m_pixels[i] = new Color32(data[i * 3], data[i * 3 + 1], data[i * 3 + 2], 255); break;
					case TextureFormat.RGBA32: m_pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]); break;
					case TextureFormat.ARGB32: m_pixels[i] = new Color32(data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3], data[i * 4]); break;
					case TextureFormat.RGB565: v = BitConverter.ToUInt16(data, i * 2); m_pixels[i] = Rgb565(v, 255); break;
					case TextureFormat.ARGB4444: v = BitConverter.ToUInt16(data, i * 2); m_pixels[i] = new Color32(N4(v >> 8), N4(v >> 4), N4(v), N4(v >> 12)); break;
					case TextureFormat.RGBA4444: v = BitConverter.ToUInt16(data, i * 2); m_pixels[i] = new Color32(N4(v >> 12), N4(v >> 8), N4(v >> 4), N4(v)); break;
					case TextureFormat.RGBAFloat:
						m_pixels[i] = new Color(BitConverter.ToSingle(data, i * 16), BitConverter.ToSingle(data, i * 16 + 4), BitConverter.ToSingle(data, i * 16 + 8), BitConverter.ToSingle(data, i * 16 + 12));
						break;
				}
			}
			if (format == TextureFormat.DXT1 || format == TextureFormat.DXT5)
				DecodeDxt(data, format == TextureFormat.DXT5);
		}

		static byte N4(int v) => (byte)((v & 15) * 17);
		static Color32 Rgb565(int v, byte a) => new Color32((byte)(((v >> 11) & 31) * 255 / 31), (byte)(((v >> 5) & 63) * 255 / 63), (byte)((v & 31) * 255 / 31), a);

		void DecodeDxt(byte[] data, bool dxt5)
		{
			int bw = (width + 3) / 4, bh = (height + 3) / 4, size = dxt5 ? 16 : 8;
			var colors = new Color32[4];
			var alphas = new int[8];
			for (int by = 0; by < bh; by++)
				for (int bx = 0; bx < bw; bx++)
				{
					int o = (by * bw + bx) * size;
					ulong alphaBits = 0;
					if (dxt5)
					{
						alphas[0] = data[o]; alphas[1] = data[o + 1];
						for (int k = 2; k < 8; k++)
							alphas[k] = alphas[0] > alphas[1] ? ((8 - k) * alphas[0] + (k - 1) * alphas[1]) / 7
								: k < 6 ? ((6 - k) * alphas[0] + (k - 1) * alphas[1]) / 5 : k == 6 ? 0 : 255;
						for (int k = 7; k >= 2; k--) alphaBits = (alphaBits << 8) | data[o + k];
						o += 8;
					}
					int c0 = BitConverter.ToUInt16(data, o), c1 = BitConverter.ToUInt16(data, o + 2);
					colors[0] = Rgb565(c0, 255); colors[1] = Rgb565(c1, 255);
					if (c0 > c1 || dxt5)
					{
						colors[2] = Mix(colors[0], colors[1], 2, 1, 3);
						colors[3] = Mix(colors[0], colors[1], 1, 2, 3);
					}
					else
					{
						colors[2] = Mix(colors[0], colors[1], 1, 1, 2);
						colors[3] = new Color32(0, 0, 0, 0);
					}
					uint bits = BitConverter.ToUInt32(data, o + 4);
					for (int j = 0; j < 16; j++)
					{
						int x = bx * 4 + j % 4, y = by * 4 + j / 4;
						if (x >= width || y >= height) continue;
						var c = colors[(bits >> (2 * j)) & 3];
						if (dxt5) c.a = (byte)alphas[(int)(alphaBits >> (3 * j)) & 7];
						m_pixels[y * width + x] = c;
					}
				}
		}

		static Color32 Mix(Color32 a, Color32 b, int wa, int wb, int d)
			=> new Color32((byte)((a.r * wa + b.r * wb) / d), (byte)((a.g * wa + b.g * wb) / d), (byte)((a.b * wa + b.b * wb) / d), 255);
	}
}

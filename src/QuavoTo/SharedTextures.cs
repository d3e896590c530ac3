/*
 * Decodes textures from bytes fetched through ResourcesProvider. The format is detected in order:
 * KTX, DDS, BMP (the bytes 'B','M'), TGA, and then Unity's own image decoder for anything else.
 * The shared LRU cache can be limited by entry count, by an estimated memory size in bytes, or by
 * both. The estimate adds up per-texture sizes from the format and dimensions, with extra for
 * mipmaps.
 */
using UnityEngine;

using TELVOZO.Image.BMP;

namespace QuavoTo
{

	public class SharedTextures : SharedResources<Texture2D>
	{
		protected int m_limitCount = 0; // <= 0 for no limitation
		protected int m_memLimitCount = 0; // <= 0 for no limitation

		protected override bool ResourceLoad(string name, ref Texture2D tex)
		{
			var data = ResourcesProvider.LoadData(name);
			if (data == null)
				return false;

			if (KTXLoader.IsKTXTexture(data))
			{
				tex = KTXLoader.Load(data);
			}
			else if (DDSLoader.IsDDSTexture(data))
			{
				// -1 is passed as the second argument, the same value used for TGA.
				tex = DDSLoader.Load(data, -1);
			}
			else if (data.Length > 2 && data[0] == 'B' && data[1] == 'M')
			{
				// As desktop editor writes a certain unusual bmp, version check is required
				BMPLoader bmpLoader = new BMPLoader();
				bmpLoader.ForceAlphaReadWhenPossible = true;
				BMPImage img = bmpLoader.LoadBMP(data);
				if (img != null)
				{
					tex = img.ToTexture2D();
				}
			}
			else if (TGALoader.IsTGATexture(data))
			{
				tex = TGALoader.Load(data, -1);
			}
			else
			{
				// The 2x2 size is replaced by LoadImage; the second argument true marks the
				// texture non-readable, and a failed decode destroys it so nothing leaks.
				tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
				if (!tex.LoadImage(data, true))
				{
					Object.Destroy(tex);
					tex = null;
				}
			}

			if (tex == null)
				return false;

			// The texture takes its resource name.
			tex.name = name;

			return true;
		}

		// get or set limit count
		public int LimitCount
		{
			set { m_limitCount = value; UnloadLeastUsed(); }
			get { return m_limitCount; }
		}

		public int MemLimitCount
		{
			set { m_memLimitCount = value; UnloadLeastUsed(); }
			get { return m_memLimitCount; }
		}

		protected override bool IsCacheFull()
		{
			if (m_limitCount > 0 && m_lru.Count >= m_limitCount)
				return true;
			// The check runs before a new texture is added, so the total can exceed the memory
			// limit by one texture.
			if (m_memLimitCount > 0 && GetMemSize() >= m_memLimitCount)
				return true;
			return false;
		}

		private int GetMemSize()
		{
			int sum = 0;
			foreach (var tex in m_resources.Values)
			{
				// A failed load is cached as null and takes no memory.
				if (tex != null)
					sum += GetMemSize(tex);
			}
			return sum;
		}

		public static int GetMemSize(Texture2D tex)
		{
			int sz = GetMip0Size(tex);
			if (tex.mipmapCount > 1)
			{
				// Mipmapped textures count as about 1.41 times their top level; for example, 4096
				// becomes 5792.
				sz = (int)(sz * Mathf.Sqrt(2));
			}
			return sz;
		}

		private static int GetMip0Size(Texture2D tex)
		{
			// Formats the device cannot sample are estimated as uncompressed: 3 bytes per pixel
			// for the listed RGB formats and 4 for all others.
			if (!SystemInfo.SupportsTextureFormat(tex.format))
			{
				switch (tex.format)
				{
					case TextureFormat.RGB24:
					case TextureFormat.RGB565:
					case TextureFormat.DXT1:
					case TextureFormat.PVRTC_RGB4:
					case TextureFormat.ETC_RGB4:
					case TextureFormat.ETC2_RGB:
						return tex.width * tex.height * 3;
					default:
						return tex.width * tex.height * 4;
				}
			}

			switch (tex.format)
			{
				case TextureFormat.RGB24:
					// Rows are padded to a multiple of 4 bytes; width 5 gives 15 bytes, padded to
					// 16 per row.
					return ((((3 * tex.width) + 3) >> 2) << 2) * tex.height;
				case TextureFormat.RGBA32:
					return tex.width * tex.height * 4;
				case TextureFormat.RGB565:
				case TextureFormat.RGBA4444:
					return tex.width * tex.height * 2;
				case TextureFormat.DXT1:
					// DXT stores 4x4 blocks of 8 bytes, or 16 for DXT5; 256x256 gives 64*64*8 =
					// 32768, and sizes below 4 count as one block.
					return Mathf.Max(tex.width, 4) / 4 * Mathf.Max(tex.height, 4) / 4 * 8;
				case TextureFormat.DXT5:
					return Mathf.Max(tex.width, 4) / 4 * Mathf.Max(tex.height, 4) / 4 * 16;
				case TextureFormat.ETC_RGB4:
				case TextureFormat.ETC2_RGB:
					// (n + 3) >> 2 rounds up to whole 4-pixel blocks; 5x5 gives 2*2*8 = 32 bytes.
					return ((tex.width + 3) >> 2) * ((tex.height + 3) >> 2) * 8;
				case TextureFormat.ETC2_RGBA1:
				case TextureFormat.ETC2_RGBA8:
					return ((tex.width + 3) >> 2) * ((tex.height + 3) >> 2) * 16;
				case TextureFormat.PVRTC_RGB4:
				case TextureFormat.PVRTC_RGBA4:
					// PVRTC uses 4 bits per pixel with an 8x8 minimum, so an 8x8 texture gives
					// (256 + 7) / 8 = 32 bytes.
					return ((Mathf.Max(tex.width, 8) * Mathf.Max(tex.height, 8) * 4) + 7) / 8;
				default:
					return tex.width * tex.height * 4;
			}
		}
	}

}

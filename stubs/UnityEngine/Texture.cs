// Stand-in for the Unity engine: Texture2D keeping real RGBA pixels (PNG/JPG decoded by StbImageSharp), Sprite and AudioClip.
using System;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = wrapModeV = wrapModeW = value; } }
		public TextureWrapMode wrapModeU { get; set; }
		public TextureWrapMode wrapModeV { get; set; }
		public TextureWrapMode wrapModeW { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public virtual int mipmapCount => 1;
	}

	public partial class Texture2D : Texture
	{
		internal Color32[] m_pixels;

		public Texture2D(int width, int height)
		{
			Resize(width, height);
		}

		/// <summary>Pixels from the bottom row up, as Unity keeps them.</summary>
		internal void Resize(int w, int h)
		{
			width = w;
			height = h;
			m_pixels = new Color32[Math.Max(0, w * h)];
		}

		public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); t.Fill(new Color32(255, 255, 255, 255)); return t; } }
		void Fill(Color32 c) { for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = c; }

		/// <summary>Decodes PNG or JPG data into the texture; false when the data is no image.</summary>
		public bool LoadImage(byte[] data) => LoadImage(data, false);
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			ImageResult img;
			try
			{
				img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			Resize(img.Width, img.Height);
			for (int y = 0; y < img.Height; y++)
				for (int x = 0; x < img.Width; x++)
				{
					int s = ((img.Height - 1 - y) * img.Width + x) * 4;
					m_pixels[y * img.Width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
				}
			return true;
		}

		public Color GetPixel(int x, int y)
		{
			if (m_pixels.Length == 0) return Color.clear;
			x = Wrap(x, width, wrapModeU); y = Wrap(y, height, wrapModeV);
			return m_pixels[y * width + x];
		}
		static int Wrap(int v, int size, TextureWrapMode mode) => mode == TextureWrapMode.Repeat ? ((v % size) + size) % size : Mathf.Clamp(v, 0, size - 1);
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = c; }
		public void SetPixels32(Color32[] colors) => Array.Copy(colors, m_pixels, Math.Min(colors.Length, m_pixels.Length));
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}

	public enum SpriteMeshType { FullRect = 0, Tight = 1 }

	public partial class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }
		/// <summary>Local bounds in units, around the pivot.</summary>
		public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f),
			new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
			=> new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
	}

	public partial class AudioClip : Object
	{
		public float length => frequency > 0 ? (float)samples / frequency : 0f;
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
			=> new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };

		/// <summary>A clip whose length is read from a WAV header; other files keep the length of their byte count at 16-bit stereo 44.1 kHz.</summary>
		internal static AudioClip FromFile(string file)
		{
			var data = File.ReadAllBytes(file);
			var clip = new AudioClip { name = Path.GetFileNameWithoutExtension(file) };
			if (data.Length >= 44 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F')
			{
				clip.channels = BitConverter.ToInt16(data, 22);
				clip.frequency = BitConverter.ToInt32(data, 24);
				int bits = BitConverter.ToInt16(data, 34);
				clip.samples = (data.Length - 44) / Math.Max(1, clip.channels * bits / 8);
			}
			else
			{
				clip.channels = 2;
				clip.samples = data.Length / 4;
			}
			return clip;
		}
	}
}

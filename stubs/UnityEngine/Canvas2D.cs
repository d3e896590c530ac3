// Stand-in for the Unity engine: 2D rendering data holders (Camera, SpriteRenderer, TextMesh, RenderTexture, Graphics.Blit, ReadPixels); nothing is drawn.
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	/// <summary>An orthographic camera over the whole screen.</summary>
	public partial class Camera : Behaviour
	{
		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public float aspect => (float)Screen.width / Screen.height;

		/// <summary>Screen pixels to world: the view is 2 * orthographicSize high around the camera; z is the distance in front.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			var local = new Vector3((p.x / Screen.width * 2f - 1f) * orthographicSize * aspect, (p.y / Screen.height * 2f - 1f) * orthographicSize, p.z);
			return transform.position + transform.rotation * local;
		}
	}

	public partial class SpriteRenderer : Renderer
	{
		Sprite m_sprite;
		public SpriteRenderer() { sharedMaterial = new Material(Shader.Find("Sprites/Default")); }

		/// <summary>Setting a sprite sets the drawn size to the sprite's.</summary>
		public Sprite sprite { get => m_sprite; set { m_sprite = value; if (value != null) size = value.bounds.size; } }
		public Color color { get; set; } = Color.white;
		public Vector2 size { get; set; }

		/// <summary>World bounds of the sprite's corners.</summary>
		public override Bounds bounds
		{
			get
			{
				if (m_sprite == null)
					return base.bounds;
				var local = m_sprite.bounds;
				var b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				b.Encapsulate(transform.TransformPoint(local.max));
				b.Encapsulate(transform.TransformPoint(new Vector3(local.min.x, local.max.y, 0f)));
				b.Encapsulate(transform.TransformPoint(new Vector3(local.max.x, local.min.y, 0f)));
				return b;
			}
		}
	}

	/// <summary>Text drawn in the world; it is its own renderer here (Unity pairs it with a MeshRenderer).</summary>
	public partial class TextMesh : Renderer
	{
		public TextMesh() { sharedMaterial = new Material(Shader.Find("GUI/Text Shader")); }

		public string text { get; set; } = "";
		public int fontSize { get; set; }
		public Color color { get; set; } = Color.white;

		/// <summary>Lines fontSize/10 units high, characters half as wide, from the upper left corner.</summary>
		public override Bounds bounds
		{
			get
			{
				var lines = (text ?? "").Split('\n');
				float h = (fontSize > 0 ? fontSize : 13) * 0.1f;
				var size = Vector3.Scale(new Vector3(lines.Max(l => l.Length) * h * 0.5f, lines.Length * h, 0f), transform.lossyScale);
				return new Bounds(transform.position + new Vector3(size.x * 0.5f, -size.y * 0.5f, 0f), new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), 0f));
			}
		}
	}

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }
	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

	/// <summary>A render target holding its pixels (bottom row first).</summary>
	public partial class RenderTexture : Texture
	{
		internal Color32[] m_pixels;

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			m_pixels = new Color32[width * height];
		}

		public static RenderTexture active { get; set; }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
			=> new RenderTexture(width, height, depthBuffer);

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (active == temp)
				active = null;
		}
	}

	public static partial class Graphics
	{
		/// <summary>Copies the source into the target: target pixel centre uv * scale + offset samples the nearest source texel.</summary>
		public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
		{
			for (int y = 0; y < dest.height; y++)
				for (int x = 0; x < dest.width; x++)
				{
					float u = (x + 0.5f) / dest.width * scale.x + offset.x;
					float v = (y + 0.5f) / dest.height * scale.y + offset.y;
					dest.m_pixels[y * dest.width + x] = Sample(source, u, v);
				}
		}

		static Color32 Sample(Texture source, float u, float v)
		{
			if (source is Texture2D t)
				return t.GetPixel(Mathf.FloorToInt(u * t.width), Mathf.FloorToInt(v * t.height));
			if (source is RenderTexture r && r.m_pixels.Length > 0)
				return r.m_pixels[Mathf.Clamp(Mathf.FloorToInt(v * r.height), 0, r.height - 1) * r.width + Mathf.Clamp(Mathf.FloorToInt(u * r.width), 0, r.width - 1)];
			return new Color32(0, 0, 0, 0);
		}
	}

	public partial class Texture2D
	{
		/// <summary>Copies the rectangle of the active render target to (destX, destY) of this texture.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			var src = RenderTexture.active;
			if (src == null)
				return;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
				{
					int sx = (int)source.x + x, sy = (int)source.y + y;
					if (sx >= 0 && sy >= 0 && sx < src.width && sy < src.height)
						SetPixel(destX + x, destY + y, src.m_pixels[sy * src.width + sx]);
				}
		}
	}
}

// Stand-in for the Unity engine: data holders for rendering (Renderer, Material, Shader); nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		Material m_instance;
		public bool enabled { get; set; } = true;
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		/// <summary>This renderer's own copy of its first material, made on the first read (as Unity does).</summary>
		public Material material
		{
			get
			{
				if (m_materials.Length == 0 || ReferenceEquals(m_materials[0], null)) return null;
				if (!ReferenceEquals(m_materials[0], m_instance)) m_materials[0] = m_instance = new Material(m_materials[0]);
				return m_instance;
			}
			set => m_materials = new[] { value };
		}
		public Material sharedMaterial { get => m_materials.Length > 0 ? m_materials[0] : null; set => m_materials = new[] { value }; }
		public Material[] materials { get => m_materials; set => m_materials = value ?? new Material[0]; }
		public Material[] sharedMaterials { get => materials; set => materials = value; }
		/// <summary>World bounds; renderers that know their size give them.</summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public partial class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		/// <summary>Every shader name is known: the stand-in draws nothing.</summary>
		public static Shader Find(string name)
		{
			if (!s_shaders.TryGetValue(name, out var s))
				s_shaders[name] = s = new Shader { name = name };
			return s;
		}
		public static int PropertyToID(string name) => name.GetHashCode();
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, object> m_props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source.m_props) m_props[p.Key] = p.Value; }

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Vector2 mainTextureOffset { get => GetVector("_MainTex_ST_Offset"); set => SetVector("_MainTex_ST_Offset", value); }
		public Vector2 mainTextureScale { get => m_props.ContainsKey("_MainTex_ST_Scale") ? (Vector2)GetVector("_MainTex_ST_Scale") : Vector2.one; set => SetVector("_MainTex_ST_Scale", value); }

		T Get<T>(string name, T def) => m_props.TryGetValue(name, out var v) && v is T t ? t : def;
		public bool HasProperty(string name) => m_props.ContainsKey(name);
		public void SetColor(string name, Color value) => m_props[name] = value;
		public Color GetColor(string name) => Get(name, Color.white);
		public void SetVector(string name, Vector4 value) => m_props[name] = value;
		public Vector4 GetVector(string name) => Get(name, Vector4.zero);
		public void SetFloat(string name, float value) => m_props[name] = value;
		public float GetFloat(string name) => Get(name, 0f);
		public void SetInt(string name, int value) => m_props[name] = value;
		public int GetInt(string name) => Get(name, 0);
		public void SetTexture(string name, Texture value) => m_props[name] = value;
		public Texture GetTexture(string name) => Get<Texture>(name, null);
		public void SetVectorArray(string name, Vector4[] values) => m_props[name] = values;
		public void SetFloatArray(string name, float[] values) => m_props[name] = values;
		public void EnableKeyword(string keyword) => m_props["#" + keyword] = true;
		public void DisableKeyword(string keyword) => m_props.Remove("#" + keyword);
		public bool IsKeywordEnabled(string keyword) => m_props.ContainsKey("#" + keyword);
	}
}

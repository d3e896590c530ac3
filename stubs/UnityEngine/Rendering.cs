// Stand-in for the Unity engine: data holders for rendering (Renderer, Material, Shader); nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		Material m_instance;
		public bool enabled { get; set; } = true;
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
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, object> m_props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source.m_props) m_props[p.Key] = p.Value; }

		public Shader shader { get; set; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		T Get<T>(string name, T def) => m_props.TryGetValue(name, out var v) && v is T t ? t : def;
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
	}
}

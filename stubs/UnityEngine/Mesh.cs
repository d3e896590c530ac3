// Stand-in for the Unity engine: Mesh, MeshFilter and MeshRenderer as data holders (vertex streams and sub-mesh triangles); nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
	public partial class Mesh : Object
	{
		readonly List<int[]> m_triangles = new List<int[]>();

		public Rendering.IndexFormat indexFormat { get; set; }
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];

		public int subMeshCount
		{
			get => m_triangles.Count;
			set
			{
				while (m_triangles.Count < value) m_triangles.Add(new int[0]);
				if (m_triangles.Count > value) m_triangles.RemoveRange(value, m_triangles.Count - value);
			}
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh >= subMeshCount) subMeshCount = submesh + 1;
			m_triangles[submesh] = (int[])triangles.Clone();
		}
		public int[] GetTriangles(int submesh) => (int[])m_triangles[submesh].Clone();

		public void Clear()
		{
			vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0];
			colors = new Color[0]; tangents = new Vector4[0];
			m_triangles.Clear();
		}

		/// <summary>
		/// Does nothing in this stub; in Unity it sends the mesh data to the graphics card and,
		/// with markNoLongerReadable true, makes that data unreadable from script.
		/// </summary>
		public void UploadMeshData(bool markNoLongerReadable) { }
	}

	public partial class MeshFilter : Component
	{
		Mesh m_mesh;
		/// <summary>The filter's own mesh, made on first use.</summary>
		public Mesh mesh { get => m_mesh ?? (m_mesh = new Mesh { name = gameObject.name }); set => m_mesh = value; }
	}

	public partial class MeshRenderer : Renderer
	{
	}
}

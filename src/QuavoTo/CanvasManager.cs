/*
 * Keeps a scene of named objects on a loaded canvas and drives their per-frame animation. Load
 * reads a CanvasData, builds a Layer for each listed layer tied to a camera and scaled so canvas
 * pixels fill that camera's view, and sets up the shared texture cache. AddObject wraps a canvas
 * node in an Object whose tree of Groups creates one GameObject per layer through Node, all
 * parented under a shared CameraNode that applies pan and zoom per layer by an influence factor.
 * Adding an object or changing its variables only marks it; each Update applies pending removals,
 * then pending reloads, then steps every object's animation by the frame time in whole
 * milliseconds. Draw order comes from list position, turned into z offsets for layers, objects and
 * nested groups.
 */
using UnityEngine;
using DragonBones;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Transform = UnityEngine.Transform;
using AnimationState = DragonBones.AnimationState;

namespace QuavoTo
{
	public partial class CanvasManager : SingletonMonoBehaviour<CanvasManager>
	{
		/// <summary>
		/// Entry limit for the shared animation cache, which GetAnimation or Group.SetAnim creates
		/// on first use.
		/// </summary>
		private static readonly int AnimationsCacheCount = 16;
		/// <summary>
		/// Z distance between neighbouring objects; Object.UpdateZOrder divides this same amount
		/// among an object's nested groups so they stay inside its slot.
		/// </summary>
		private static readonly float m_objectZSpacing = 1.0f;
		/// <summary>
		/// Shared generator; the breath effect draws its random phases from it.
		/// </summary>
		internal static System.Random m_random = new System.Random();
		/// <summary>
		/// List order is draw order: UpdateDrawOrder gives entry i the z offset -i * spacing, and
		/// HitTest checks entries from last to first.
		/// </summary>
		private static List<Object> m_objects = new List<Object>();
		/// <summary>
		/// Names from RemoveObject wait here until ApplyDeletion; GetObject already treats them as
		/// gone.
		/// </summary>
		private static List<string> m_deleteObjects = new List<string>();
		/// <summary>
		/// Layers in creation order; a layer's index sets its z offset in UpdateDrawOrder.
		/// </summary>
		private static List<Layer> m_layers = new List<Layer>();
		/// <summary>
		/// Parent of every Object's root; its position and scale are the camera pan and zoom,
		/// applied to each layer weighted by that layer's influence.
		/// </summary>
		private static CameraNode m_camera = new CameraNode();
		/// <summary>
		/// Raised by Object.SetVar and Object.Init, and cleared by ApplyLoad before the per-object
		/// reloads run.
		/// </summary>
		internal static bool m_applyLoad = false;
		/// <summary>
		/// Screen size seen on the previous Update; a change makes every layer recompute its
		/// transform.
		/// </summary>
		private int m_prevScreenW;
		private int m_prevScreenH;

		/// <summary>
		/// Canvas description set by Load(CanvasData); Clear does not reset it.
		/// </summary>
		private static CanvasData m_canvas = null;
		/// <summary>
		/// Canvas size in canvas pixels; zero means no canvas is loaded, and Layer.UpdateTransform
		/// skips its work then.
		/// </summary>
		private static int m_width = 0;
		private static int m_height = 0;
		/// <summary>
		/// Created by the first Load and kept across Clear, which only empties it.
		/// </summary>
		private static SharedTextures m_textures = null;
		/// <summary>
		/// Created on first use with AnimationsCacheCount as its limit.
		/// </summary>
		private static SharedAnimations m_animations = null;

		[SerializeField] private Material SepiaMaterial;
		[SerializeField] private Material GrayScaleMaterial;
		[SerializeField] private Material SpriteDefaultMaterial;
		[SerializeField] private Material ColorOnlyMaterial;
		[SerializeField] private Material ScrollMaterial;
		[SerializeField] private Material DisplaceMaterial;
		[SerializeField] private Sprite IconMove;
		[SerializeField] private Sprite IconCorner;
		[SerializeField] private Sprite IconPin;

		public static CanvasData LoadedCanvas			{ get { return m_canvas; } }
		public static int Width							{ get { return m_width; } }
		public static int Height						{ get { return m_height; } }
		/// <summary>
		/// The camera node stores the negated position so the scene moves opposite to the camera:
		/// setting CameraPos to (10, 0) puts the node at (-10, 0).
		/// </summary>
		public static Vector2 CameraPos					{ get { return -m_camera.Pos; } set{ m_camera.Pos = -value; } }
		public static float CameraScale					{ get { return m_camera.Scale; } set{ m_camera.Scale = value; } }
		
		/// <summary>
		/// Resets to an empty scene. Objects are cleared before the layers are destroyed, and the
		/// camera node drops its per-layer GameObjects before pan and zoom are reset, so no
		/// transform is left under a destroyed root.
		/// </summary>
		public static void Clear()
		{
			ClearObjects();
			m_width = m_height = 0;

			foreach(var layer in m_layers)
				layer.Destroy();
			m_layers.Clear();
			m_camera.Clear();
			CameraPos = Vector2.zero;
			CameraScale = 1.0f;

			CanvasManager.Instance.transform.DestroyChildren();
			if(m_textures != null)
				m_textures.Clear();
		}

		/// <summary>
		/// Clears first, so a file that fails to parse leaves the manager empty and returns false;
		/// Load(canvas) then clears again before building.
		/// </summary>
		public static bool Load(string fileName)
		{
			Clear();
			CanvasData canvas = new CanvasData();
			if(!canvas.Load(fileName))
				return false;
			return Load(canvas);
		}

		/// <summary>
		/// Effect names matched by Object.SetEffect; any other name selects the default sprite
		/// material.
		/// </summary>
		public class EffectName
		{
			public const string NORMAL = "normal";
			public const string GREYSCALE = "greyscale";
			public const string SEPIA = "sepia";
		}
		
		/// <summary>
		/// Builds the layers and texture cache settings for a canvas; a canvas without a positive
		/// width and height is rejected after the scene has already been cleared.
		/// </summary>
		public static bool Load(CanvasData data)
		{
			Clear();
			if(data.Width <= 0 || data.Height <= 0)
				return false;
			m_canvas = data;
			m_width = m_canvas.Width;
			m_height = m_canvas.Height;

			m_camera.Name = "camera";
			// The outer loop walks camera types in enum order and the inner loop walks canvas
			// layers, so layers are grouped by camera type and keep canvas order within a type;
			// that order becomes draw order.
			string[] names = Enum.GetNames(typeof(CameraManager.CAMERA_TYPE));
			foreach(var n in names)
			{
				string ln = n.ToLower();
				foreach(var layer in m_canvas.Layers)
				{
					// The comparison is case-sensitive against the lowercased enum name, so a
					// layer's camera must be written in lowercase; a layer naming no known camera
					// type is never created.
					if(string.Compare(ln, layer.camera) != 0)
						continue;
					// Unnamed layers and repeated names are skipped, so only the first layer of a
					// given name counts.
					if(string.IsNullOrEmpty(layer.name) || GetLayer(layer.name) != null)
						continue;
					m_layers.Add(new Layer(layer.name, layer.camera));
					// Also creates the camera node's GameObject for this layer, so objects added
					// later have a parent there.
					m_camera.SetInfluence(layer.name, layer.influence);
				}
			}
			if(EditorInteractManager.IsInEditorMode())
			{
				// Appended after all canvas layers, so it gets the largest index and the last z
				// offset.
				m_layers.Add(new Layer("Editor", "editor"));
			}

			if(m_textures == null)
				m_textures = new SharedTextures();

			// Memory limits are written as a number followed by k, m or g and then b, in any case:
			// "64mb" becomes 64 * 1024 * 1024 = 67108864 bytes, and the count limit is then set to
			// -1. A value not ending in b, or whose number does not parse, leaves only the count
			// limit from tex_cache_count.
			if(m_canvas.HasAttribute("tex_cache_count") || m_canvas.HasAttribute("tex_cache_memory"))
			{
				m_textures.LimitCount = m_canvas.AttributeInt("tex_cache_count");
				string memory = m_canvas.Attribute("tex_cache_memory");
				if(!string.IsNullOrEmpty(memory))
				{
					memory = memory.ToLower();
					if(memory.Length > 1 && memory[memory.Length-1] == 'b')
					{
						char m = memory[memory.Length-2];
						int c;
						if(int.TryParse(memory.Substring(0, memory.Length-2), out c))
						{
							if(m == 'm')
								c *= 1024*1024;
							else if(m == 'k')
								c *= 1024;
							else if(m == 'g')
								c *= 1024*1024*1024;
							m_textures.MemLimitCount = c;
							m_textures.LimitCount = -1;
						}
					}
				}
			}
			else
			{
				// Without either attribute both limits are set to 0, replacing any values from a
				// previous canvas.
				m_textures.LimitCount = 0;
				m_textures.MemLimitCount = 0;
			}

			return true;
		}

		/// <summary>
		/// Clears each object's GameObjects and forgets both the live list and the pending
		/// removals.
		/// </summary>
		public static void ClearObjects()
		{
			foreach(var o in m_objects)
				o.Clear();
			m_objects.Clear();
			m_deleteObjects.Clear();
		}

		/// <summary>
		/// Returns true without rebuilding when an object of the same name already has this type;
		/// an object of another type is destroyed and replaced. Pending removals are applied first
		/// so that a new object reusing a removed name is not swept away by the RemoveAll in
		/// ApplyDeletion.
		/// </summary>
		public static bool AddObject(string name, string type)
		{
			if(string.IsNullOrEmpty(name))
				return false;
			ApplyDeletion();

			var obj = GetObject(name);
			if(obj != null)
			{
				if(obj.Type == type)
					return true;
				else
				{
					obj.Clear();
					m_objects.Remove(obj);
				}
			}
			
			// Fails here, after any old object was already removed, when no canvas is loaded; an
			// unknown type gives a null node and the overload returns false.
			if(m_canvas == null)
				return false;
			return AddObject(name, m_canvas.GetNode(type));
		}

		/// <summary>
		/// The new Object is appended at the end of the draw order. Init only marks it for loading,
		/// so its GameObjects appear at the next ApplyLoad.
		/// </summary>
		public static bool AddObject(string name, CanvasData.Node desc)
		{
			if(desc == null)
				return false;
			ApplyDeletion();

			m_objects.Add(new Object());
			m_objects[m_objects.Count-1].Init(name, desc);
			UpdateDrawOrder();
			return true;
		}

		/// <summary>
		/// With only back found, that object moves to index 0; with only front found, it moves to
		/// the end; with both, front is moved right after back unless it is already after it.
		/// Example: [A, F, C, B] with front F and back B removes F to give [A, C, B], then inserts
		/// at index 3, giving [A, C, B, F].
		/// </summary>
		public static void Reorder(string back, string front = null)
		{
			int b = GetIdx(back);
			int f = GetIdx(front);
			if(b < 0)
			{
				if(f < 0 || f == m_objects.Count-1)
					return;
				var o = m_objects[f];
				m_objects.RemoveAt(f);
				m_objects.Add(o);
			}
			else if(f < 0)
			{
				if(b <= 0)
					return;
				var o = m_objects[b];
				m_objects.RemoveAt(b);
				m_objects.Insert(0, o);
			}
			else
			{
				if(f >= b)
					return;
				var o = m_objects[f];
				m_objects.RemoveAt(f);
				m_objects.Insert(b, o);
			}
			UpdateDrawOrder();
		}

		/// <summary>
		/// Layer i is offset by -i * objectCount * spacing and object i by -i * spacing, so each
		/// layer's span holds every object. With 3 layers and 4 objects the layers sit at 0, -4 and
		/// -8 and the objects at 0, -1, -2 and -3.
		/// </summary>
		private static void UpdateDrawOrder()
		{
			for(int i = 0; i < m_layers.Count; i++)
				m_layers[i].ZOrder = -i * m_objects.Count * m_objectZSpacing;

			for(int i = 0; i < m_objects.Count; i++)
				m_objects[i].ZOrder = -i * m_objectZSpacing;
		}

		/// <summary>
		/// Canvas position and scale of an object or nested group, plus the camera influence of the
		/// layer it draws in.
		/// </summary>
		public class PosScale
		{
			public Vector2 Pos;
			public float Scale = 1.0f;
			public float Influence = 1.0f;
		}

		/// <summary>
		/// A name such as "hero.face" is split at the first dot into an object name and a child id
		/// resolved inside that object's group tree; a dot at index 0 is not split. Without a live
		/// object the canvas node of that name is used, and anything unknown gives position (0, 0)
		/// with scale and influence 1.
		/// </summary>
		public static PosScale GetObjectPosScale(string objectName)
		{
			int pos = objectName.IndexOf('.');
			string child = null;
			if(pos > 0)
			{
				child = objectName.Substring(pos+1);
				objectName = objectName.Substring(0, pos);
			}
			var o = GetObject(objectName);
			if(o != null)
				return o.GetPosScale(child);
			if(m_canvas == null)
				return new PosScale();
			var n = m_canvas.GetNode(objectName);
			if(n != null)
			{
				var ps = new PosScale();
				ps.Pos = n.GetPos();
				ps.Scale = n.scale;
				ps.Influence = m_camera.GetInfluence(n.layer);
				return ps;
			}
			return new PosScale();
		}

		/// <summary>
		/// The value is read during reload by groups whose name equals the variable name, so a
		/// change is seen at the next ApplyLoad.
		/// </summary>
		public static bool SetObjectVar(string objectName, string name, string value)
		{
			var o = GetObject(objectName);
			if(o == null)
				return false;
			o.SetVar(name, value);
			return true;
		}

		/// <summary>
		/// With no part only the object's root visibility changes; with a part every group of that
		/// name in the tree is shown or hidden.
		/// </summary>
		public static bool ShowObject(string name, bool show, string part = null)
		{
			var o = GetObject(name);
			if(o == null)
				return false;
			o.Show(show, part);
			return true;
		}

		/// <summary>
		/// Object.SetAnim stores the request and delays playing it while a reload is pending.
		/// </summary>
		public static bool SetAnim(string name, string anim, string part = null)
		{
			var o = GetObject(name);
			if(o == null)
				return false;
			o.SetAnim(anim, part);
			return true;
		}

		/// <summary>
		/// With no such object the callback still runs at once for a non-zero count, so a caller
		/// waiting on it can go on; count 0 loops and never finishes, so nothing is called.
		/// </summary>
		public static bool SetAnim(string name, string anim, int count, int layer = 0, Action OnFinish = null)
		{
			var o = GetObject(name);
			if(o == null)
			{
				if(OnFinish != null && count != 0)
					OnFinish();
				return false;
			}
			o.SetAnim(anim, count, layer, OnFinish);
			return true;
		}

		public static bool SetSpeak(string name, string voice, float scale)
		{
			var o = GetObject(name);
			if(o == null)
				return false;
			o.SetSpeak(voice, scale);
			return true;
		}

		/// <summary>
		/// Group.SetPos with one argument uses its default scale of 1, so this also resets the
		/// scale.
		/// </summary>
		public static bool SetPos(string name, Vector2 pos)
		{
			var o = GetObject(name);
			if(o == null)
				return false;
			o.SetPos(pos);
			return true;
		}

		/// <summary>
		/// Two-argument calls bind to the overload above, so this one is only picked when a scale
		/// is passed.
		/// </summary>
		public static bool SetPos(string name, Vector2 pos, float scale = 1.0f)
		{
			var o = GetObject(name);
			if(o == null)
				return false;
			o.SetPos(pos, scale);
			return true;
		}

		public static bool SetColor(string name, Color color)
		{
			var o = GetObject(name);
			if(o == null)
				return false;
			o.SetColor(color);
			return true;
		}

		/// <summary>
		/// The target can be "object.childId"; its position and scale are copied, while its
		/// influence is not used.
		/// </summary>
		public static bool SetPos(string name, string pos)
		{
			var o = GetObject(name);
			if(o == null)
				return false;
			PosScale ps = GetObjectPosScale(pos);
			o.SetPos(ps.Pos, ps.Scale);
			return true;
		}

		/// <summary>
		/// The callback still runs when the object is missing; a time under one millisecond jumps
		/// to the target at once.
		/// </summary>
		public static bool SetPos(string name, Vector2 pos, float scale, float time, Action OnFinish)
		{
			var o = GetObject(name);
			if(o == null)
			{
				if(OnFinish != null)
					OnFinish();
				return false;
			}
			o.SetPos(pos, scale, time, OnFinish);
			return true;
		}

		public static bool SetFlip(string name, bool flip)
		{
			var o = GetObject(name);
			if(o == null)
				return false;
			o.SetFlip(flip);
			return true;
		}

		public static bool SetEffect(string name, string effect)
		{
			var o = GetObject(name);
			if(o == null)
				return false;
			o.SetEffect(effect);
			return true;
		}

		/// <summary>
		/// GameObjects are destroyed now, while the entry stays in the list until ApplyDeletion;
		/// GetObject already returns null for this name meanwhile.
		/// </summary>
		public static bool RemoveObject(string name)
		{
			var o = GetObject(name);
			if(o == null)
				return false;
			o.Clear();
			m_deleteObjects.Add(name);
			return true;
		}

		public static Animation GetAnimation(string name)
		{
			if(m_animations == null)
			{
				m_animations = new SharedAnimations();
				m_animations.LimitCount = AnimationsCacheCount;
			}
			return m_animations.Load(name);
		}

		/// <summary>
		/// Object.FinishAnim runs Group.FinishAnim with root set, which stops speech and steps the
		/// root's delegate before finishing armature animations in the whole tree.
		/// </summary>
		public static void FinishAnimations()
		{
			foreach(var o in m_objects)
				o.FinishAnim();
		}
	
		/// <summary>
		/// The global flag only says some object changed; Object.ApplyLoad checks each object's own
		/// flag and returns early when it is clear.
		/// </summary>
		public static void ApplyLoad()
		{
			if(!m_applyLoad)
				return;
			m_applyLoad = false;
			foreach(var o in m_objects)
				o.ApplyLoad();
		}

		/// <summary>
		/// Per frame, layers are rescaled after a resolution change, removals are applied before
		/// reloads so removed objects are not rebuilt, and then objects advance. The frame time is
		/// truncated to whole milliseconds: 16.7 ms gives 16.
		/// </summary>
		void Update()
		{
			int w = ScreenUtil.width;
			int h = ScreenUtil.height;
			if(m_prevScreenW != w || m_prevScreenH != h)
			{
				foreach(var layer in m_layers)
					layer.UpdateTransform();
				m_prevScreenW = w;
				m_prevScreenH = h;
			}

			ApplyDeletion();
			ApplyLoad();
			int dt = (int)(Time.deltaTime * 1000);
			foreach(var o in m_objects)
				o.Update(dt);
		}

		/// <summary>
		/// Removes every entry whose name is pending, duplicates included, and renumbers the z
		/// offsets of the objects that remain.
		/// </summary>
		private static void ApplyDeletion()
		{
			if(m_deleteObjects.Count == 0)
				return;
			m_objects.RemoveAll(o => m_deleteObjects.Contains(o.Name));
			UpdateDrawOrder();
			m_deleteObjects.Clear();
		}

		/// <summary>
		/// Scales each layer root so the canvas height fills the camera's view and centres the
		/// canvas: orthographicSize 5 gives 10 world units, so a 1920x1080 canvas gets scale 10 /
		/// 1080 ≈ 0.00926 and its root sits at about (-8.89, -5).
		/// </summary>
		private static void OnResize()
		{
			if(m_height == 0)
				return;
			foreach(var layer in m_layers)
			{
				if(layer.camera == null)
					continue;
				float screen_size = layer.camera.orthographicSize * 2;
				float scale = screen_size / m_height;
				layer.root.localScale = new Vector3(scale, scale, 1.0f);
				layer.root.localPosition = new Vector2(m_width, m_height) * (-0.5f * scale);
			}
		}

		/// <summary>
		/// Returns the first object with this name, skipping names that wait for removal.
		/// </summary>
		private static Object GetObject(string name)
		{
			if(string.IsNullOrEmpty(name))
				return null;
			if(m_deleteObjects.Contains(name))
				return null;
			foreach(var o in m_objects)
			{
				if(o.Name == name)
					return o;
			}
			return null;
		}

		/// <summary>
		/// Index lookup used by Reorder; unlike GetObject it still finds objects waiting for
		/// removal.
		/// </summary>
		private static int GetIdx(string name)
		{
			if(string.IsNullOrEmpty(name))
				return -1;
			for(int i = 0; i < m_objects.Count; i++)
			{
				if(m_objects[i].Name == name)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Uses the first layer that has a camera and inverts that layer root's scale and centring
		/// offset; the camera node's pan and zoom are not included. With scale s, a world point w
		/// maps to (w + (Width, Height) * 0.5 * s) / s, so the world origin maps to the canvas
		/// centre. With no camera at all the input is returned unchanged.
		/// </summary>
		public static Vector2 ScreenToCanvas(Vector2 pos)
		{
			foreach(var layer in m_layers)
			{
				if(layer.camera == null)
					continue;
				Vector2 worldPos = layer.camera.ScreenToWorldPoint(pos);
				float screen_size = layer.camera.orthographicSize * 2;
				float scale = screen_size / CanvasManager.Height;
				return (worldPos - new Vector2(CanvasManager.Width, CanvasManager.Height) * (-0.5f * scale)) / scale;
			}
			return pos;
		}
		
		#region HitTest
		/// <summary>
		/// Returns null while the pointer is off screen. Layers and objects are searched from last
		/// to first, and the first object whose opaque pixel lies under the pointer wins; the pixel
		/// test is Group.HitTest.
		/// </summary>
		public static string HitTest()
		{
			var rect = new Rect(0, 0, Screen.width, Screen.height);
			if(!rect.Contains(Input.mousePosition))
				return null;
			for(int i = m_layers.Count-1; i >= 0; --i)
			{
				if(m_layers[i].camera == null)
					continue;
				var worldPos = m_layers[i].camera.ScreenToWorldPoint (Input.mousePosition);
				for(int j = m_objects.Count-1; j >= 0; --j)
				{
					if(m_objects[j].HitTest(m_layers[i].Name, worldPos))
						return m_objects[j].Name;
				}
			}
			return null;
		}

		/// <summary>
		/// Linear search by name; a null name returns null.
		/// </summary>
		private static Layer GetLayer(string name)
		{
			if(name != null)
				foreach(var layer in m_layers)
				{
					if(layer.Name == name)
						return layer;
				}
			return null;
		}
		
#endregion
	}
}

#region CanvasManager classes
namespace QuavoTo
{
	public partial class CanvasManager : SingletonMonoBehaviour<CanvasManager>
	{
		/// <summary>
		/// One logical transform mirrored into a GameObject per layer name. A node without a parent
		/// attaches its GameObjects to the layer roots; a node with a parent attaches under the
		/// parent's GameObject for the same layer, created on demand, so a group drawing into
		/// several layers gets parallel hierarchies.
		/// </summary>
		private class Node
		{
			public Dictionary<string,GameObject> layers = new Dictionary<string,GameObject>();
			private string name = "node";
			/// <summary>
			/// The z component holds draw order and is kept by the Pos setter, which only writes x
			/// and y.
			/// </summary>
			protected Vector3 m_pos = new Vector3(0, 0, 0);
			protected Vector3 m_rot = new Vector3(0, 0, 0);
			protected Vector3 m_scale = new Vector3(1, 1, 1);
			private bool m_flip = false;
			private bool m_visible = true;
			private Node m_parent;

			public Node(Node parent = null)
			{
				m_parent = parent;
			}

			public string Name
			{
				get{ return name; }
				set
				{
					name = value;
					foreach(var go in layers.Values)
						go.name = name;
				}
			}
			/// <summary>
			/// Each setter stores the value and pushes it to every layer copy at once.
			/// </summary>
			public Vector2 Pos { get{return m_pos; } set{ m_pos.x = value.x; m_pos.y = value.y; UpdatePos(); } }
			public float x { get{ return m_pos.x; } set { m_pos.x = value; UpdatePos(); } }
			public float y { get{ return m_pos.y; } set { m_pos.y = value; UpdatePos(); } }
			public float Rot { get{ return m_rot.z; } set { m_rot.z = value; foreach(var go in layers.Values) go.transform.localEulerAngles = m_rot; } }
			/// <summary>
			/// Only the y scale is stored; UpdateScale derives x from it and the flip flag.
			/// </summary>
			public float Scale { get{ return m_scale.y; } set { m_scale.y = value; UpdateScale(); } }
			public float ZOrder { get{ return m_pos.z; } set { m_pos.z = value; UpdatePos(); } }
			public bool Flip { get{ return m_flip; } set { m_flip = value; UpdateScale(); } }
			/// <summary>
			/// Deactivating the layer GameObjects also hides every nested group, since their
			/// GameObjects are children of these.
			/// </summary>
			public bool Visible { get{ return m_visible; } set { if(m_visible == value) return; m_visible = value; foreach(var go in layers.Values) go.gameObject.SetActive(value); } }

			protected virtual void UpdatePos()
			{
				foreach(var go in layers.Values)
					go.transform.localPosition = m_pos;
			}
			
			protected virtual void UpdateScale()
			{
				// Flipping mirrors by a negative x scale: Scale 2 with Flip gives (-2, 2, 1).
				m_scale.x = m_flip ? -m_scale.y : m_scale.y;
				m_scale.z = 1;
				foreach(var go in layers.Values)
					go.transform.localScale = m_scale;
			}

			/// <summary>
			/// Returns the GameObject for a layer, creating it and, through the parent, any missing
			/// ancestors. A new copy takes the current visibility, position, rotation and scale so
			/// late copies match earlier ones; null comes back when the layer does not exist or the
			/// parent cannot create its copy.
			/// </summary>
			public GameObject GetOrAdd(string layerName)
			{
				if(layerName == null)
					return null;
				GameObject obj;
				if(layers.TryGetValue(layerName, out obj))
					return obj;
				GameObject go = new GameObject(name);
				if(m_parent == null)
				{
					var layer = GetLayer(layerName);
					if(layer == null)
						return null;
					layer.root.AddChild(go);
				}
				else
				{
					var pgo = m_parent.GetOrAdd(layerName);
					if(pgo == null)
						return null;
					pgo.transform.AddChild(go);
				}
				go.SetActive(m_visible);
				go.transform.localPosition = m_pos;
				go.transform.localEulerAngles = m_rot;
				go.transform.localScale = m_scale;
				layers[layerName] = go;
				return go;
			}

			/// <summary>
			/// Lookup without creating; null or empty names and unknown layers give null.
			/// </summary>
			public GameObject Get(string name)
			{
				GameObject go;
				return string.IsNullOrEmpty(name) || !layers.TryGetValue(name, out go) ? null : go;
			}

			/// <summary>
			/// Destroying the layer copies also removes everything nested under them.
			/// </summary>
			public virtual void Clear()
			{
				foreach(var go in layers.Values)
					UnityEngine.Object.Destroy(go.transform.gameObject);
				layers.Clear();
			}
		}

		//------------------------------------------------------------ camera node
		private class CameraNode : Node
		{
			public CameraNode() : base()
			{}

			/// <summary>
			/// Creates the camera node's GameObject for the layer, records the factor, and rebuilds
			/// the child list from all layer copies; layers without a recorded factor use 1.
			/// </summary>
			public void SetInfluence(string layer, float f)
			{
				if(GetOrAdd(layer) == null)
					return;
				m_influences[layer] = f;
				m_children.Clear();
				foreach(var p in layers)
				{
					float k;
					if(!m_influences.TryGetValue(p.Key, out k))
						k = 1.0f;
					m_children.Add(new Child{t = p.Value.transform, k = k});
				}
			}

			/// <summary>
			/// Unknown, null or empty layer names count as full influence, 1.
			/// </summary>
			public float GetInfluence(string layer)
			{
				float f;
				return (!string.IsNullOrEmpty(layer) && m_influences.TryGetValue(layer, out f)) ? f : 1.0f;
			}

			/// <summary>
			/// Each layer copy moves by the camera offset times its influence while z stays
			/// unscaled: offset (-100, 0) with influence 0.5 gives (-50, 0), and influence 0 keeps
			/// a layer fixed.
			/// </summary>
			protected override void UpdatePos()
			{
				foreach(var c in m_children)
				{
					var pos = m_pos * c.k;
					pos.z = m_pos.z;
					c.t.localPosition = pos;
				}
			}
			
			/// <summary>
			/// Zoom is blended from 1 toward the camera scale by influence: scale 2 with influence
			/// 0.5 gives 1.5. Flip does not apply here, since x is always set equal to y.
			/// </summary>
			protected override void UpdateScale()
			{
				m_scale.x = m_scale.y;
				foreach(var c in m_children)
				{
					var scale = Vector3.Lerp(Scale1, m_scale, c.k);
					scale.z = 1;
					c.t.localScale = scale;
				}
			}

			/// <summary>
			/// Also drops the child list, whose transforms belong to the destroyed GameObjects.
			/// </summary>
			public override void Clear()
			{
				base.Clear();
				m_children.Clear();
			}

			private class Child
			{
				public Transform t;
				public float k = 1.0f;
			}

			private static Vector3 Scale1 = new Vector3(1, 1, 1);
			private List<Child> m_children = new List<Child>();
			private Dictionary<string, float> m_influences = new Dictionary<string, float>();
		}
		
		//------------------------------------------------------------ group
		private class Group
		{
			/// <summary>
			/// Lip-sync state: time in milliseconds since speech started, volume samples at fps per
			/// second, and the two armature states whose weights are blended from them.
			/// </summary>
			private class SpeechData
			{
				public int fps, time;
				public float[] volumes;
				public AnimationState speakMin, speakMax;
			}

			/// <summary>
			/// Transform node of this group; the per-layer GameObjects of nested groups sit under
			/// its copies.
			/// </summary>
			protected Node m_root;
			/// <summary>
			/// Canvas description; an include node replaces it with the node it refers to.
			/// </summary>
			protected CanvasData.Node m_desc;
			/// <summary>
			/// Stays null until children are first loaded; variants rebuild it on every full load.
			/// </summary>
			public List<Group> children;
			public UnityArmatureComponent m_dragonBones;
			/// <summary>
			/// Only one delegate exists, so a later scroll, breath, sequence, camera alpha, curve
			/// animation or tween replaces the earlier one.
			/// </summary>
			private Action<int> m_animation = null; // update function -- if non-null then every frame calls this function to update animation
			/// <summary>
			/// Called from the armature's completion event for layer 0; SetAnim only keeps it for a
			/// positive play count.
			/// </summary>
			private Action m_animationFinishDelegate = null;
			private bool m_loaded = false;
			/// <summary>
			/// Value of the owner variable named like this group at the last full load; an
			/// unchanged value lets a reload skip rebuilding.
			/// </summary>
			private string m_value = null;
			private SpeechData m_speechData = null;

			public Group(CanvasData.Node desc, Node parent = null)
			{
				m_desc = desc;
				m_root = new Node(parent);
			}

			public string Name			{ get { return m_desc.name; } }
			public string ID			{ get { return m_desc.id; } }
			public string Layer			{ get { return m_desc.layer; } }
			public float ZOrder 		{ get { return m_root.ZOrder; } set { m_root.ZOrder = value; } }
			
			/// <summary>
			/// Resolves the layer: the passed name, else a layer named like the node's type, else
			/// the last layer; a layer set on the node always overrides these. Visibility passes
			/// down combined with the node's own flag. A loaded group whose variable is unchanged
			/// only reloads its children, except breath, which always takes the full path. Cases
			/// that return skip the LoadChildren call at the end; cases that break fall through to
			/// it.
			/// </summary>
			public bool Load(CanvasManager.Object owner, bool visible, string layerName)
			{
				if(m_desc == null)
					return false;

				if(string.IsNullOrEmpty(layerName))
				{
					if(m_desc.type != null)
					{
						foreach(var layer in m_layers)
						{
							if(m_desc.type == layer.Name)
							{
								layerName = m_desc.type;
								break;
							}
						}
					}
					if(string.IsNullOrEmpty(layerName) && m_layers.Count >= 1)
						layerName = m_layers[m_layers.Count-1].Name;
				}
				string layerNameFromDesc = m_desc.layer;
				if(!string.IsNullOrEmpty(layerNameFromDesc))
					layerName = layerNameFromDesc;
				string value = owner.GetVar(Name);
				if(m_loaded && string.Equals(value, m_value) && m_desc.kind != "breath")
				{
					if(children != null)
						foreach(var child in children)
							child.Load(owner, visible && m_root.Visible, layerName);
					return true;
				}
				m_value = value;
				m_loaded = true;

				if(visible)
					visible = m_desc.visible;
				// Layer copies are named after the node kind; Object.Init sets its own root name
				// afterwards.
				m_root.Name = m_desc.kind;
				m_root.Pos = m_desc.GetPos();
				m_root.Scale = m_desc.scale;
				m_root.Visible = visible;
				switch(m_desc.kind)
				{
					// Children are loaded first so their sprite renderers exist before the scroll
					// material goes on them.
					case "scroll":
						LoadChildren(owner, visible, layerName);
						if(children != null)
						{
							CanvasData.Scroll scroll = (CanvasData.Scroll)m_desc;
							foreach(var child in children)
								child.SetScrollAnim(scroll.speedx, scroll.speedy, scroll.perspx, scroll.perspy, scroll.scalex, scroll.scaley);
						}
						return true;
					case "breath":
						LoadChildren(owner, visible, layerName);
						ApplyBreathAnim();
						return true;
					// Each child plays the curve animation at the node's path, not an armature
					// animation.
					case "animation":
						LoadChildren(owner, visible, layerName);
						if(children != null)
						{
							foreach(var child in children)
								child.SetAnim(((CanvasData.Animation)m_desc).path, (Action)null);
						}
						return true;
					// An empty path gives a white texture. The sprite uses 1 pixel per unit, so
					// its size equals the texture size and the scale stretches it to w by h: a
					// 256x128 texture with w 512 and h 128 gets scale (2, 1).
					case "image":
					{
						GameObject go = m_root.GetOrAdd(layerName);
						if(go == null)
							break;
						CanvasData.Image im = (CanvasData.Image)m_desc;
						Texture2D tex = string.IsNullOrEmpty(im.path) ? Texture2D.whiteTexture : m_textures.Load(im.path);
						if(tex == null)
							break;
						GameObject ch = new GameObject(im.path);
						SpriteRenderer sr = ch.AddComponent<SpriteRenderer>();
						sr.enabled = visible;
						sr.name = m_desc.id;
						tex.wrapMode = TextureWrapMode.Clamp;
						sr.sprite = Sprite.Create(tex, new Rect(0,0, tex.width, tex.height), im.GetPivot(), 1.0f, 1, SpriteMeshType.FullRect);
						sr.color = im.GetColor();
						go.transform.AddChild(ch);
						ch.transform.localScale = new Vector3(im.w / sr.size.x, im.h / sr.size.y, 1);
						break;
					}
					// The variable value, if set, replaces the node's text. Existing text meshes
					// in every layer copy are updated in place; a new mesh is created only when
					// none exists and the text is not empty.
					case "text":
					{
						CanvasData.Text td = (CanvasData.Text)m_desc;
						string text = (m_value != null) ? m_value : td.text;
						if(td.size <= 0)
							break;
						
						bool updated = false;
						foreach(var go in m_root.layers.Values)
						{
							foreach(Transform ch in go.transform)
							{
								TextMesh mesh = ch.gameObject.GetComponent<TextMesh>();
								if(mesh != null)
								{
									mesh.text = text;
									updated = true;
								}
							}
						}
						if(updated)
							break;

						if(string.IsNullOrEmpty(text))
							break;
						
						GameObject go2 = m_root.GetOrAdd(layerName);
						if(go2 == null)
							break;
						
						GameObject ch2 = new GameObject("Text");
						TextMesh mesh2 = ch2.AddComponent<TextMesh>();
						ch2.SetActive(visible);
						mesh2.text = text;
						mesh2.fontSize = td.size;
						mesh2.color = td.GetColor();
						go2.transform.AddChild(ch2);
						
						// The sort coordinate of the characters is determined by the upper left vertex
						// Adjust to center
						var layerData = GetLayer(layerName);
						var scale = layerData.root.localScale;
						// Half the inverse of the layer root's scale: a layer scaled by 0.01 gives
						// the text a scale of 50 on each axis.
						ch2.transform.localScale = new Vector3(0.5f / scale.x, 0.5f / scale.y, 1);
						ch2.transform.localPosition = new Vector2(0, ch2.GetComponent<Renderer>().bounds.size.y / (scale.y * CanvasManager.CameraScale));
						mesh2.name = m_desc.id;
						break;
					}
					// The path must contain "_ske.json"; the atlas description is found by
					// swapping that suffix, so "chars/hero_ske.json" reads "chars/hero_tex.json".
					// The data is registered under the full path, the atlas image comes from the
					// shared texture cache, and an atlas width or height below 2 is taken from the
					// loaded texture.
					case "dragonbones":
					{
						var db = (CanvasData.DragonBones)m_desc;
						if(string.IsNullOrEmpty(db.path))
							break;
						GameObject go = m_root.GetOrAdd(layerName);
						if(go == null)
							break;

						// load dragonbones
						int pos_json = db.path.LastIndexOf("_ske.json");
						if(pos_json < 0)
							break;

						string dragonBonesName = db.path;

						string ske = ResourcesProvider.LoadText(db.path);
						if(ske == null)
							break;
						var dbdata = (Dictionary<string, object>)MiniJSON.Json.Deserialize(ske);
						
						string texUrl = db.path.Substring(0, pos_json) + "_tex";
						
						string tex = ResourcesProvider.LoadText(texUrl + ".json");
						if(tex == null)
							break;
						var texdata = (Dictionary<string, object>)MiniJSON.Json.Deserialize(tex);
						var data = UnityFactory.factory.ParseDragonBonesData(dbdata, dragonBonesName);
						if(data == null)
							break;
						UnityFactory.factory.AddDragonBonesData(data, dragonBonesName);
						
						var atlasData = UnityFactory.factory.ParseTextureAtlasData(texdata, null, dragonBonesName) as UnityTextureAtlasData;
						atlasData.imagePath = UnityFactoryHelper.GetTextureAtlasImagePath(texUrl, atlasData.imagePath);
						var atlatex = m_textures.Load(atlasData.imagePath + ".png");
						var mat = UnityFactoryHelper.GenerateMaterial("UI/Default", atlatex.name + "_UI_Mat", atlatex);
						if(atlasData.width < 2)
							atlasData.width = (uint)atlatex.width;
						if(atlasData.height < 2)
							atlasData.height = (uint)atlatex.height;
						
						atlasData._disposeEnabled = false; // remove Dispose Atlas Texture
						atlasData.texture = mat; // apply material replace shader
						m_dragonBones = UnityFactory.factory.BuildArmatureComponent(db.armature, dragonBonesName);
						if(m_dragonBones == null)
							break;
						ApplyDragonbonesTags(db.slotTags);
						
						// play animation
						ListenerDelegate<EventObject> animation = (string type, EventObject eventObject) =>    {
							if(eventObject == null || eventObject.animationState == null)
								return;
							if(eventObject.animationState.layer == 0)
								OnAnimFinish();
						};
						m_dragonBones.AddEventListener(EventObject.COMPLETE, animation);
						if(!string.IsNullOrEmpty(db.animation))
							m_dragonBones.animation.Play(db.animation, 0);
						
						m_dragonBones.name = m_desc.name;
						go.transform.AddChild(m_dragonBones.transform.gameObject);
						UnityFactory.factory.Clear(false);
						break;
					}
					// Applies tags to armatures in the owner's tree, either to groups of the
					// target name or to all. Groups that have not loaded yet are not reached on a
					// first load, since LoadChildren adds siblings one at a time.
					case "dragonbonestags":
						var tagDesc = (CanvasData.DragonBonesTags)m_desc;
						if(!string.IsNullOrEmpty(tagDesc.target))
							owner.ForEach(n => {
								if(n.Name == tagDesc.target)
									n.ApplyDragonbonesTags(tagDesc.tags);
							});
						else
							owner.ForEach(n => n.ApplyDragonbonesTags(tagDesc.tags));
						break;
					// The node is swapped for the canvas node of this id and loaded again from
					// scratch; the include node itself is not used after this.
					case "include":
						m_desc = m_canvas.GetNode(m_desc.id);
						m_loaded = false;
						return Load(owner, visible, layerName);
					// Clear destroys the current choice and resets the loaded flag, so it is
					// raised again afterwards. Each child whose name equals the variable value, or
					// the default when no value is set, is loaded; no match or an empty value
					// leaves nothing shown.
					case "variants":
						Clear();
						m_loaded = true;
						if(m_value == null)
							m_value = ((CanvasData.Variants)m_desc).@default; // if not set, use default variant
						if(m_value == null || m_value.Length == 0)
							return true;
						if(m_desc.children != null)
							foreach(var desc in m_desc.children)
							{
								if(string.Compare(desc.name, m_value) != 0)
									continue;
								Group obj = new Group(desc, m_root);
								if(obj.Load(owner, visible, layerName))
								{
									if(children == null)
										children = new List<Group>();
									children.Add(obj);
								}
							}
						return true;
					// Alpha follows camera zoom: with scale 1 to 2 and alpha 0 to 1, a camera
					// scale of 1.5 gives p 0.5 and alpha 0.5. Mathf.Lerp clamps p to 0..1, and a
					// range where scaleTo is not above scaleFrom installs nothing.
					case "cameraalpha":
					{
						var ca = (CanvasData.CameraAlpha)m_desc;
						if(ca.scaleTo <= ca.scaleFrom)
							break;
						m_animation = (int dt) => {
							float p = (CanvasManager.CameraScale - ca.scaleFrom) / (ca.scaleTo - ca.scaleFrom);
							float alpha = Mathf.Lerp(ca.scaleAlphaFrom, ca.scaleAlphaTo, p);
							ForEach(c => {
								foreach(var go in c.m_root.layers.Values)
								{
									foreach(Transform t in go.transform)
									{
										var r = t.gameObject.GetComponent<SpriteRenderer>();
										if(r != null)
										{
											var color = r.color;
											color.a = alpha;
											r.color = color;
										}
									}
								}
							});
						};
						break;
					}
					// Times are seconds separated by ";", parsed with the invariant culture and
					// kept in milliseconds; a zero or unparsable entry becomes 1 ms. "0.5;1;0.25"
					// gives 500, 1000 and 250. Child i is shown during frame i, and at least two
					// times and one child are needed to animate.
					case "sequence":
					{
						var seq = (CanvasData.Sequence)m_desc;
						int time = 0;
						
						if(string.IsNullOrEmpty(seq.times))
							return true;

						var ts = seq.times.Split(';');
						if(ts.Length == 0)
							return true;

						int[] times = new int[ts.Length];
						for(int i = 0; i < times.Length; i++)
						{
							float t;
							if(!float.TryParse(ts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out t))
								t = 0;
							times[i] = (int)(t * 1000);
							if(times[i] == 0)
								times[i] = 1;
						}

						LoadChildren(owner, visible, layerName);
						if(children == null || children.Count == 0 || times.Length <= 1)
							return true;

						for(int i = 0; i < children.Count; i++)
							children[i].Show(i==0, null);
						
						int frame = 0;
						bool loop = seq.loop;
						m_animation = (int dt) => {
							time += dt;
							// Frame i lasts times[i] ms; on advancing, the overshoot is kept by
							// taking time modulo the finished frame's length, so reaching 520 ms
							// in a 500 ms frame leaves 20 ms.
							if(time < times[frame])
								return;
							++frame;
							if(frame >= times.Length)
							{
								// Without looping, the delegate removes itself after the last
								// frame's time and the last child stays shown; frames beyond the
								// child count show no child.
								if(loop)
									frame %= times.Length;
								else
								{
									m_animation = null;
									return;
								}
							}
							for(int i = 0; i < children.Count; i++)
								children[i].Show(i == frame, null);
							time %= times[(frame + times.Length - 1) % times.Length];
						};
						return true;
					}
				}
				LoadChildren(owner, visible, layerName);
				return true;
			}

			/// <summary>
			/// On the first load children are created, and those whose Load fails are left out;
			/// later loads reload the existing children.
			/// </summary>
			private void LoadChildren(CanvasManager.Object owner, bool visible, string layerName)
			{
				if(m_desc.children == null || m_desc.children.Count == 0)
					return;
				if(children == null)
				{
					children = new List<Group>();
					foreach(var desc in m_desc.children)
					{
						Group go = new Group(desc, m_root);
						if(go.Load(owner, visible, layerName))
							children.Add(go);
					}
				}
				else
				{
					foreach(var child in children)
						child.Load(owner, visible, layerName);
				}
			}

			/// <summary>
			/// Sets up a displacement effect over all images in the breath node. The largest image,
			/// in canvas coordinates, becomes the base rectangle that the height map covers; every
			/// sprite renderer in the tree switches to the displacement material with its rectangle
			/// mapped into that base. Each frame four sine waves, one per colour channel, move the
			/// offsets with a random phase of 0 to 9999 ms each.
			/// </summary>
			private void ApplyBreathAnim()
			{
				var breath = (CanvasData.Breath)m_desc;
				int animTime = 0;
				int tr = m_random.Next() % 10000;
				int tg = m_random.Next() % 10000;
				int tb = m_random.Next() % 10000;
				int ta = m_random.Next() % 10000;
				List<Tuple<Material, Tuple<Vector4, Vector4>>> materials = new List<Tuple<Material, Tuple<Vector4, Vector4>>>();
				var tex = m_textures.Load(breath.heightmap);
				Vector2 basePos = new Vector2();
				Vector2 baseSize = new Vector2();
				var transforms = new Dictionary<CanvasData.Node, Tuple<Vector2,Vector2>>();
				breath.ForEach((n, p, s) => {
					if(n.kind != "image")
						return;
					const float delta = 0.01f;
					var im = (CanvasData.Image)n;
					var size = new Vector2(im.w, im.h) * s;
					var pivot = im.GetPivot();
					pivot.x = pivot.x * size.x;
					pivot.y = pivot.y * size.y;
					var pos = p + im.GetPos() * s - pivot;
					transforms[n] = new Tuple<Vector2, Vector2>(pos, size);
					// Within 0.01, a candidate must be at least as large as the base on both axes
					// and larger on at least one: over a 100x100 base, 100x200 wins and 200x50
					// does not.
					if(size.x > baseSize.x - delta && size.y > baseSize.y - delta)
					{
						if(size.x > baseSize.x + delta || size.y > baseSize.y + delta)
						{
							baseSize = size;
							basePos = pos;
						}
					}
				});
				ForEach(ch => { 
					foreach(var go in ch.m_root.layers.Values)
					{
						foreach(Transform t in go.transform)
						{
							var r = t.gameObject.GetComponent<SpriteRenderer>();
							if(r == null || r.sprite == null)
								continue;
							if(r.material == null || r.sprite.texture == null)
								continue;
							// Reading r.material after the assignment gives that renderer its own
							// material copy, so each sprite keeps its own weights and rectangle.
							r.material = CanvasManager.Instance.DisplaceMaterial;
							var image = r.sprite.texture;
							// Weights are given in pixels and divided by the texture size to
							// become texture coordinates.
							var wH = new Vector4(breath.weightRX / image.width, breath.weightRY / image.height, breath.weightGX / image.width, breath.weightGY / image.height);
							var wL = new Vector4(breath.weightBX / image.width, breath.weightBY / image.height, breath.weightAX / image.width, breath.weightAY / image.height);
							materials.Add(new Tuple<Material,Tuple<Vector4, Vector4>>(r.material, new Tuple<Vector4, Vector4>(wH, wL)));
							r.material.SetTexture("_HeightTex", tex);
							Tuple<Vector2,Vector2> t_r;
							if(transforms.TryGetValue(ch.m_desc, out t_r))
							{
								// Rectangle relative to the base: a base at (0, 0) sized 200x100
								// with an image at (50, 25) sized 100x50 gives (0.25, 0.25, 0.5,
								// 0.5).
								var htc = t_r.Item1 - basePos;
								htc.x = htc.x / baseSize.x;
								htc.y = htc.y / baseSize.y;
								r.material.SetVector("_HTCTransform", new Vector4(htc.x, htc.y, t_r.Item2.x / baseSize.x, t_r.Item2.y / baseSize.y));
							}
						}
					}
				});
				if(materials.Count == 0)
					return;
				m_animation = (int dt) => {
					animTime += dt;
					// Phase advances 0.002 radians per millisecond times speed, so speed 1 repeats
					// about every 3142 ms.
					float sinR = Mathf.Sin((animTime + tr) * 0.002f * breath.speedR);
					float sinG = Mathf.Sin((animTime + tg) * 0.002f * breath.speedG);
					float sinB = Mathf.Sin((animTime + tb) * 0.002f * breath.speedB);
					float sinA = Mathf.Sin((animTime + ta) * 0.002f * breath.speedA);
					foreach(var m in materials)
					{
						m.Item1.SetVector("_OffsetRG", new Vector4(m.Item2.Item1.x * sinR, m.Item2.Item1.y * sinR, m.Item2.Item1.z * sinG, m.Item2.Item1.w * sinG));
						m.Item1.SetVector("_OffsetBA", new Vector4(m.Item2.Item2.x * sinB, m.Item2.Item2.y * sinB, m.Item2.Item2.z * sinA, m.Item2.Item2.w * sinA));
					}
				};
			}

			/// <summary>
			/// Puts the scroll material on this group's sprite renderers and animates a texture
			/// offset. For perspective, a positive perspx of 0.2 with perspy 0 gives (1, 1.2, 1,
			/// 1), while -0.2 moves the 1.2 to the last component. Speeds are per second and are
			/// divided by 1000 for millisecond steps.
			/// </summary>
			private void SetScrollAnim(float speedx, float speedy, float perspx, float perspy, float scalex, float scaley)
			{
				Material mat = null;
				foreach(var go in m_root.layers.Values)
				{
					foreach(Transform t in go.transform)
					{
						var r = t.gameObject.GetComponent<SpriteRenderer>();
						if(r != null)
						{
							r.material = CanvasManager.Instance.ScrollMaterial;
							mat = r.material;
						}
					}
				}
				if(mat == null)
					return;
				
				speedx /= 1000;
				speedy /= 1000;
				int t_all = 0;
				Vector2 offset = new Vector2();
				Vector4 persp = new Vector4(perspy < 0 ? 1 : 1 + perspy, perspx < 0 ? 1 : 1 + perspx, perspy > 0 ? 1 : 1 - perspy, perspx > 0 ? 1 : 1 - perspx);
				mat.SetVector("_Perspective", persp);
				mat.SetVector("_Scale", new Vector2(1 / scalex, 1 / scaley));
				m_animation = (int dt) => {
					t_all += dt;
					offset.x += dt * speedx;
					offset.y += dt * speedy;
					// Dropping the integer part keeps the offset within -1..1 with its sign: 1.3
					// becomes 0.3 and -1.3 becomes -0.3.
					offset.x -= (int)offset.x;
					offset.y -= (int)offset.y;
					mat.SetVector("_Offset", offset);
				};
				return;
			}
			
			/// <summary>
			/// Tries armature animations of this name anywhere in the subtree first. A negative
			/// count jumps to the end and calls the callback once; a positive count keeps it for
			/// the completion event. If no armature has the animation, layer 0 falls back to a
			/// curve animation of that name, which receives the callback whatever the count.
			/// </summary>
			public void SetAnim(string animName, int count, int layer, Action OnFinish = null)
			{
				if(!string.IsNullOrEmpty(animName))
				{
					bool applied = false;
					ForEach(a => {
						if(a.m_dragonBones == null)
							return;
						if(a.m_dragonBones.animation.HasAnimation(animName))
							applied = true;
						else
							return;

						if(layer == 0)
						{
							// The finish callback is kept only for a finite play count. With count
							// 0 the animation loops and never completes, and a negative count
							// jumps straight to the end and finishes at once, below.
							if(count > 0)
								a.m_animationFinishDelegate = OnFinish;
							else
								a.m_animationFinishDelegate = null;
						}
						

						if(count < 0)
							a.m_dragonBones.animation.GotoAndStopByProgress(animName, 1.0f);
						else
							a.PlayDragonBonesAnim(animName, count, layer);
					});
					if(applied)
					{
						if(count < 0 && layer == 0 && OnFinish != null)
							OnFinish();
						return;
					}
				}
				if(layer == 0)
				{
					m_animationFinishDelegate = null;
					SetAnim(animName, OnFinish);
				}
			}

			/// <summary>
			/// Called on the root only, it stops speech and steps that group's own delegate once
			/// with a 9000 ms delta; nested groups only get their armatures moved forward. Each
			/// armature advances by the largest remaining time among its states with a finite play
			/// count, so those states reach their end.
			/// </summary>
			public void FinishAnim(bool root = true)
			{
				if(root)
				{
					SetSpeak(null, 1);
					if(m_animation != null)
						m_animation(9000);
				}
				if(children != null)
					foreach(var child in children)
						child.FinishAnim(false);

				if(m_dragonBones == null)
					return;
				float maxEndTime = 0;
				foreach(var state in m_dragonBones.animation.GetStates())
				{
					if(state.playTimes < 1)
						continue;
					float et = state.totalTime - state.currentTime;
					if(et > maxEndTime)
						maxEndTime = et;
				}
				if(maxEndTime > 0)
					m_dragonBones.armature.AdvanceTime(maxEndTime);
			}
	
			/// <summary>
			/// The sample index is time * fps / 1000, blended toward the next sample by the
			/// fraction in between: fps 30 at 110 ms gives index 3 and blend 0.3. The two speech
			/// states get weights 1 - volume and volume, and speech stops once the samples run out.
			/// </summary>
			public void UpdateSpeak(int dt)
			{
				if(m_speechData == null)
					return;
				m_speechData.time += dt;
				int i = m_speechData.time * m_speechData.fps / 1000;
				if(i >= m_speechData.volumes.Length)
				{
					SetSpeak(null, 1);
					return;
				}
				float volume = m_speechData.volumes[i];
				if(i + 1 < m_speechData.volumes.Length)
				{
					var d = m_speechData.time * m_speechData.fps % 1000 * 0.001f; // delta from current frame to next frame
					volume = Mathf.Lerp(volume, m_speechData.volumes[i+1], d);
				}
				m_speechData.speakMin.weight = 1 - volume;
				m_speechData.speakMax.weight = volume;
			}

			/// <summary>
			/// Tags are comma separated; "prefix:value" starts a set for that slot prefix, and a
			/// plain tag joins the current set, which is "tag" until a prefix is seen.
			/// "hat:red,blue,glasses:" gives hat = [red, blue] and glasses = []. Each slot whose
			/// name starts with a set's prefix is hidden, then shows the first display in the first
			/// skin whose name contains any of the set's tags; an empty set leaves it hidden.
			/// </summary>
			public void ApplyDragonbonesTags(string tags) {
				if(m_dragonBones == null || string.IsNullOrEmpty(tags))
					return;
				var movieclip = "tag";
				Dictionary<string, List<string>> sets = new Dictionary<string, List<string>>();
				foreach(var tag in tags.Split(','))
				{
					if(tag.Length < 1)
						continue;
					int symbol = tag.IndexOf(':');
					if(symbol < 0)
					{
						if(!sets.ContainsKey(movieclip))
							sets.Add(movieclip, new List<string>());
						sets[movieclip].Add(tag);
					}
					else
					{
						if(symbol == 0)
							continue;
						// movieclip:a1,b2,c3,d4
						// a1_
						// b2_
						movieclip = tag.Substring(0, symbol);
						string value = tag.Substring(symbol+1);
						if(!sets.ContainsKey(movieclip))
							sets.Add(movieclip, new List<string>());
						if(!string.IsNullOrEmpty(value))
							sets[movieclip].Add(value);
					}
				}
				
				SkinData skin = null;
				// Only the first skin that the armature's skin dictionary enumerates is used.
				foreach(var pair in m_dragonBones.armature.armatureData.skins)
				{
					skin = pair.Value;
					break;
				}
				if(skin == null)
					return;

				// set slot DisplayIndex
				var slots = m_dragonBones.armature.GetSlots();
				foreach(var slot in slots)
				{
					foreach(var pair in sets)
					{
						// When several prefixes match one slot, the set enumerated last decides
						// its display.
						if(!slot.name.StartsWith(pair.Key))
							continue;
						slot.displayIndex = -1;
						if(pair.Value == null || pair.Value.Count == 0)
							continue;
						var displays = skin.GetDisplays(slot.name);
						for(int i = 0; i < displays.Count; i++)
						{
							string name = displays[i].name;
							foreach(var tag in pair.Value)
							{
								if(name.IndexOf(tag) >= 0)
								{
									slot.displayIndex = i;
									break;
								}
							}
							if(slot.displayIndex >= 0)
								break;
						}
					}
				}
			}

			/// <summary>
			/// Plays on the given animation layer and group, fading out only what runs on that same
			/// layer and group; only layer 0 resets the armature to its pose. While speech is
			/// active, a new layer 0 animation restarts both speech states and stores the new ones
			/// so UpdateSpeak keeps weighting live states.
			/// </summary>
			private AnimationState PlayDragonBonesAnim(string name, int count, int layer = 0, string group = null)
			{
				var ac = new AnimationConfig();
				ac.Clear();
				ac.fadeOutMode = AnimationFadeOutMode.SameLayerAndGroup;
				ac.playTimes = count;
				ac.name = ac.animation = name;
				ac.layer = layer;
				ac.resetToPose = (layer == 0);
				ac.group = group == null ? string.Empty : group;

				var ret = m_dragonBones.animation.PlayConfig(ac);
				if(layer == 0 && m_speechData != null)
				{
					m_speechData.speakMin = PlayDragonBonesAnim("speak_min", 0, 1, "speak_min");
					m_speechData.speakMax = PlayDragonBonesAnim("speak_max", 0, 1, "speak_max");
				}
				return ret;
			}

			/// <summary>
			/// Applies to the whole subtree first. Any running speech is stopped and "speak_stop"
			/// is played once in both speech groups; new speech needs both "speak_min" and
			/// "speak_max". The voice data holds a uint32 version, a uint32 type that must be 1,
			/// int16 fps, an int16 sample count, then that many float32 volumes, each multiplied by
			/// the weight and capped at 1 (0.8 with weight 1.5 gives 1). A wrong type or a
			/// non-positive fps or count stops speech, and data that ends early makes BinaryReader
			/// throw.
			/// </summary>
			public void SetSpeak(string voice, float weight = 1)
			{
				if(children != null)
					foreach(var child in children)
						child.SetSpeak(voice, weight);

				if(m_dragonBones == null)
					return;
				
				if(m_speechData != null)
				{
					m_speechData.speakMin.Stop();
					m_speechData.speakMax.Stop();
					m_speechData = null;
					PlayDragonBonesAnim("speak_stop", 1, 1, "speak_min");
					PlayDragonBonesAnim("speak_stop", 1, 1, "speak_max");
				}
				
				if(!m_dragonBones.animation.HasAnimation("speak_min") || !m_dragonBones.animation.HasAnimation("speak_max"))
					return;
				
				var data = string.IsNullOrEmpty(voice) ? null : ResourcesProvider.LoadData(voice);
				if(data == null)
					return;
				m_speechData = new SpeechData();
				m_speechData.speakMin = PlayDragonBonesAnim("speak_min", 0, 1, "speak_min");
				m_speechData.speakMax = PlayDragonBonesAnim("speak_max", 0, 1, "speak_max");
				if(m_speechData.speakMin == null || m_speechData.speakMax == null)
				{
					m_speechData = null;
					return;
				}
				m_speechData.time = 0;
				var reader = new BinaryReader(new MemoryStream(data));
				uint version = reader.ReadUInt32();
				uint type = reader.ReadUInt32();
				if(type != 1)
				{
					SetSpeak(null, 1);
					return;
				}
				m_speechData.fps = reader.ReadInt16();
				int length = reader.ReadInt16();
				if(length <= 0 || m_speechData.fps <= 0)
				{
					SetSpeak(null, 1);
					return;
				}
				m_speechData.volumes = new float[length];
				for(int i = 0; i < length; i++)
					m_speechData.volumes[i] = Mathf.Min(reader.ReadSingle() * weight, 1);
				UpdateSpeak(0);
			}
			
			/// <summary>
			/// Runs the stored callback on every layer 0 completion while it is set.
			/// </summary>
			private void OnAnimFinish()
			{
				if(m_animationFinishDelegate != null)
					m_animationFinishDelegate();
			}
			
			/// <summary>
			/// Plays a curve animation from the shared cache. The pos curve adds to the position
			/// held when it starts, scale multiplies the starting scale, rot is absolute, and alpha
			/// sets the material alpha of every renderer in the subtree. An empty name or unknown
			/// animation runs the callback at once; a looped animation never finishes.
			/// </summary>
			private void SetAnim(string animName, Action OnFinish = null)
			{
				if(string.IsNullOrEmpty(animName))
				{
					m_animation = null;
					if(OnFinish != null)
						OnFinish();
					return;
				}

				if(m_animations == null)
				{
					m_animations = new SharedAnimations();
					m_animations.LimitCount = AnimationsCacheCount;
				}
				Animation anim = m_animations.Load(animName);
				if(anim == null)
				{
					if(OnFinish != null)
						OnFinish();
					return;
				}
				
				var posC = anim.GetCurve<Vector2>("pos");
				var rotC = anim.GetCurve<float>("rot");
				var scaleC = anim.GetCurve<float>("scale");
				var alphaC = anim.GetCurve<float>("alpha");
				int t = 0;
				Vector2 currPos = m_root.Pos;
				float currScale = m_root.Scale;
				m_animation = (int dt) => {
					// The end test runs before t advances, so the finishing call still applies the
					// curves at t + dt after clearing the delegate.
					if(!anim.Looped && t > anim.Length)
					{
						m_animation = null;
						if(OnFinish != null)
							OnFinish();
					}
					
					t += dt;
					if(posC != null) m_root.Pos = currPos + posC.Get(t);
					if(rotC != null) m_root.Rot = rotC.Get(t);
					if(scaleC != null) m_root.Scale = currScale * scaleC.Get(t);
					if(alphaC != null)
						ForEach(c => {
							foreach(var go in c.m_root.layers.Values)
							{
								foreach(Transform ch in go.transform)
								{
									var r = ch.gameObject.GetComponent<Renderer>();
									if(r != null && r.material != null)
									{
										var color = r.material.color;
										color.a = alphaC.Get(t);
										r.material.color = color;
									}
								}
							}
						});
				};
				// Applies the pose at t = 0 right away instead of waiting for the next frame.
				if(m_animation != null)
					m_animation(0);
			}
			
			/// <summary>
			/// A null or empty part, or a part equal to this group's name, starts the animation
			/// here and stops the search in this subtree; otherwise matching descendants are
			/// searched.
			/// </summary>
			public void SetAnim(string anim, string part)
			{
				if(string.IsNullOrEmpty(part) || string.Compare(Name, part) == 0)
					SetAnim(anim, (Action)null);
				else if(children != null)
					foreach(var child in children)
						child.SetAnim(anim, part);
			}
			
			/// <summary>
			/// Replaces the material of every sprite renderer in the subtree, including scroll or
			/// displacement materials set earlier; null is ignored.
			/// </summary>
			public void SetMaterial(Material material)
			{
				if(material == null)
					return;
				foreach(var go in m_root.layers.Values)
				{
					foreach(Transform t in go.transform)
					{
						var r = t.gameObject.GetComponent<SpriteRenderer>();
						if(r != null)
						{
							r.material = material;
						}
					}
				}
				if(children != null)
					foreach(var child in children)
						child.SetMaterial(material);
			}
			
			public void SetPos(Vector2 pos, float scale = 1)
			{
				m_root.Pos = pos;
				m_root.Scale = scale;
			}

			/// <summary>
			/// Before a group is loaded its position and scale come from the description, so
			/// GetPosScale gives canvas values for unbuilt groups.
			/// </summary>
			public Vector2 GetPos()
			{
				return m_loaded ? m_root.Pos : m_desc.GetPos();
			}

			public float GetScale()
			{
				return m_loaded ? m_root.Scale : m_desc.scale;
			}
			
			/// <summary>
			/// Position moves linearly while scale changes geometrically, so zooming from 1 to 4 is
			/// at 2 halfway: 1 * 2^(log2(4) * 0.5). The starting scale is at least 0.001 so the
			/// logarithm stays finite. The position snaps to the target and the callback runs once
			/// t passes the duration.
			/// </summary>
			public void SetPos(Vector2 pos, float scale, float time, Action OnFinish = null)
			{
				if(time < 0.001f)
				{
					SetPos(pos, scale);
					if(OnFinish != null)
						OnFinish();
					return;
				}
				int t = 0;
				int t_all = (int)(time * 1000);
				Vector2 posFrom = m_root.Pos;
				Vector2 posTo = pos;
				float scaleFrom = Mathf.Max(m_root.Scale, 0.001f); // to 0 produce an error
				float scaleTo = scale;
				m_animation = (int dt) => {
					t += dt;
					float k = Mathf.Min((float)t / t_all, 1);
					m_root.Pos = Vector2.Lerp(posFrom, posTo, k);
					m_root.Scale = scaleFrom * Mathf.Pow(2, Mathf.Log(scaleTo / scaleFrom, 2) * k);
					if(t > t_all)
					{
						m_root.Pos = posTo;
						m_animation = null;
						if(OnFinish != null)
							OnFinish();
					}
				};
			}
			
			/// <summary>
			/// Tests sprite renderers directly under this group's copy in the given layer, then its
			/// children. A point inside the sprite's bounds is turned into texture coordinates,
			/// which works because sprites use 1 pixel per unit; the single texel is copied through
			/// a 1x1 render texture and read back, so the source texture is sampled on the GPU
			/// instead of being read on the CPU. Any alpha above 0 counts as a hit, and the
			/// previously active render texture is restored.
			/// </summary>
			public bool HitTest(string layer, Vector3 worldPos)
			{
				GameObject go = m_root.Get(layer);
				if(go != null)
				{
					foreach(Transform t in go.transform)
					{
						var r = t.gameObject.GetComponent<SpriteRenderer>();
						if(r != null && r.sprite != null)
						{
							Vector2 localPos = t.gameObject.transform.InverseTransformPoint(worldPos);
							Bounds bounds = r.sprite.bounds;
							if(!bounds.Contains(localPos)) 
								continue;
							if(r.sprite.texture == null)
								continue;

							// Get color at x/y coordinate of texture
							Texture2D tex = r.sprite.texture;
							RenderTexture rtex = RenderTexture.GetTemporary(1, 1, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
							Vector2 uv = new Vector2((localPos.x - r.sprite.bounds.min.x) / tex.width, (localPos.y - r.sprite.bounds.min.y) / tex.height);
							Graphics.Blit(tex, rtex, new Vector2(1.0f / tex.width, 1.0f / tex.height), uv);
							RenderTexture prevActive = RenderTexture.active;
							RenderTexture.active = rtex;
							Texture2D temp = new Texture2D(1, 1);
							temp.ReadPixels(new Rect(0,0,1,1), 0, 0);
							temp.Apply();
							Color pixel = temp.GetPixel(0,0);
							UnityEngine.Object.Destroy(temp);
							RenderTexture.active = prevActive;
							RenderTexture.ReleaseTemporary(rtex);
							if (pixel.a > 0)
							{
								return true;
							}

						}
					}
				}
				if(children != null)
					foreach(var child in children)
						if(child.HitTest(layer, worldPos))
							return true;
				return false;
			}
			
			/// <summary>
			/// Clears the subtree and drops the delegate and loaded flag, so the next Load rebuilds
			/// in full.
			/// </summary>
			public void Clear()
			{
				if(children != null)
				{
					foreach(var child in children)
						child.Clear();
					children = null;
				}
				m_root.Clear();
				m_animation = null;
				m_loaded = false;
			}

			/// <summary>
			/// This group's delegate runs before its children's, then speech weights are refreshed.
			/// </summary>
			public void Update(int dt)
			{
				if(m_animation != null)
					m_animation(dt);

				if(children != null)
					foreach(var child in children)
						child.Update(dt);
				UpdateSpeak(dt);
			}

			/// <summary>
			/// A null part sets only this group's visibility, which also hides nested GameObjects;
			/// a named part changes each group of that name in the subtree.
			/// </summary>
			public void Show(bool show, string part)
			{
				if(part == null || string.Compare(Name, part) == 0)
					m_root.Visible = show;
				if(part != null && children != null)
					foreach(var child in children)
						child.Show(show, part);
			}
			
			/// <summary>
			/// Sets the colour on each renderer's material, which gives every renderer its own
			/// material copy.
			/// </summary>
			public void SetColor(Color color)
			{
				foreach(var go in m_root.layers.Values)
				{
					foreach(Transform t in go.transform)
					{
						var r = t.gameObject.GetComponent<Renderer>();
						if(r != null)
						{
							r.material.color = color;
						}
					}
				}
				if(children != null)
					foreach(var child in children)
						child.SetColor(color);
			}
			
			/// <summary>
			/// Only the root mirrors; nested groups follow through the GameObject hierarchy.
			/// </summary>
			public void SetFlip(bool flip)
			{
				m_root.Flip = flip;
			}

			/// <summary>
			/// Visits this group, then its children depth-first in list order.
			/// </summary>
			protected void ForEach(Action<Group> action)
			{
				action(this);
				if(children != null)
					foreach(var child in children)
						child.ForEach(action);
			}
		}

		//------------------------------------------------------------ object
		private class Object : Group
		{
			/// <summary>
			/// Per-object variables; during reload a group reads the one whose key equals its own
			/// name.
			/// </summary>
			private Dictionary<string,string> m_vars;
			/// <summary>
			/// Set when the object was created or a variable changed; cleared once ApplyLoad has
			/// reloaded it.
			/// </summary>
			private bool m_needLoad = false;
			/// <summary>
			/// Material, colour and animation kept so ApplyLoad can apply them again to rebuilt
			/// GameObjects.
			/// </summary>
			private Material m_material;
			private string m_animation;
			private string m_animationPart;
			private Color m_color = Color.white;
			
			/// <summary>
			/// The root node's parent is the shared camera node, so every object's GameObjects nest
			/// under the camera's per-layer copies and follow pan and zoom. The constructor loads
			/// an empty description; Init supplies the real one afterwards.
			/// </summary>
			public Object() : base(new CanvasData.Node(), m_camera)
			{
				Load(this, true, null);
			}
			
			/// <summary>
			/// Taken from the root node, whose name Init sets.
			/// </summary>
			public new string Name { get { return m_root.Name; } }
			public string Type { get; private set; }

			/// <summary>
			/// Setting the same value again does nothing. Otherwise the object waits for reload,
			/// which runs at the next Update or earlier when SetAnim, SetSpeak or GetPosScale need
			/// a current tree.
			/// </summary>
			public void SetVar(string name, string value)
			{
				if(string.IsNullOrEmpty(name))
					return;
				if(m_vars == null)
					m_vars = new Dictionary<string,string>();
				string v;
				if(m_vars.TryGetValue(name, out v) && v == value)
					return;
				m_vars[name] = value;
				m_needLoad = true;
				CanvasManager.m_applyLoad = true;
			}

			public string GetVar(string name)
			{
				string v;
				return string.IsNullOrEmpty(name) || m_vars == null || !m_vars.TryGetValue(name, out v) ? null : v;
			}

			/// <summary>
			/// Walks the group tree to the group with this id, adding each child's position scaled
			/// by its parent's scale and multiplying scales: a parent at (100, 50) with scale 2 and
			/// a child at (10, 0) with scale 0.5 gives (120, 50) with scale 1. The layer comes from
			/// the nearest group that sets one and decides the influence. An unknown id returns the
			/// object's own values with influence 1.
			/// </summary>
			public PosScale GetPosScale(string childId)
			{
				PosScale out_ps = new PosScale();
				out_ps.Pos = GetPos();
				out_ps.Scale = GetScale();
				if(string.IsNullOrEmpty(childId))
					return out_ps;
				if(m_needLoad)
					ApplyLoad();

				Action<Group, PosScale, string> walk = null;
				walk = ((g, ps, layer) => {
					if(!string.IsNullOrEmpty(g.Layer))
						layer = g.Layer;
					if(g.ID == childId)
					{
						out_ps = ps;
						out_ps.Influence = m_camera.GetInfluence(layer);
					}
					else if(g.children != null)
					{
						foreach(var child in g.children)
						{
							PosScale cps = new PosScale();
							cps.Pos = child.GetPos() * ps.Scale + ps.Pos;
							cps.Scale = child.GetScale() * ps.Scale;
							walk(child, cps, layer);
						}
					}
				});
				walk(this, out_ps, Layer);
				return out_ps;
			}
	
			/// <summary>
			/// Keeps the chosen material so a later reload puts it on rebuilt sprites.
			/// </summary>
			public void SetEffect(string effectName)
			{
				switch(effectName)
				{
					case EffectName.GREYSCALE:			m_material = CanvasManager.Instance.GrayScaleMaterial;		break;
					case EffectName.SEPIA:				m_material = CanvasManager.Instance.SepiaMaterial;			break;
					case EffectName.NORMAL:
					default:							m_material = CanvasManager.Instance.SpriteDefaultMaterial;	break;
				}
				SetMaterial(m_material);
			}
			
			/// <summary>
			/// Remembered for reloads; ApplyLoad skips white.
			/// </summary>
			public new void SetColor(Color color)
			{
				m_color = color;
				base.SetColor(color);
			}
			
			/// <summary>
			/// This string field is separate from Group's private per-frame delegate. While a
			/// reload is pending, the animation waits for ApplyLoad.
			/// </summary>
			public new void SetAnim(string anim, string part)
			{
				m_animation = anim;
				m_animationPart = part;
				if(!m_needLoad)
					base.SetAnim(anim, part);
			}

			/// <summary>
			/// Reloading first makes sure armatures exist before the animation is looked up.
			/// </summary>
			public new void SetAnim(string anim, int count, int layer, Action OnFinish = null)
			{
				ApplyLoad();
				base.SetAnim(anim, count, layer, OnFinish);
			}

			public new void SetSpeak(string voice, float weight)
			{
				ApplyLoad();
				base.SetSpeak(voice, weight);
			}

			/// <summary>
			/// Reloads children, where unchanged groups skip rebuilding, then reapplies material
			/// before colour, because a new material would replace the colour set on the old one. A
			/// stored animation plays once and is dropped, and nested z offsets are recomputed for
			/// groups that may be new.
			/// </summary>
			public void ApplyLoad()
			{
				if(!m_needLoad)
					return;
				if(children != null)
					foreach(var child in children)
						child.Load(this, true, null);
				if(m_material != null)
					SetMaterial(m_material);
				if(m_color != Color.white)
					base.SetColor(m_color);
				if(m_animation != null)
				{
					base.SetAnim(m_animation, m_animationPart);
					m_animation = null;
				}
				UpdateZOrder(this, m_objectZSpacing);
				m_needLoad = false;
			}

			/// <summary>
			/// Splits a slot among children and recurses with the smaller slot: spacing 1 with 3
			/// children gives delta 0.25 and offsets -0.25, -0.5 and -0.75, and a single grandchild
			/// under the first gets -0.125 relative to it.
			/// </summary>
			private static void UpdateZOrder(Group g, float scale)
			{
				if(g.children == null || g.children.Count == 0)
					return;
				float delta = scale / (g.children.Count + 1);
				for(int i = 0; i < g.children.Count; i++)
				{
					g.children[i].ZOrder = - (i + 1) * delta;
					UpdateZOrder(g.children[i], delta);
				}
			}

			/// <summary>
			/// The object's tree is a single group for the canvas node; Type keeps the node id that
			/// AddObject compares to decide whether an existing object is reused.
			/// </summary>
			public void Init(string name, CanvasData.Node desc)
			{
				m_root.Name = name;
				Type = desc.id;
				children = new List<Group>();
				children.Add(new Group(desc, m_root));
				m_needLoad = true;
				CanvasManager.m_applyLoad = true;
			}
		}

		/// <summary>
		/// Root GameObject for one canvas layer under the manager, scaled and centred for its
		/// camera; objects and the camera node place their per-layer GameObjects under it.
		/// </summary>
		internal class Layer
		{
			public string Name { get; private set; }
			public Transform root { get; private set; }
			public Camera camera { get; private set; }
			/// <summary>
			/// Stored in the root's local z so it survives the rescaling in UpdateTransform, which
			/// keeps z.
			/// </summary>
			public float ZOrder { get { return root.localPosition.z; } set { var p = root.localPosition; p.z = value; root.localPosition = p; } }

			public Layer(string name, string cameraName)
			{
				Name = name;
				GameObject go = new GameObject("layer<"+name+">");

				// Unknown camera names use the foreground camera.
				switch(cameraName)
				{
					case "foreground":	camera = CameraManager.Instance.GetCamera(CameraManager.CAMERA_TYPE.FOREGROUND);	break;
					case "background":	camera = CameraManager.Instance.GetCamera(CameraManager.CAMERA_TYPE.BACKGROUND);	break;
					case "character":	camera = CameraManager.Instance.GetCamera(CameraManager.CAMERA_TYPE.CHARACTER);		break;
					default:			camera = CameraManager.Instance.GetCamera(CameraManager.CAMERA_TYPE.FOREGROUND);	break;
				}

				CanvasManager.Instance.transform.AddChild(go);
				// The root takes the Unity layer of its camera's GameObject, or 1 when no camera
				// is found.
				go.layer = (camera != null) ? camera.gameObject.layer : 1;
				root = go.transform;
				UpdateTransform();
			}

			/// <summary>
			/// Makes the canvas height fill the camera's view and centres the canvas, keeping z:
			/// orthographicSize 5 with a height of 1080 gives scale 10 / 1080. It does nothing
			/// without a camera or before a canvas size is known.
			/// </summary>
			public void UpdateTransform()
			{
				if(camera == null || m_height == 0)
					return;
				float screen_size = camera.orthographicSize * 2;
				float scale = screen_size / m_height;
				root.localScale = new Vector3(scale, scale, 1);
				Vector3 localPos = root.localPosition;
				localPos.x = m_width * (-0.5f * scale);
				localPos.y = m_height * (-0.5f * scale);
				root.localPosition = localPos;
			}

			/// <summary>
			/// Destroys the root with everything placed in this layer and drops the reference so a
			/// second call does nothing.
			/// </summary>
			public void Destroy()
			{
				if(root != null)
				{
					UnityEngine.Object.Destroy(root.gameObject);
					root = null;
				}
			}
		}
	}
}
#endregion

/*
 * Loads a canvas description from XML, follows nested include files, and builds canvas attributes,
 * layer definitions and a tree of typed nodes, then can write that model back out as XML or JSON.
 * Load reads each file through ResourcesProvider and recurses into its includes before recording
 * the file itself, so the root file is recorded last. After reversing that list, only the root
 * supplies canvas attributes, and nodes are read root first. ParseNode picks a Node subclass from
 * the element's 'as' attribute or its tag and fills same-named public fields by reflection.
 * XmlWriteNode and ToXml walk those fields in reverse, turning id and display name back into name
 * and uiname.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using LitJson;
using UnityEngine;


/*
 * キャンバスデータ
 */
namespace QuavoTo
{
	/// <summary>
	/// キャンバスデータ クラス(属性情報)
	/// </summary>
	public class CanvasData
	{
		public class Layer // Inner class for <layer> elements
		{
			public string name;

			public string camera;

			/// <summary>
			/// Load parses this with invariant culture; a missing or unparsable value falls back to
			/// 1.
			/// </summary>
			public float influence = 1.0f;
		}

		public class GenericAttributes // Class that contains name-value structured element attributes
		{
			/// <summary>
			/// Internal so that CanvasData can fill, clear and write the raw map directly; the keys
			/// are the attribute names of the canvas element.
			/// </summary>
			internal Dictionary<string, string> m_attributes = new Dictionary<string, string>();

			public bool Has(string a)
			{
				return m_attributes.ContainsKey(a);
			}

			public string Get(string a)
			{
				string res = null;

				// A null key returns null instead of reaching TryGetValue.
				return ((a != null && m_attributes.TryGetValue(a, out res)) ? res : null);
			}

			public int GetInt(string a, int def = 0)
			{
				string str = null;
				int v;

				// Returns def when the key is absent or the text is not an integer, e.g. "12.5"
				// gives def. No culture is passed, so the current culture is used.
				return ((m_attributes.TryGetValue(a, out str) && str != null && int.TryParse(str, out v)) ? v : def);
			}

			public float GetFloat(string a, float def = 0.0f)
			{
				string str = null;
				float f;

				// Parses with invariant culture, so "1.5" reads the same under any system locale;
				// a missing or bad value gives def.
				return ((m_attributes.TryGetValue(a, out str) && str != null && float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) ? f : def);
			}
		}

		/// <summary>
		/// Collects change markers by name. Changed stores true, while ChangedFloat keeps a running
		/// float sum, so a given name must go through only one of the two, or the float cast fails.
		/// </summary>
		public class Modifications
		{
			private Dictionary<string, object> data = new Dictionary<string, object>();


			public IEnumerable<KeyValuePair<string, object>> Changes()
			{
				foreach (var i in data)
				{
					yield return i;
				}
			}

			public void Changed(string name)
			{
				data[name] = true;
			}

			public void ChangedFloat(string name, float delta)
			{
				// Deltas smaller than 1e-5 in magnitude leave no entry. For example,
				// ChangedFloat("x", 0.5) called twice stores 1.0.
				if (Mathf.Abs(delta) < 0.00001f)
					return;

				object res;

				if (data.TryGetValue(name, out res))
					data[name] = ((float) res) + delta;
				else
					data[name] = delta;
			}

			public void Clear()
			{
				data.Clear();
			}
		}


		/// <summary>
		/// ノード
		/// </summary>
		public class Node
		{
			// Outer XML string representation will be as follows: 
			// <NODE_TYPE attr-name-1="attr-value-1" ... attr-name-N="attr-value-N">
			//   children subtree
			// </NODE_TYPE>
			public string id;

			public string name;

			public string type;

			public string layer;

			public float x;

			public float y;

			public List<Node> children;

			public bool visible = true;

			public float scale = 1.0f;


			/// <summary>
			/// クラス名を小文字で返す
			/// </summary>
			public string kind
			{
				// The runtime class name in lower case, e.g. "image" for Image and "node" for the
				// base class. XmlWriteNode compares it with type to decide whether to write an
				// 'as' attribute.
				get { return GetType().Name.ToLower(); }
			}


			/// <summary>
			/// 現在の座標を返す
			/// </summary>
			/// <returns></returns>
			public Vector2 GetPos()
			{
				return new Vector2(x, y);
			}


			/// <summary>
			/// 渡された引数で座標を変更する
			/// </summary>
			/// <param name="p"></param>
			public void SetPos(Vector2 p)
			{
				x = p.x;
				y = p.y;
			}



			/// <summary>
			/// 動的に必要とされているアセットリストを作成し、返す
			/// </summary>
			/// <returns></returns>
			public virtual IEnumerable<string> GetAssetsList()
			{
				// The base class yields only its descendants' assets; subclasses that own a file
				// yield their own path first and then call this.
				if (children != null)
				{
					foreach (var c in children)
					{
						foreach (var a in c.GetAssetsList())
						{
							yield return a;
						}
					}
				}
			}

			/// <summary>
			/// 再帰的にネスト内部のノードをなめていく
			/// </summary>
			/// <param name="action">Action.</param>
			public void ForEach(Action<Node> action)
			{
				// Depth-first pre-order: each node is visited before its children.
				action(this);

				if (children != null)
				{
					foreach (var c in children)
					{
						c.ForEach(action);
					}
				}
			}

			/// <summary>
			/// 再帰的にネスト内部のノードをなめていく
			/// </summary>
			/// <param name="action">Action.</param>
			public void ForEach(Action<Node, Vector2, float> action, Vector2 pos = new Vector2(), float scale = 1.0f)
			{
				// The action gets the position and scale passed down from the parent, not this
				// node's own. Children then get pos plus this position times that scale, and scale
				// times this.scale. Example: a root at (10,0) with scale 2 is called with (0,0)
				// and 1; its child at (5,0) gets (10,0) and 2; a grandchild gets (20,0) and 2
				// times the child's scale.
				action(this, pos, scale);
				pos += GetPos() * scale;
				scale *= this.scale;

				if (children != null)
				{
					foreach (var c in children)
					{
						c.ForEach(action, pos, scale);
					}
				}
			}


			/// <summary>
			/// For every named Variants node in the subtree, lists the distinct names of its direct
			/// children. Variants nodes sharing a name merge into one entry, kept in first-seen
			/// order.
			/// </summary>
			public List<KeyValuePair<string, List<string>>> GetVars()
			{
				var result = new List<KeyValuePair<string, List<string>>>();
				ForEach(n =>
				{
					if (n.GetType() != typeof(Variants) || string.IsNullOrEmpty(n.name))
						return;

					// Find returns a default pair when nothing matches; its Value is then null,
					// which triggers a new entry.
					var vv = result.Find(e => e.Key == n.name).Value;

					if (vv == null)
					{
						vv = new List<string>();
						result.Add(new KeyValuePair<string, List<string>>(n.name, vv));
					}

					if (n.children != null)
					{
						foreach (var c in n.children)
						{
							if (!string.IsNullOrEmpty(c.name) && !vv.Contains(c.name))
							{
								vv.Add(c.name);
							}
						}
					}
				});

				return result;
			}


			/// <summary>
			/// 属性を変更して再表示する
			/// </summary>
			/// <param name="name"></param>
			/// <param name="value"></param>
			public bool SetAttribute(string name, string value)
			{
				if (string.IsNullOrEmpty(name))
					return false;

				// children and kind are refused up front; kind is a property, so the field search
				// below could not match it anyway.
				if (string.Compare(name, "children") == 0)
					return false;

				if (string.Compare(name, "kind") == 0)
					return false;

				// リフレクション処理
				var type = GetType();

				// Matches public fields of the runtime subclass by exact, case-sensitive name and
				// converts with Convert.ChangeType under the current culture. A failed conversion
				// is logged and returns false.
				foreach (var f in type.GetFields())
				{
					if (string.Compare(name, f.Name) == 0)
					{
						try
						{
							var changedValue = Convert.ChangeType(value, f.FieldType);
							f.SetValue(this, changedValue);
						}
						catch (Exception e)
						{
							Debug.Log(e);
							return false;
						}
						return true;
					}
				}

				return false;
			}

			public void CopyBaseFrom(Node other)
			{
				if (other == null)
					return;

				// Only the fields declared on Node are copied, so a node of any subclass can take
				// its base data from any other node.
				foreach (var f in typeof(Node).GetFields())
				{
					f.SetValue(this, Convert.ChangeType(f.GetValue(other), f.FieldType));
				}
			}

		}


		/// <summary>
		/// 画像クラス
		/// </summary>
		public class Image : Node
		{
			public string path;

			public float w;

			public float h;

			/// <summary>
			/// The pivot defaults to the centre, 0.5 on each axis.
			/// </summary>
			public float px = 0.5f;

			public float py = 0.5f;

			/// <summary>
			/// Colour components default to 1, which is opaque white.
			/// </summary>
			public float r = 1;

			public float g = 1;

			public float b = 1;

			public float a = 1;


			/// <summary>
			/// 色を返す
			/// </summary>
			/// <returns></returns>
			public Color GetColor()
			{
				return new Color(r, g, b, a);
			}


			/// <summary>
			/// ピボットを返す
			/// </summary>
			/// <returns></returns>
			public Vector2 GetPivot()
			{
				return new Vector2(px, py);
			}


			/// <summary>
			/// 画像サイズを返す
			/// </summary>
			/// <returns></returns>
			public Vector2 GetSize()
			{
				return new Vector2(w, h);
			}


			/// <summary>
			/// サイズをセットする
			/// </summary>
			/// <param name="s"></param>
			public void SetSize(Vector2 s)
			{
				w = s.x;
				h = s.y;
			}

			public override IEnumerable<string> GetAssetsList()
			{
				// The image's own path comes before those of its children.
				yield return path;
				foreach (var a in base.GetAssetsList())
				{
					yield return a;
				}
			}
		}


		/// <summary>
		/// アニメーションクラス
		/// </summary>
		public class Animation : Node
		{
			public string path;

			public override IEnumerable<string> GetAssetsList()
			{
				yield return path;
				foreach (var a in base.GetAssetsList())
				{
					yield return a;
				}
			}
		}


		public class Scroll : Node
		{
			public float speedx;

			public float speedy;

			public float perspx;

			public float perspy;

			public float scalex = 1;

			public float scaley = 1;
		}


		public class Variants : Node
		{
			public string @default;
		}


		public class Sequence : Node
		{
			public bool loop;

			public string times;
		}


		public class Breath : Node
		{
			public string heightmap;

			public float weightRX;

			public float weightRY;

			public float weightGX;

			public float weightGY;

			public float weightBX;

			public float weightBY;

			public float weightAX;

			public float weightAY;

			public float speedR = 1;

			public float speedG = 1;

			public float speedB = 1;

			public float speedA = 1;


			public override IEnumerable<string> GetAssetsList()
			{
				yield return heightmap;
				foreach (var a in base.GetAssetsList())
				{
					yield return a;
				}
			}
		}


		public class DragonBones : Node
		{
			public string path;

			public string armature;

			public string animation;

			public string slotTags;


			public override IEnumerable<string> GetAssetsList()
			{
				yield return path;

				// Derives the atlas file from the skeleton file: "hero_ske.json" gives
				// "hero_tex.json". A path without that suffix, or one that starts with it, yields
				// only the skeleton path.
				int suffixPos = path.LastIndexOf("_ske.json");
				if (suffixPos > 0)
				{
					string atlasPath = path.Substring(0, suffixPos) + "_tex.json";

					yield return atlasPath;

					// The atlas JSON is read during enumeration, and its imagePath is combined
					// with the atlas file's directory; a missing atlas file or key yields nothing
					// more.
					string atlasText = ResourcesProvider.LoadText(atlasPath);
					if (atlasText != null)
					{
						JsonData data = JsonHelper.FromJson(atlasText);
						if (data != null)
						{
							JsonData pathObj = data["imagePath"];
							if (pathObj != null)
							{
								yield return Path.Combine(Path.GetDirectoryName(atlasPath), pathObj.ToString());
							}
						}
					}
				}
			}
		}


		public class DragonBonesTags : Node
		{
			public string target;

			public string tags;
		}


		public class CameraAlpha : Node
		{
			public float scaleFrom;

			public float scaleAlphaFrom;

			public float scaleTo;

			public float scaleAlphaTo;
		}


		/// <summary>
		/// テキストクラス
		/// </summary>
		public class Text : Node
		{
			public string text;

			public int size = 24;

			public float r = 1;

			public float g = 1;

			public float b = 1;

			public float a = 1;


			/// <summary>
			/// テキストカラーを返す
			/// </summary>
			/// <returns></returns>
			public Color GetColor()
			{
				return new Color(r, g, b, a);
			}
		}


		/// <summary>
		/// アンカークラス
		/// </summary>
		public class Anchor : Node
		{
		}


		/// <summary>
		/// インクルードクラス
		/// </summary>
		public class Include : Node
		{
		}


		/// <summary>
		/// 自動採番用の固有IDカウンター
		/// </summary>
		private static int m_invalidIDCount;


		/// <summary>
		/// レイヤーリスト
		/// </summary>
		public List<Layer> Layers = new List<Layer>();


		/// <summary>
		/// インクルードリスト
		/// </summary>
		public List<string> Includes = new List<string>();


		/// <summary>
		/// ジェネリック属性クラス
		/// </summary>
		private GenericAttributes m_attributes = new GenericAttributes();


		/// <summary>
		/// ノードリスト
		/// </summary>
		private List<Node> m_nodes = new List<Node>();



		/// <summary>
		/// 幅を返す
		/// </summary>
		public int Width
		{
			// Gives 0 when the canvas has no w attribute or its value is not an integer; Height
			// works the same way with h.
			get { return m_attributes.GetInt("w"); }
		}


		/// <summary>
		/// 高さを返す
		/// </summary>
		public int Height
		{
			get { return m_attributes.GetInt("h"); }
		}


		public bool HasAttribute(string a)
		{
			return m_attributes.Has(a);
		}

		public string Attribute(string a)
		{
			return m_attributes.Get(a);
		}

		public int AttributeInt(string a)
		{
			return m_attributes.GetInt(a);
		}

		public void SetAttribute(string a, string value)
		{
			// Adds or overwrites the raw attribute; ToXml writes it back onto the canvas element.
			m_attributes.m_attributes[a] = value;
		}


		/// <summary>
		/// ノード
		/// </summary>
		public List<Node> Nodes
		{
			get { return m_nodes; }
		}

		/// <summary>
		/// 指定したノードを検索して返す
		/// </summary>
		/// <returns></returns>
		public Node GetNode(string id)
		{
			// Searches only top-level nodes, not their children, and returns the first one whose
			// id matches.
			foreach (var n in m_nodes)
			{
				if (n.id == id)
				{
					return n;
				}
			}

			return null;
		}

		/// <summary>
		/// 指定したノードを列挙して返す
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public IEnumerable<Node> GetNodes(string type)
		{
			foreach (var n in m_nodes)
			{
				// A null type yields every top-level node. type is the element's tag name, not the
				// 'as' kind.
				if (type == null || n.type == type)
				{
					yield return n;
				}
			}
		}



		/// <summary>
		/// ファイルをロードする
		/// </summary>
		/// <param name="fileName"></param>
		public bool Load(string fileName)
		{
			// All previous content is discarded before loading begins, even when the load then
			// fails.
			m_attributes.m_attributes.Clear();
			m_nodes.Clear();
			Layers.Clear();
			Includes.Clear();

			// ファイル名スタックを作る（ネストがあるので）
			var data = new List<XmlElement>();
			// The variable is declared before it is assigned, so the lambda can call itself for
			// nested includes.
			Func<string, bool> load = null;
			load = name =>
			{
				var txt = ResourcesProvider.LoadText(name);
				if (txt == null)
					return false;

				var xr = new XmlDocument();
				// With no resolver, external DTDs and entities are not fetched during parsing.
				xr.XmlResolver = null;

				// もしフォーマットが不整合なら無視する
				try
				{
					xr.LoadXml(txt);
				}
				catch (XmlException)
				{
					return false;
				}

				var node = xr.DocumentElement;
				if (node == null || node.Name != "canvas")
					return false;

				// インクルードゥがあるか見ていくわよ
				foreach (XmlElement n in node.SelectNodes("include"))
				{
					// Include paths are relative to the including file and joined with '/', so
					// 'parts/a.xml' inside 'canvas/main.xml' loads 'canvas/parts/a.xml'. Any
					// failing include fails the whole load.
					var dir = Path.GetDirectoryName(name);
					var tmp = string.IsNullOrEmpty(dir) ? n.GetAttribute("path") : dir + '/' + n.GetAttribute("path");

					if (!load(tmp))
						return false;

					Includes.Add(tmp);
				}

				// A file is added only after all its includes, so the list ends with the root
				// file.
				data.Add(node);
				return true;
			};

			if (!load(fileName) || data.Count < 1)
				return false;


			// 属性を読み込む
			data.Reverse();
			// After the reverse, data[0] is the root file, so canvas attributes come from it
			// alone.
			foreach (XmlAttribute a in data[0].Attributes)
			{
				m_attributes.m_attributes.Add(a.Name, a.Value);
			}



			// 以下、解析
			foreach (var file in data)
			{
				foreach (XmlNode n in file.ChildNodes)
				{
					// Skips text, comment and other non-element nodes, which carry no attribute
					// collection.
					if (n.Attributes == null)
						continue;

					if (n.Name == "layer")
					{
						var name = ReadXmlAttribute(n, "name");
						if (string.IsNullOrEmpty(name))
							continue;

						var layer = new Layer();

						layer.name = name;
						layer.camera = ReadXmlAttribute(n, "camera");
						// A missing influence reads as null, which TryParse rejects, so the
						// default of 1 is restored.
						if (!float.TryParse(ReadXmlAttribute(n, "influence"), NumberStyles.Float, CultureInfo.InvariantCulture, out layer.influence))
							layer.influence = 1.0f;

						Layers.Add(layer);
						continue;
					}

					// Every other element, include elements among them, becomes a top-level node.
					m_nodes.Add(ParseNode(n));
				}
			}

			return true;
		}

		/// <summary>
		/// 指定の属性を読み込む
		/// </summary>
		/// <param name="x"></param>
		/// <param name="name"></param>
		private static string ReadXmlAttribute(XmlNode x, string name)
		{
			if (x.Attributes == null)
				return null;

			var v = x.Attributes[name];
			return (v == null) ? null : v.Value;
		}

		private static Node ParseNode(XmlNode x)
		{
			// 'as' overrides the tag for choosing the class while type keeps the tag, e.g. <hair
			// as="image"> builds an Image whose type is "hair".
			string type = ReadXmlAttribute(x, "as");
			if (string.IsNullOrEmpty(type))
				type = x.Name;

			if (x.Attributes == null)
				return null;


			// 適用値を展開して読み込む
			var list = new Dictionary<string, string>();

			foreach (XmlAttribute a in x.Attributes)
			{
				list.Add(a.Name, a.Value);
			}

			list.Remove("as");
			list["type"] = x.Name;

			// id属性なければ、uniqueID作る
			string id = null;

			// Without a name attribute, a generated id such as "_ID#0" or "_ID#1" is used. The
			// counter is static and shared by every canvas loaded in the process.
			if (!list.TryGetValue("name", out id))
			{
				id = "_ID#" + (m_invalidIDCount++);
			}
			list["id"] = id;


			// 表示名で読み返す
			string showName = null;

			// The XML name becomes the id and uiname becomes the display name; without uiname, the
			// display name repeats the id.
			if (list.TryGetValue("uiname", out showName))
			{
				// 空白大アリなので、タグの中にあるnameは別途登録
				list.Remove("uiname");
			}
			else
			{
				// 同名でいいので、上書き登録
				showName = id;
			}
			list["name"] = showName;


			// children is created only when the element has child nodes, so leaf nodes keep it
			// null.
			var n = CreateNode(type, list);

			// チャイルドノードを作る
			if (x.ChildNodes.Count > 0)
				n.children = new List<Node>();

			foreach (XmlNode i in x.ChildNodes)
			{
				// Text and comment children parse to null and are dropped.
				var t = ParseNode(i);
				if (t != null)
				{
					n.children.Add(t);
				}
			}

			return n;
		}

		private static Node ParseNodeAttributes<T>(Dictionary<string, string> attr) where T: Node, new()
		{
			var result = new T();


			// Only public fields whose attribute is present and non-empty are set, using invariant
			// culture; all others keep their declared defaults, such as scale 1 or visible true.
			foreach (FieldInfo f in result.GetType().GetFields())
			{
				string value;

				if (!attr.TryGetValue(f.Name, out value) || string.IsNullOrEmpty(value))
					continue;

				f.SetValue(result, Convert.ChangeType(value, f.FieldType, CultureInfo.InvariantCulture));
			}
			return result;
		}


		/// <summary>
		/// JSONに変換する
		/// </summary>
		/// <returns></returns>
		public string ToJson()
		{
			// Wraps three separate JsonHelper serialisations in one hand-built object; nodes read
			// from included files are part of it too.
			return "{ \"attributes\": " + JsonHelper.ToJson(m_attributes.m_attributes)
			       + ", \"layers\": " + JsonHelper.ToJson(Layers)
			       + ", \"nodes\": " + JsonHelper.ToJson(m_nodes) + "}";
		}


		/// <summary>
		/// XMLに変換する
		/// </summary>
		private static void XmlWriteNode(Node n, XmlWriter w, string layer)
		{
			w.WriteStartElement(n.type);

			// 'as' is written only when the class differs from the tag and is not the base Node,
			// e.g. an Image whose type is "hair" gets as="image".
			if (string.Compare(n.type, n.kind) != 0 && string.Compare(n.kind, "node") != 0)
				w.WriteAttributeString("as", n.kind);

			// Values at their defaults are left out: nulls, empty strings, visible true, and x or
			// y of 0.
			foreach (FieldInfo f in n.GetType().GetFields())
			{
				if (f.Name == "type" || f.Name == "kind" || f.Name == "children" || f.Name == "editorID" || f.Name == "attributes")
					continue;

				object v = f.GetValue(n);
				if (v == null)
					continue;

				if (f.Name == "visible" && (bool) v)
					continue;

				if ((f.Name == "x" || f.Name == "y") && (float) v == 0.0)
					continue;

				string value = Convert.ToString(v, CultureInfo.InvariantCulture);
				if (string.IsNullOrEmpty(value))
					continue;

				// A layer equal to the nearest ancestor's non-null layer is left out, since
				// ParseNode does not pass it down anyway.
				if (f.Name == "layer" && string.Compare(layer, value) == 0)
					continue;

				if (f.Name == "modifications")
					continue;

				// Reverses ParseNode's mapping: the display name goes to uiname and the id goes
				// back to name.
				if (f.Name == "name")
				{
					w.WriteAttributeString("uiname", value);
				}
				else if (f.Name == "id")
				{
					w.WriteAttributeString("name", value);
				}
				else
				{
					w.WriteAttributeString(f.Name, value);
				}
			}

			if (n.layer != null)
				layer = n.layer;

			if (n.children != null)
				foreach (var c in n.children)
				{
					XmlWriteNode(c, w, layer);
				}

			w.WriteEndElement();
		}


		/// <summary>
		/// XMLに変換する
		/// </summary>
		public string ToXml()
		{
			using (var w = new StringWriter())
			{
				var wx = new XmlWriterSettings();
				wx.Indent = true;
				using (var x = XmlWriter.Create(w, wx))
				{
					x.WriteStartDocument();
					x.WriteStartElement("canvas");

					foreach (var pair in m_attributes.m_attributes)
					{
						x.WriteAttributeString(pair.Key, pair.Value);
					}

					// Layers are written before nodes; every non-null public Layer field is
					// written, so influence always appears, formatted with invariant culture.
					foreach (var n in Layers)
					{
						x.WriteStartElement("layer");
						foreach (var f in n.GetType().GetFields())
						{
							var v = f.GetValue(n);
							if (v == null)
								continue;

							x.WriteAttributeString(f.Name, Convert.ToString(v, CultureInfo.InvariantCulture));
						}

						x.WriteEndElement();
					}

					foreach (var n in m_nodes)
					{
						// The included files' nodes are written here too, so their include elements are left out.
						if (n.type != "include")
							XmlWriteNode(n, x, null);
					}

					x.WriteEndDocument();
					x.Close();
				}

				return w.ToString();
			}
		}


		/// <summary>
		/// 指定の型のクラスを作る
		/// </summary>
		/// <param name="kind"></param>
		/// <param name="attributes"></param>
		/// <returns></returns>
		public static Node CreateNode(string kind, Dictionary<string, string> attributes = null)
		{
			// An empty kind means a plain Node.
			if (string.IsNullOrEmpty(kind))
				kind = "node";

			if (attributes == null)
				attributes = new Dictionary<string, string>();

			string type;
			// type defaults to the kind. This adds the entry to the caller's dictionary.
			if (!attributes.TryGetValue("type", out type) || string.IsNullOrEmpty(type))
				attributes.Add("type", kind);

			switch (kind)
			{
				case "image":
					return ParseNodeAttributes<Image>(attributes);
				case "text":
					return ParseNodeAttributes<Text>(attributes);
				case "dragonbones":
					return ParseNodeAttributes<DragonBones>(attributes);
				case "dragonbonestags":
					return ParseNodeAttributes<DragonBonesTags>(attributes);
				case "animation":
					return ParseNodeAttributes<Animation>(attributes);
				case "breath":
					return ParseNodeAttributes<Breath>(attributes);
				case "scroll":
					return ParseNodeAttributes<Scroll>(attributes);
				case "sequence":
					return ParseNodeAttributes<Sequence>(attributes);
				case "anchor":
					return ParseNodeAttributes<Anchor>(attributes);
				case "cameraalpha":
					return ParseNodeAttributes<CameraAlpha>(attributes);
				case "variants":
					return ParseNodeAttributes<Variants>(attributes);
				// "parts" builds the same Variants class as "variants"; any unknown kind falls
				// back to the base Node, which has only the shared fields.
				case "parts":
					attributes["kind"] = "variants";
					return ParseNodeAttributes<Variants>(attributes);
				default:
					return ParseNodeAttributes<Node>(attributes);
			}
		}
	}
}

/*
 * Serves as the command endpoint for an external editor: InstantMessage turns a flat JSON object
 * into a MessageObject, with the command taken from the "cmd_" key, and OnMessage dispatches on
 * that command. Commands can query or apply scene state, parse scripts, list the assets a script
 * and canvas need, describe canvas nodes, and start, stop or pause the game. A reply is built by
 * RequestResult only when the message carries a requestID. Otherwise the caller gets null or an
 * empty string. The manifest and the canvas held in m_manifest and m_canvas persist between
 * messages: LoadManifestBase64 and Start fill them, and later Start, GetAssetsList and
 * GetCanvasTypes calls read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LitJson;
using System.Diagnostics;
using QuavoTo.V1;

namespace QuavoTo
{
	public class EditorInteractManager : SingletonMonoBehaviour<EditorInteractManager>
	{
		#region Fields

		/// <summary>
		/// Manifest text read by Start when no script is given. It is set by LoadManifestBase64 or
		/// by loading a manifest file from a pack.
		/// </summary>
		private string m_manifest;

		private RectInt m_windowRect;

		/// <summary>
		/// Key states pushed by the OnKey command. ShiftButton and CtrlButton OR them with the
		/// physical keys.
		/// </summary>
		private static bool m_keyShift;
		private static bool m_keyCtrl;

		/// <summary>
		/// Canvas held between messages. It is replaced when Start gets a canvasURL and taken from
		/// CanvasManager after a manifest start.
		/// </summary>
		private CanvasData m_canvas;

		#endregion

		#region Properties

		#endregion

		#region Class types

		class MessageObject
		{
			public string cmd;
			public Dictionary<string, object> args;

			/// <summary>
			/// The stored value must already have type T exactly. InstantMessage stores JSON 3 as
			/// int, so GetArg("x", 0.0) returns 0.0, and a key stored as null also yields
			/// defaultValue.
			/// </summary>
			public T GetArg<T>(string name, T defaultValue)
			{
				object value;
				if (args.TryGetValue(name, out value) && value is T)
				{
					return (T)value;
				}
				return defaultValue;
			}
			public bool HasArg(string name)
			{
				return args.ContainsKey(name);
			}
		}

		class JSonNode
		{
			public Dictionary<string, object> attributes;
			public List<JSonNode> children;
		}

		class JSonNode2
		{
			public Dictionary<string, object> attributes;
			public string parentId;
			public string before;
			public string after;
		}

		class JSonObjectInfo
		{
			/// <summary>
			/// One entry of the GetCanvasTypes reply. variables stays null when namesOnly is
			/// requested.
			/// </summary>
			public string id;
			public string name;
			public string type;
			public List<KeyValuePair<string, List<string>>> variables;
		}

		#endregion

		#region Global Functions

		public static bool IsInEditorMode()
		{
			return false;
		}

		public static bool IsInPreviewMode()
		{
			return false;
		}

		public static void OnCanvasSelected(string id)
		{
		}

		public static void OnPreviewUpdateCamPosScale(Vector2 pos, float scale)
		{
		}

		public static void OnPreviewUpdatePosScale(string id, Vector2 pos, float scale)
		{
		}

		public static void OnCanvasUpdatePosSize(string id, Vector2 pos, Vector2 size)
		{
		}

		public static void ShowLoading(bool is_loading)
		{
		}

		public static void OnDramaFinish()
		{
		}

		#endregion

		#region Private Unity Functions

		private void Awake()
		{
		}

		private void OnApplicationFocus(bool hasFocus)
		{
		}

		private void Start()
		{
			if (IsInEditorMode())
			{
				// set resource provider to editor
				var p = new EditorResProvider();
				ResourcesProvider.provider = p;
				ResourceMeta.SetProvider(p);

				Cursor.lockState = CursorLockMode.None;
			}
		}

		#endregion

		#region Engine Functions

		/// <summary>
		/// 外部メッセージ処理
		/// </summary>
		/// <param name="msg">対象のメッセージ</param>
		private string OnMessage(MessageObject msg)
		{
			// The url, asset and requestID arguments are read for every command, though only some
			// commands use them.
			string url = msg.GetArg("url", string.Empty);
			string asset = msg.GetArg("asset", string.Empty);
			string requestID = msg.GetArg("requestID", string.Empty);
			// 指定されたアセットが存在しない場合は指定されたURL（URLがない場合は空）のスクリプトをロードする
			string finalUrl = url;
			if (string.IsNullOrEmpty(asset) == false)
			{
				// An asset is honoured only if the manifest knows it. For example, asset "a"
				// missing from the manifest makes finalUrl empty, so ParseScript falls through to
				// the plain url branch.
				finalUrl = GameManager.Instance.Engine.Manifest.GetAsset(asset) != null ? asset : string.Empty;
			}
			switch (msg.cmd)
			{
				case "GetSceneState":
				{
					return RequestResult(requestID, SceneStateManager.GetState().ToJson());
				}
				case "GetAppliedSceneState":
				{
					return RequestResult(requestID, SceneStateManager.GetAppliedState().ToJson());
				}
				case "ApplySceneState":
				{
					var json = msg.GetArg("state", string.Empty);
					SceneStateManager.State state = new SceneStateManager.State();
					// With force set, a freshly constructed State is applied first, then the
					// parsed one.
					if (msg.GetArg("force", false))
					{
						SceneStateManager.ApplyState(GameManager.Instance.Engine, state);
					}
					state.FromJson(json);
					SceneStateManager.ApplyState(GameManager.Instance.Engine, state);
					break;
				}
				case "LoadManifestBase64":
				{
					m_manifest = FromBase64(msg.GetArg("manifest", string.Empty));
					break;
				}
				case "ParseScript":
				{
					// Source priority is inline base64 text, then finalUrl, then url. An
					// unreadable file returns an error instead of parsing empty text.
					string text = msg.GetArg("textBase64", string.Empty);
					if (string.IsNullOrEmpty(text) == false)
					{
						text = FromBase64(text);
					}
					else if (string.IsNullOrEmpty(finalUrl) == false)
					{
						text = ResourcesProvider.LoadText(finalUrl);
						if (string.IsNullOrEmpty(text))
						{
							return RequestResult(requestID, string.Empty, "unable to read file");
						}
					}
					else if (string.IsNullOrEmpty(url) == false)
					{
						text = ResourcesProvider.LoadText(url);
						if (string.IsNullOrEmpty(text))
						{
							return RequestResult(requestID, string.Empty, "unable to read file");
						}
					}
					var cmds = CommandParser.Parse(text);
					if (cmds == null)
					{
						return RequestResult(requestID, string.Empty, "unable to parse script");
					}
					// Each command becomes an object keyed by its runtime class name, e.g.
					// [{"FuncCommand":{...}}]. TrimEnd removes the last comma, and an empty
					// command list gives "[]".
					string s = "[";
					foreach (var cmd in cmds)
					{
						s += "{\"" + cmd.GetType().Name + "\":" + JsonHelper.ToJson(cmd) + "},";
					}
					s = s.TrimEnd(',') + "]";
					return RequestResult(requestID, s);
				}
				case "GetAssetsList":
				{
					string scriptURL = msg.GetArg("scriptURL", string.Empty);
					// scriptURL wins over scriptBase64. With neither, FromBase64 of "" yields "",
					// which is reported as "Invalid args".
					string script = string.IsNullOrEmpty(scriptURL) == false ? ResourcesProvider.LoadText(scriptURL) : FromBase64(msg.GetArg("scriptBase64", string.Empty));
					if (string.IsNullOrEmpty(script))
					{
						return RequestResult(requestID, string.Empty, "Invalid args");
					}
					var cmds = CommandParser.Parse(script);
					if (cmds == null)
					{
						return RequestResult(requestID, string.Empty, "unable to parse script");
					}
					CanvasData c = m_canvas;
					string canvasURL = msg.GetArg("canvasURL", string.Empty);
					if (string.IsNullOrEmpty(canvasURL) == false)
					{
						// A canvasURL loads a separate local canvas for this request only.
						// m_canvas itself is left unchanged, and a failed load ends in "Canvas not
						// found".
						c = new CanvasData();
						if (c.Load(canvasURL) == false)
						{
							c = null;
						}
					}
					if (c == null)
					{
						return RequestResult(requestID, string.Empty, "Canvas not found");
					}
					// The assets of the canvas nodes in nodeNames join assets below. add skips empty names
					// and duplicates, so insertion order is kept.
					List<string> assets = new List<string>();
					List<string> nodeNames = new List<string>();
					Action<string, List<string>> add = (n, list) =>
					{
						if (!string.IsNullOrEmpty(n))
						{
							if (list.Contains(n) == false)
							{
								list.Add(n);
							}
						}
					};
					foreach (var cmd in cmds)
					{
						// The type checks are exact, so subclasses of these command types are not
						// matched.
						if (cmd.GetType() == typeof(CharacterCommand))
						{
							var c2 = (CharacterCommand)cmd;
							add(c2.Name, nodeNames);
							if (c2.FuncName == "speak" && c2.Args.Count > 0) add(c2.Args[0], assets);
						}
						else if (cmd.GetType() == typeof(FuncCommand))
						{
							var c2 = (FuncCommand)cmd;
							switch (c2.Name)
							{
								case "background":
									if (c2.Args.Count > 0) add(c2.Args[0], nodeNames);
									break;
								case "background_anim":
									if (c2.Args.Count > 1) add(c2.Args[1], assets);
									break;
								case "canvas_add":
									if (c2.Args.Count > 1) add(c2.Args[1], nodeNames);
									break;
								case "ambient":
									if (c2.Args.Count > 0) add(c2.Args[0], assets);
									break;
								case "bgm":
									if (c2.Args.Count > 0) add(c2.Args[0], assets);
									break;
								case "se":
									if (c2.Args.Count > 0) add(c2.Args[0], assets);
									break;
								case "voice":
									if (c2.Args.Count > 0) add(c2.Args[0], assets);
									break;
							}
						}
					}
					// process each node
					foreach (var name in nodeNames)
					{
						// Names with no matching canvas node are skipped silently.
						var node = c.GetNode(name);
						if (node == null) continue;
						var list = node.GetAssetsList();
						foreach (var name2 in list)
						{
							add(name2, assets);
						}
					}
					foreach (var include in c.Includes)
					{
						add(include, assets);
					}
					// The canvas and script URLs are listed last. add drops them when empty, as
					// happens for a base64 script.
					add(canvasURL, assets);
					add(scriptURL, assets);
					return RequestResult(requestID, JsonHelper.ToJson(assets));
				}
				case "GetCanvasTypes":
				{
					Stopwatch sw_load = Stopwatch.StartNew();
					if (m_canvas == null)
					{
						return RequestResult(requestID, string.Empty, "Canvas not loaded");
					}
					sw_load.Stop();
					Stopwatch sw = Stopwatch.StartNew();
					bool namesOnly = msg.GetArg("namesOnly", false);
					List<JSonObjectInfo> list = new List<JSonObjectInfo>();
					foreach (var node in m_canvas.GetNodes(msg.GetArg("type", (string)null)))
					{
						// Nodes repeating an id already listed are dropped, so the first
						// occurrence wins.
						if (list.Find(i => node.id == i.id) != null)
							continue;
						var info = new JSonObjectInfo();
						info.id = node.id;
						info.name = node.name;
						info.type = node.type;
						if (!namesOnly)
						{
							info.variables = node.GetVars();
						}
						list.Add(info);
					}
					sw.Stop();
					return RequestResult(requestID, JsonHelper.ToJson(list));
				}
				case "Start":
				{
					// The running game is stopped before anything is validated, so a bad pack
					// below leaves it stopped.
					StopAllEditors();
					string pack = msg.GetArg<string>("pack", string.Empty);
					ZipResProvider provider;
					if (string.IsNullOrEmpty(pack) == false)
					{
						provider = new ZipResProvider(pack); //リソースプロバイダの変更
						if (provider.IsValid() == false)
						{
							// An invalid pack ends the command without starting anything and keeps
							// the previous provider and manifest.
							break;
						}
						ResourcesProvider.provider = provider;
						// The manifest name is tried as "manifest.xml", then "manifest.gadp", then
						// "manifest", and the first non-empty text is kept.
						m_manifest = ResourcesProvider.LoadText("manifest.xml");
						if (string.IsNullOrEmpty(m_manifest))
						{
							m_manifest = ResourcesProvider.LoadText("manifest.gadp");
						}
						if (string.IsNullOrEmpty(m_manifest))
						{
							m_manifest = ResourcesProvider.LoadText("manifest");
						}
					}
					string scriptURL = msg.GetArg("scriptURL", string.Empty);
					string script = string.IsNullOrEmpty(scriptURL) == false ? ResourcesProvider.LoadText(scriptURL) : FromBase64(msg.GetArg("scriptBase64", string.Empty));
					if (string.IsNullOrEmpty(script) == false)
					{
						string canvasURL = msg.GetArg("canvasURL", string.Empty);
						// Without canvasURL, the held canvas is loaded into CanvasManager and null
						// is passed so the engine does not load a canvas itself. A canvas given by
						// canvasURL is held for GetCanvasTypes and later starts.
						if (string.IsNullOrEmpty(canvasURL))
						{
							CanvasManager.Load(m_canvas);
							canvasURL = null;
						}
						else
						{
							m_canvas = new CanvasData();
							m_canvas.Load(canvasURL);
						}
						// The starting command defaults to 0. For a manifest start, episode and
						// chapter default to 1.
						GameManager.Instance.StartWithScript(script, canvasURL, msg.GetArg("command", 0), 1);
					}
					else if (string.IsNullOrEmpty(m_manifest) == false)
					{
						GameManager.Instance.StartWithManifest(m_manifest, msg.GetArg("episode", 1), msg.GetArg("chapter", 1), msg.GetArg("command", 0), 1);
						// The chapter's canvas is held too, for GetCanvasTypes and later starts without canvasURL.
						m_canvas = CanvasManager.LoadedCanvas;
					}
					break;
				}
				case "Stop":
				{
					StopAllEditors();
					break;
				}
				case "Next":
				{
					break;
				}
				case "Pause":
				{
					// Without a "paused" argument the game pauses by setting timeScale to 0.
					Time.timeScale = msg.GetArg<bool>("paused", true) ? 0f : 1f;
					break;
				}
				case "Auth":
				{
					NetworkManager.Instance.OauthRequest(() =>
					{
					}, () =>
					{
					});
					break;
				}
				case "SetURLPrefix":
				{
					EditorResProvider.m_urlPrefix = msg.GetArg("prefix", string.Empty);
					break;
				}
				case "OnKey":
				{
					// Every argument is treated as a key, so a requestID sent with OnKey is logged
					// as unknown. Each value is cast to bool and must be a JSON boolean.
					foreach (var item in msg.args)
					{
						switch (item.Key)
						{
							case "shift":
								m_keyShift = (bool)item.Value;
								break;
							case "ctrl":
								m_keyCtrl = (bool)item.Value;
								break;
							default:
								UnityEngine.Debug.Log("unknown key: " + item.Key);
								break;
						}
					}
					break;
				}
				case "Log":
				{
					string message = msg.GetArg("message", string.Empty);
					if (string.IsNullOrEmpty(message) == false)
					{
					}
					message = msg.GetArg("messageBase64", string.Empty);
					if (string.IsNullOrEmpty(message) == false)
					{
					}
					break;
				}
				case "Ping":
				{
					// The result is inserted into the reply unquoted, so it is passed as a JSON
					// string literal.
					return RequestResult(requestID, "\"Pong\"");
				}
				case "Test":
				{
					break;
				}
			}
			// Commands that fall out of the switch reply with null rather than a RequestResult.
			return null;
		}

		public static bool ShiftButton
		{
			get
			{
				// True when the editor reported Shift or either Shift key is held locally.
				return m_keyShift || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
			}
		}

		public static bool CtrlButton
		{
			get
			{
				return m_keyCtrl || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
			}
		}

		/// <summary>
		/// メッセージを受け取る
		/// </summary>
		/// <param name="message">文字列</param>
		public string InstantMessage(string message)
		{
			JsonData data = JsonHelper.FromJson(message);
			if (data == null)
			{
				//パース失敗
				UnityEngine.Debug.LogError("Error: invalid messaage: " + message);
				return null;
			}
			MessageObject messageObj = new MessageObject();
			messageObj.args = new Dictionary<string, object>();
			foreach (var key in data.Keys)
			{
				if (key == "cmd_") //コマンド
				{
					// The command value must be a JSON string.
					messageObj.cmd = (string)data[key];
				}
				else //引数
				{
					// IsInt is tested before IsDouble, so 3 is stored as int and 3.5 as double.
					// Arrays, objects and any other kind are stored as their JSON text.
					var d = data[key];
					if (d == null)
					{
						messageObj.args.Add(key, null);
					}
					else if (d.IsString)
					{
						messageObj.args.Add(key, (string)d);
					}
					else if (d.IsInt)
					{
						messageObj.args.Add(key, (int)d);
					}
					else if (d.IsBoolean)
					{
						messageObj.args.Add(key, (bool)d);
					}
					else if (d.IsDouble)
					{
						messageObj.args.Add(key, (double)d);
					}
					else
					{
						// 未サポートの場合はJSON
						messageObj.args.Add(key, JsonHelper.ToJson(d));
					}
				}
			}
			// A message without "cmd_" is ignored and yields null.
			if (string.IsNullOrEmpty(messageObj.cmd))
			{
				return null;
			}
			//しょり
			return OnMessage(messageObj);
		}

		public static void OnCommandExecute(int cmdIdx)
		{
		}

		private bool StartCanvasEditor()
		{
			return true;
		}

		private bool StartPreview()
		{
			return true;
		}

		private void StopAllEditors()
		{
			GameManager.Instance.Stop();
		}

		public static bool ShouldReload(ref string url)
		{
			// A trailing '?' marks a reload request. All trailing '?' are stripped, so "a.png??"
			// becomes "a.png" and the method returns true, while null or "" return false.
			if (string.IsNullOrEmpty(url) || url[url.Length - 1] != '?')
			{
				return false;
			}
			url = url.TrimEnd('?');
			return true;
		}

		private void SetStateValue(string path, object value, ref SceneStateManager.State state, bool copy = false)
		{
			// The path is applied to a JSON copy of the current scene state, not to the state
			// passed in.
			var currentStateJson = SceneStateManager.GetState().ToJson();
			JsonData obj = JsonHelper.FromJson(currentStateJson);
			// For a path "a.b" the loop steps into o["a"] and assigns o["b"]. Any missing segment
			// returns without touching state.
			var a = path.Split('.');
			var o = obj;
			for (int i = 0; i < a.Length; i++)
			{
				var name = a[i];
				if (o.Keys.Contains(name))
				{
					if (i < a.Length - 1)
					{
						o = o[name];
					}
					else
					{
						// Only string, int, float and bool values are written, a float being
						// stored as double. Other types leave the JSON as it was, but it is still
						// loaded into state below. value must not be null.
						if (value.GetType() == typeof(string)) o[name] = (string)value;
						else if (value.GetType() == typeof(int)) o[name] = (int)value;
						else if (value.GetType() == typeof(float)) o[name] = (double)(float)value;
						else if (value.GetType() == typeof(bool)) o[name] = (bool)value;
					}
				}
				else
				{
					return;
				}
			}
			if (copy)
			{
				// With copy, the caller's reference is replaced by a new State instead of
				// overwriting the existing object.
				state = new SceneStateManager.State();
			}
			state.FromJson(obj.ToJson());
		}

		/// <summary>
		/// リクエスト結果オブジェクト作成
		/// </summary>
		/// <param name="id">リクエストID</param>
		/// <param name="result">結果</param>
		/// <param name="error">エラー</param>
		/// <returns>作成されたJSON文字列</returns>
		private static string RequestResult(string id, string result = "", string error = null)
		{
			// Without an id no reply is wanted, so an empty string is returned.
			if (string.IsNullOrEmpty(id))
			{
				return string.Empty;
			}
			string responseString = "{ \"requestID\" : \"" + id + "\"";
			bool success = string.IsNullOrEmpty(error);
			// bool.ToString gives "True", so it is lowered to the JSON literal true or false.
			responseString += ", \"success\" : " + (success.ToString().ToLower());
			if (success)
			{
				if (string.IsNullOrEmpty(result) == false)
				{
					// result is inserted raw and must already be valid JSON. For id "7" and result
					// "[]" this gives { "requestID" : "7", "success" : true, "result" : [] }.
					responseString += ", \"result\" : " + result;
				}
			}
			else
			{
				// The error text is placed between quotes as is.
				responseString += ", \"error\" : \"" + error + "\"";
			}
			responseString += " }";
			return responseString;
		}

		public static void SendState()
		{
		}

		private static string FromBase64(string str)
		{
			// Input that is not valid base64 makes Convert.FromBase64String throw a
			// FormatException. The decoded bytes are read as UTF-8.
			var bytes = Convert.FromBase64String(str);
			return System.Text.Encoding.UTF8.GetString(bytes);
		}

		private static string ToBase64(string str)
		{
			return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(str));
		}

		private static int GetTicks()
		{
			// Masking the sign bit keeps the value non-negative after TickCount wraps. For
			// example, -5 becomes 2147483643.
			return Environment.TickCount & Int32.MaxValue;
		}

		#endregion

		#region Editor Functions
		#endregion
	}
}

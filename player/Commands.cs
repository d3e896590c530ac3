// The player's input: one command a line on standard input (see README).
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace QuavoTo.Player
{
	public static class Commands
	{
		const float Step = 1f / 60f;

		/// <summary>Runs one input line; false ends the player.</summary>
		public static bool Run(string line)
		{
			if (line.Length == 0 || line.StartsWith("#"))
				return true;
			int sp = line.IndexOf(' ');
			string cmd = sp < 0 ? line : line.Substring(0, sp);
			string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
			switch (cmd)
			{
				case "frames":
					Frames(rest.Length > 0 ? int.Parse(rest) : 1);
					break;
				case "dump":
					Console.Write(Dump());
					break;
				case "click":
					Click(rest);
					Frames(1);
					break;
				case "tap": {
					var xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					EngineHost.SetMousePosition(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
					EngineHost.SetMouseButton(0, true);
					EngineHost.SetMouseButton(0, false);
					Frames(2);
					break;
				}
				case "key": {
					var key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
					EngineHost.SetKey(key, true);
					EngineHost.SetKey(key, false);
					Frames(2);
					break;
				}
				case "type": {
					int at = rest.IndexOf(' ');
					var go = Find(at < 0 ? rest : rest.Substring(0, at));
					string text = at < 0 ? "" : rest.Substring(at + 1);
					var dropdown = go.GetComponent<UnityEngine.UI.Dropdown>();
					if (dropdown != null)
					{
						int option = dropdown.options.FindIndex(o => o.text == text);
						dropdown.value = option >= 0 ? option : throw new ArgumentException("no option \"" + text + "\" at " + rest);
						Frames(1);
						break;
					}
					var input = go.GetComponent<UnityEngine.UI.InputField>() ?? throw new ArgumentException("no InputField or Dropdown at " + rest);
					input.text = text;
					input.onEndEdit.Invoke(input.text);
					Frames(1);
					break;
				}
				case "wheel":
					EngineHost.AddWheel(float.Parse(rest, CultureInfo.InvariantCulture));
					Frames(1);
					break;
				case "editor":
					// As the external editor sends it to the game scene (loaded first if need be): the reply (empty
					// without a requestID, none for a dropped message).
					if (EngineHost.CurrentScene != GlobalSceneManager.GAME_SCENE)
					{
						UnityEngine.SceneManagement.SceneManager.LoadScene(GlobalSceneManager.GAME_SCENE);
						EngineHost.RunFrame(Step);
					}
					Console.WriteLine(EditorInteractManager.Instance.InstantMessage(rest) ?? "(no reply)");
					Frames(1);
					break;
				case "quit":
					return false;
				default:
					Console.WriteLine("unknown command: " + cmd);
					break;
			}
			return true;
		}

		/// <summary>Runs frames, each once the transfers begun before it are done (their replies come on other threads).</summary>
		static void Frames(int count)
		{
			for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
			{
				EngineHost.WaitForTransfers(5000);
				EngineHost.RunFrame(Step);
			}
		}

		/// <summary>The active object at the path; a last name as NAME#N is the Nth (from 0) active child of that name.</summary>
		static GameObject Find(string path)
		{
			int slash = path.LastIndexOf('/'), hash = path.LastIndexOf('#');
			if (slash > 0 && hash > slash && int.TryParse(path.Substring(hash + 1), out int index))
			{
				string name = path.Substring(slash + 1, hash - slash - 1);
				return Find(path.Substring(0, slash)).transform.Cast<Transform>()
					.Where(t => t.name == name && t.gameObject.activeInHierarchy).ElementAtOrDefault(index)?.gameObject
					?? throw new ArgumentException("no active object " + path);
			}
			return GameObject.Find(path) ?? throw new ArgumentException("no active object " + path);
		}

		/// <summary>As a pointer click does: a Button calls onClick, a Toggle flips.</summary>
		static void Click(string path)
		{
			var go = Find(path);
			var button = go.GetComponent<UnityEngine.UI.Button>();
			var toggle = go.GetComponent<UnityEngine.UI.Toggle>();
			if (button != null && button.enabled && button.interactable)
				button.onClick.Invoke();
			else if (toggle != null && toggle.enabled && toggle.interactable)
				toggle.isOn = !toggle.isOn;
			else
				throw new ArgumentException("no Button or Toggle to click at " + path);
		}

		/// <summary>What a UI object shows: text, image, button label, toggle state, input text.</summary>
		static string DescribeUI(GameObject go)
		{
			var parts = new System.Collections.Generic.List<string>();
			var text = go.GetComponent<UnityEngine.UI.Text>();
			if (text != null) parts.Add("text \"" + text.text + "\"");
			var image = go.GetComponent<UnityEngine.UI.Image>();
			if (image != null) parts.Add("image " + (image.sprite != null ? image.sprite.name : "none") + (image.color != Color.white ? " #" + Hex(image.color) : ""));
			var button = go.GetComponent<UnityEngine.UI.Button>();
			if (button != null) parts.Add("button \"" + (go.GetComponentInChildren<UnityEngine.UI.Text>()?.text ?? "") + "\"");
			var toggle = go.GetComponent<UnityEngine.UI.Toggle>();
			if (toggle != null) parts.Add("toggle " + (toggle.isOn ? "on" : "off"));
			var input = go.GetComponent<UnityEngine.UI.InputField>();
			if (input != null) parts.Add("input \"" + input.text + "\"");
			var dropdown = go.GetComponent<UnityEngine.UI.Dropdown>();
			if (dropdown != null) parts.Add("dropdown \"" + (dropdown.value >= 0 && dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "") + "\"");
			return parts.Count > 0 ? "[" + string.Join(", ", parts) + "]" : null;
		}

		/// <summary>What a canvas object shows: an object's place on the canvas, a sprite (texture, size in canvas pixels, tint, effect), a text.</summary>
		static string DescribeCanvas(GameObject go)
		{
			var t = go.transform;
			if (t.parent != null && t.parent.name == "camera" && t.parent.parent != null && t.parent.parent.name.StartsWith("layer<"))
			{
				var ps = CanvasManager.GetObjectPosScale(go.name);
				return string.Format(CultureInfo.InvariantCulture, "[canvas object at ({0:0.##}, {1:0.##}) scale {2:0.##}]", ps.Pos.x, ps.Pos.y, ps.Scale);
			}
			var sprite = go.GetComponent<SpriteRenderer>();
			if (sprite != null && sprite.sprite != null)
			{
				var m = sprite.sharedMaterial;
				var tint = m.color * sprite.color;
				return string.Format(CultureInfo.InvariantCulture, "[sprite {0} {1:0.##}x{2:0.##}{3}{4}]", sprite.sprite.texture.name,
					sprite.size.x * t.localScale.x, sprite.size.y * t.localScale.y,
					tint == Color.white ? "" : string.Format(CultureInfo.InvariantCulture, " color ({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", tint.r, tint.g, tint.b, tint.a),
					m.shader.name.EndsWith("Default") ? "" : " material " + m.shader.name);
			}
			var text = go.GetComponent<TextMesh>();
			return text != null ? "[text \"" + text.text + "\"]" : null;
		}

		static string Hex(Color32 c) => string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);

		/// <summary>The screen size, then the active objects, indented by depth, with what they show.</summary>
		public static string Dump()
		{
			var sb = new StringBuilder().AppendLine("screen " + Screen.width + "x" + Screen.height);
			foreach (var root in EngineHost.SceneRoots())
				Dump(root.transform, 0, sb);
			return sb.ToString();
		}

		static void Dump(Transform t, int depth, StringBuilder sb)
		{
			if (!t.gameObject.activeInHierarchy)
				return;
			var p = t.position;
			sb.Append(' ', depth * 2).Append(t.name)
				.Append(string.Format(CultureInfo.InvariantCulture, " ({0:0.##}, {1:0.##})", p.x, p.y));
			foreach (var d in Describers)
			{
				var s = d(t.gameObject);
				if (!string.IsNullOrEmpty(s)) sb.Append(' ').Append(s);
			}
			sb.AppendLine();
			foreach (Transform c in t)
				Dump(c, depth + 1, sb);
		}

		/// <summary>Each says what an object shows (its text, image, sound), or null.</summary>
		public static readonly System.Collections.Generic.List<Func<GameObject, string>> Describers = new System.Collections.Generic.List<Func<GameObject, string>> { DescribeUI, DescribeCanvas };
	}
}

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
					EngineHost.RunFrames(rest.Length > 0 ? int.Parse(rest) : 1, Step);
					break;
				case "dump":
					Console.Write(Dump());
					break;
				case "quit":
					return false;
				default:
					Console.WriteLine("unknown command: " + cmd);
					break;
			}
			return true;
		}

		/// <summary>The active objects, indented by depth, with what they show.</summary>
		public static string Dump()
		{
			var sb = new StringBuilder();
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
		public static readonly System.Collections.Generic.List<Func<GameObject, string>> Describers = new System.Collections.Generic.List<Func<GameObject, string>>();
	}
}

// The host's part of the game scene: the objects it holds, built in code, and the options that play a script in it.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

namespace QuavoTo.Player
{
	public static class GameScene
	{
		static string s_script, s_canvas;

		/// <summary>Registers the game scene; `--script S --canvas C` (paths in the resource root or anywhere) pick what to play.</summary>
		public static void Register(string[] args)
		{
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--script") s_script = Locate(args[++i]);
				else if (args[i] == "--canvas") s_canvas = Locate(args[++i]);
			}
			EngineHost.RegisterScene(GlobalSceneManager.GAME_SCENE, Build);
			Commands.Describers.Add(DescribeStory);
		}

		static string Locate(string path)
		{
			return Path.GetFullPath(File.Exists(path) ? path : Path.Combine(EngineHost.ResourceRoot, path));
		}

		/// <summary>With a script given: the game scene, one frame for its modules to start, then the script; false without one.</summary>
		public static bool PlayScript()
		{
			if (s_script == null)
				return false;
			SceneManager.LoadScene(GlobalSceneManager.GAME_SCENE);
			EngineHost.RunFrame(1f / 60f);
			// Assets are read from the canvas' folder (or the script's, without a canvas).
			string folder = Path.GetDirectoryName(s_canvas ?? s_script);
			EditorResProvider.m_urlPrefix = folder + Path.DirectorySeparatorChar;
			ResourcesProvider.provider = new EditorResProvider();
			GameManager.Instance.StartWithScript(File.ReadAllText(s_script),
				s_canvas == null ? null : Path.GetFileName(s_canvas), 1, 1);
			return true;
		}

		/// <summary>The game scene: the camera rig, the canvas, the scene modules and the in-game UI.</summary>
		public static void Build()
		{
			var rig = new GameObject("CameraManager");
			var manager = rig.AddComponent<CameraManager>();
			string[] cameras = { "BackgroundCamera", "CharacterCamera", "ForegroundCamera", "OverallCamera" };
			for (int i = 0; i < cameras.Length; i++)
			{
				var go = new GameObject(cameras[i]) { layer = 8 + i };
				go.transform.SetParent(rig.transform, false);
				go.transform.localPosition = new Vector3(0, 0, -10);
				var cam = go.AddComponent<Camera>();
				cam.orthographicSize = 5.4f;
				go.AddComponent<Grayscale>().enabled = false;
				go.AddComponent<SepiaTone>().enabled = false;
				Set(manager, cameras[i], cam);
			}
			rig.transform.GetChild(0).gameObject.tag = "MainCamera";
			var canvas = new GameObject("CanvasManager").AddComponent<CanvasManager>();
			foreach (var m in new[] { "Sepia", "GrayScale", "SpriteDefault", "ColorOnly", "Scroll", "Displace" })
				Set(canvas, m + "Material", new Material(Shader.Find("Sprites/" + m)));
			var modules = new GameObject("Modules");
			modules.AddComponent<CanvasModule>();
			modules.AddComponent<CameraModule>();
			modules.AddComponent<BackgroundModule>();
			modules.AddComponent<CharacterModule>();
			modules.AddComponent<SoundModule>();
			modules.AddComponent<UIModule>();
			modules.AddComponent<CommonModule>();
			modules.AddComponent<SteamModule>();
			var ui = new GameObject("GameUIManager");
			Scenes.AddTouchParticles(ui);
			ui.AddComponent<GameUIManager>();
			new GameObject("EditorInteractManager").AddComponent<EditorInteractManager>();
		}

		/// <summary>A serialized field, as the scene file would set it.</summary>
		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}

		/// <summary>Where the story stands, and what each sound plays.</summary>
		static string DescribeStory(GameObject go)
		{
			var engine = go.GetComponent<CommandEngine>();
			if (engine != null && engine.Thread != null)
				return string.Format("[story command {0} {1}]", engine.Thread.CommandId, engine.Thread.STATUS);
			var source = go.GetComponent<AudioSource>();
			if (source != null && source.clip != null)
				return string.Format(CultureInfo.InvariantCulture, "[sound {0}{1} volume {2:0.##}{3}]", source.clip.name,
					source.loop ? " loop" : "", source.volume, source.isPlaying ? "" : " stopped");
			return null;
		}
	}
}

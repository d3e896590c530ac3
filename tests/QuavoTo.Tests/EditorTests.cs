/*
 * Sends JSON messages to EditorInteractManager.InstantMessage as the external editor would, and
 * checks the replies along with the text box and canvas objects they produce. Each test gets a
 * fresh engine with the game scene loaded and its own temporary directory, which Dispose deletes.
 * Packs are zip files written there holding a manifest, two chapter scripts, a canvas and two
 * PNGs, with some entries optionally wrapped as asset packs. A Start message loads a pack,
 * manifest or script and runs the command thread, and the tests then run a few frames before
 * reading Thread.CommandId or the shown text. The last tests drive EditorPreview directly, feeding
 * it mouse input one frame at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using QuavoTo;
using QuavoTo.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace QuavoTo.Tests
{
	/// <summary>The editor bridge (EditorInteractManager.InstantMessage, as the external editor sends it) and the preview.</summary>
	public class EditorTests : IDisposable
	{
		/// <summary>
		/// Commands are numbered from 1 by line: 2 adds the door, 3 is the first speech line and 4
		/// is the narration, which the tests that start at a command rely on.
		/// </summary>
		const string Script = "background(room)\ncanvas_add(door, door)\nAlice: Hello.\n: The door creaks.\nAlice: Bye.\n";
		/// <summary>
		/// A 1920x1080 canvas with the room filling the bg layer and a 200x400 door centred at
		/// (960, 540), where the preview drags begin.
		/// </summary>
		const string Canvas = "<canvas w=\"1920\" h=\"1080\">"
			+ "<layer name=\"bg\" camera=\"background\"/><layer name=\"chara\" camera=\"character\"/>"
			+ "<image name=\"room\" path=\"room.png\" layer=\"bg\" w=\"1920\" h=\"1080\" px=\"0\" py=\"0\"/>"
			+ "<image name=\"door\" path=\"door.png\" layer=\"chara\" x=\"960\" y=\"540\" w=\"200\" h=\"400\"/></canvas>";
		/// <summary>
		/// One episode with two chapters sharing canvas.xml; chapter 1's asset hashes (h1, hc, hr,
		/// hd) are the names the downloaded-drama test stores files under.
		/// </summary>
		const string Manifest = "<manifest name=\"Test\" package=\"test.pkg\"><episodes><episode id=\"1\"><chapters>"
			+ "<chapter id=\"1\" path=\"ep1/ch1.txt\" canvas=\"canvas.xml\"><assets><asset hash=\"h1\" path=\"ep1/ch1.txt\"/><asset hash=\"hc\" path=\"canvas.xml\"/>"
			+ "<asset hash=\"hr\" path=\"room.png\"/><asset hash=\"hd\" path=\"door.png\"/></assets></chapter>"
			+ "<chapter id=\"2\" path=\"ep1/ch2.txt\" canvas=\"canvas.xml\"><assets><asset hash=\"h2\" path=\"ep1/ch2.txt\"/></assets></chapter>"
			+ "</chapters></episode></episodes></manifest>";

		/// <summary>
		/// A GUID-named directory keeps each test's packs apart.
		/// </summary>
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "quavoto-editor-" + Guid.NewGuid().ToString("N"));
		EditorInteractManager m_eim;

		public EditorTests()
		{
			EngineHost.Reset();
			EngineHost.ResourceRoot = TestFiles.SourceResources();
			Directory.CreateDirectory(m_dir);
			EngineHost.RegisterScene(GlobalSceneManager.GAME_SCENE, QuavoTo.Player.GameScene.Build);
			// The scene is built on the next frame, and only then does GameManager.Instance exist.
			SceneManager.LoadScene(GlobalSceneManager.GAME_SCENE);
			EngineHost.RunFrame(1f / 60f);
			GameManager.Instance.PlayerName = "P";
			m_eim = EditorInteractManager.Instance;
		}

		public void Dispose()
		{
			Directory.Delete(m_dir, true);
		}

		/// <summary>
		/// Returns the reply as InstantMessage gives it: a JSON string, an empty string or null.
		/// </summary>
		string Send(string json)
		{
			return m_eim.InstantMessage(json);
		}

		/// <summary>
		/// Scripts and manifests travel inside messages as base64 of their UTF-8 bytes.
		/// </summary>
		static string B64(string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>
		/// Wraps text in an asset pack through AssetPack.Write and returns the bytes, ready to be a
		/// zip entry or a hash-named file.
		/// </summary>
		static byte[] Gadp(string name, string text)
		{
			var ms = new MemoryStream();
			AssetPack.Write(new BinaryWriter(ms), name, Encoding.UTF8.GetBytes(text));
			return ms.ToArray();
		}

		/// <summary>A zip pack as a user makes one: the manifest under the given name, chapter scripts, the canvas, its images.</summary>
		string Pack(string manifestName, bool gadp)
		{
			var files = new Dictionary<string, byte[]>
			{
				{ "ep1/ch1.txt", Encoding.UTF8.GetBytes(Script) },
				{ "ep1/ch2.txt", Encoding.UTF8.GetBytes("Bob: Chapter two.\n") },
				{ "canvas.xml", Encoding.UTF8.GetBytes(Canvas) },
				{ "room.png", TestFiles.Png(32, 18) },
				{ "door.png", TestFiles.Png(20, 40) },
			};
			// With no manifest name no manifest entry is written; with gadp the manifest and
			// chapter one's script are both stored as asset packs while every other file stays
			// plain.
			if (manifestName != null)
				files[manifestName] = gadp ? Gadp(manifestName, Manifest) : Encoding.UTF8.GetBytes(Manifest);
			if (gadp)
				files["ep1/ch1.txt"] = Gadp("ep1/ch1.txt", Script);
			// Named after the manifest entry, so the theory's three cases write three different
			// files.
			string path = Path.Combine(m_dir, (manifestName ?? "none") + ".zip");
			using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				foreach (var f in files)
				{
					using (var s = zip.CreateEntry(f.Key).Open())
						s.Write(f.Value, 0, f.Value.Length);
				}
			}
			return path;
		}

		string StartPack(string extra = "")
		{
			// Backslashes in the path are doubled so it stays a valid JSON string; extra is raw
			// JSON inserted before the closing brace, such as ",\"chapter\":1".
			return Send("{\"cmd_\":\"Start\",\"pack\":\"" + Pack("manifest.xml", false).Replace("\\", "\\\\") + "\"" + extra + "}");
		}

		/// <summary>
		/// The command thread of whichever engine is running now; the tests read its CommandId.
		/// </summary>
		static CommandThread Thread
		{
			get { return GameManager.Instance.Engine.Thread; }
		}

		[Fact]
		public void RepliesCarryTheRequestIdOrNothing()
		{
			// With a requestID the reply echoes it alongside success plus result or error; without
			// one the reply is empty; a message lacking cmd_, or text that is not JSON, gets null.
			Assert.Equal("{ \"requestID\" : \"7\", \"success\" : true, \"result\" : \"Pong\" }", Send("{\"cmd_\":\"Ping\",\"requestID\":\"7\"}"));
			Assert.Equal(string.Empty, Send("{\"cmd_\":\"Ping\"}"));
			// Before any Start no canvas is held, so canvas queries fail.
			Assert.Equal("{ \"requestID\" : \"8\", \"success\" : false, \"error\" : \"Canvas not loaded\" }",
				Send("{\"cmd_\":\"GetCanvasTypes\",\"requestID\":\"8\"}"));
			Assert.Null(Send("{\"requestID\":\"9\"}"));
			Assert.Null(Send("not json"));
		}

		/// <summary>
		/// The manifest may be named .xml, stored as an asset pack under .gadp, or have no
		/// extension; Start has to find it in all three cases.
		/// </summary>
		[Theory]
		[InlineData("manifest.xml", false)]
		[InlineData("manifest.gadp", true)]
		[InlineData("manifest", false)]
		public void StartFromAZipPackPlaysTheManifestChapter(string manifestName, bool gadp)
		{
			Send("{\"cmd_\":\"Start\",\"pack\":\"" + Pack(manifestName, gadp).Replace("\\", "\\\\") + "\",\"episode\":1,\"chapter\":1}");
			Assert.True(GameManager.Instance.IsInGame);
			EngineHost.RunFrames(3);
			// After three frames the thread is on command 3, the first speech line, with the door
			// already added by command 2.
			Assert.Equal(3, Thread.CommandId);
			Assert.Equal("Hello.", GameUIManager.Instance.GameText.context.text);
			Assert.NotNull(GameObject.Find("door"));
			Assert.Equal(1, GameManager.Instance.LoadedSaveData.EpisodeId);
		}

		[Fact]
		public void StartPicksTheManifestChapterAndCommand()
		{
			StartPack(",\"episode\":1,\"chapter\":2");
			EngineHost.RunFrames(2);
			Assert.Equal("Chapter two.", GameUIManager.Instance.GameText.context.text);
			// A Start without a pack reuses the loaded manifest; the door exists even though the
			// thread starts at command 5, after the command that adds it.
			Send("{\"cmd_\":\"Start\",\"chapter\":1,\"command\":5}");
			EngineHost.RunFrames(2);
			Assert.Equal(5, Thread.CommandId);
			Assert.NotNull(GameObject.Find("door"));
			// the chapter's canvas is held for the editor's queries and for a script started without canvasURL
			Assert.Contains("\"success\" : true", Send("{\"cmd_\":\"GetCanvasTypes\",\"requestID\":\"1\",\"namesOnly\":true}"));
			// A base64 script given without canvasURL plays against the canvas held from the
			// chapter.
			Send("{\"cmd_\":\"Start\",\"scriptBase64\":\"" + B64(": Again.") + "\"}");
			EngineHost.RunFrames(2);
			Assert.Equal("Again.", GameUIManager.Instance.GameText.context.text);
		}

		[Fact]
		public void LoadManifestBase64IsPlayedByTheNextStart()
		{
			// A pack with no manifest entry does not put the game in play.
			Send("{\"cmd_\":\"Start\",\"pack\":\"" + Pack(null, false).Replace("\\", "\\\\") + "\"}");
			Assert.False(GameManager.Instance.IsInGame);
			// The manifest sent alone is used by the next Start, and its chapter's files still
			// come from the pack given earlier.
			Send("{\"cmd_\":\"LoadManifestBase64\",\"manifest\":\"" + B64(Manifest) + "\"}");
			Send("{\"cmd_\":\"Start\",\"chapter\":2}");
			EngineHost.RunFrames(2);
			Assert.Equal("Chapter two.", GameUIManager.Instance.GameText.context.text);
		}

		[Fact]
		public void GameResProviderReadsADownloadedDramaByHash()
		{
			// the drama's files kept under their hashes (the script as an asset pack), the manifest naming them by path
			var files = new Dictionary<string, byte[]> { { "h1", Gadp("ep1/ch1.txt", Script) }, { "hc", Encoding.UTF8.GetBytes(Canvas) },
				{ "hr", TestFiles.Png(32, 18) }, { "hd", TestFiles.Png(20, 40) } };
			foreach (var f in files)
				Assert.True(FileIOManager.Instance.Write(GameManager.ToDramaAssetPath(f.Key), f.Value));
			// This provider resolves a path through the manifest's asset hashes, so ep1/ch1.txt is
			// read from file h1 and unpacked.
			ResourcesProvider.provider = new GameResProvider();
			Send("{\"cmd_\":\"LoadManifestBase64\",\"manifest\":\"" + B64(Manifest) + "\"}");
			Send("{\"cmd_\":\"Start\",\"chapter\":1}");
			EngineHost.RunFrames(3);
			Assert.Equal("Hello.", GameUIManager.Instance.GameText.context.text);
			// The door's sprite, read from file hd, sits under the canvas's
			// layer<chara>/camera/door/image/door hierarchy.
			Assert.NotNull(GameObject.Find("CanvasManager/layer<chara>/camera/door/image/door").GetComponent<SpriteRenderer>().sprite);
			Assert.Equal("test.pkg", GameManager.Instance.LoadedDramaData.PackageName);
		}

		[Fact]
		public void StartWithAScriptKeepsItsCanvasForLaterStarts()
		{
			StartPack();
			// An explicit script URL and canvas URL override the manifest's chapter.
			Send("{\"cmd_\":\"Start\",\"scriptURL\":\"ep1/ch2.txt\",\"canvasURL\":\"canvas.xml\"}");
			EngineHost.RunFrames(2);
			Assert.Equal("Chapter two.", GameUIManager.Instance.GameText.context.text);
			// The canvas from the previous Start is kept, so the room appears even though the
			// thread begins at command 4, past the background command.
			Send("{\"cmd_\":\"Start\",\"scriptBase64\":\"" + B64(Script) + "\",\"command\":4}");
			EngineHost.RunFrames(2);
			Assert.Equal(4, Thread.CommandId);
			Assert.Equal("The door creaks.", GameUIManager.Instance.GameText.context.text);
			Assert.NotNull(GameObject.Find("room"));

			// With a type filter each entry carries its id and a variables array; namesOnly
			// returns null variables.
			string types = Send("{\"cmd_\":\"GetCanvasTypes\",\"requestID\":\"1\",\"type\":\"image\"}");
			Assert.Contains("\"id\":\"door\"", types);
			Assert.Contains("\"variables\":[", types);
			Assert.Contains("\"variables\":null", Send("{\"cmd_\":\"GetCanvasTypes\",\"requestID\":\"1\",\"namesOnly\":true}"));
		}

		[Fact]
		public void StopPauseKeysAndUrlPrefix()
		{
			StartPack(",\"chapter\":1");
			// Stop leaves the game and drops the engine altogether.
			Send("{\"cmd_\":\"Stop\"}");
			Assert.False(GameManager.Instance.IsInGame);
			Assert.Null(GameManager.Instance.Engine);

			// Pause with no paused field stops time, and paused false sets timeScale back to 1.
			Send("{\"cmd_\":\"Pause\"}");
			Assert.Equal(0f, Time.timeScale);
			Send("{\"cmd_\":\"Pause\",\"paused\":false}");
			Assert.Equal(1f, Time.timeScale);

			// Each OnKey sets the static modifier flags that the preview's drag handling reads.
			Send("{\"cmd_\":\"OnKey\",\"shift\":true,\"ctrl\":false}");
			Assert.True(EditorInteractManager.ShiftButton);
			Assert.False(EditorInteractManager.CtrlButton);
			Send("{\"cmd_\":\"OnKey\",\"shift\":false}");
			Assert.False(EditorInteractManager.ShiftButton);

			File.WriteAllText(Path.Combine(m_dir, "note.txt"), "from the editor");
			// The trailing slash matters: EditorResProvider puts the prefix before relative paths,
			// so note.txt resolves to the file in this test's directory.
			Send("{\"cmd_\":\"SetURLPrefix\",\"prefix\":\"" + (m_dir + "/").Replace("\\", "\\\\") + "\"}");
			ResourcesProvider.provider = new EditorResProvider();
			Assert.Equal("from the editor", ResourcesProvider.LoadText("note.txt"));
			// The prefix is a static field, so it is cleared by hand after the check.
			EditorResProvider.m_urlPrefix = null;
		}

		[Fact]
		public void AuthSignsInThroughNetworkManager()
		{
			using (var server = new GameServer().Start())
			{
				NetworkManager.ServerUrl = server.Url;
				// Auth sends no reply even when it carries a requestID; the sign-in shows up later
				// as a non-empty access token.
				Assert.Null(Send("{\"cmd_\":\"Auth\",\"requestID\":\"1\"}"));
				TestFiles.RunUntil(() => !string.IsNullOrEmpty(NetworkManager.Instance.AccessToken));
			}
		}

		[Fact]
		public void DebugManagerResetsAndGrantsRubiesThroughTheInputModal()
		{
			using (var server = new GameServer().Start())
			{
				NetworkManager.ServerUrl = server.Url;
				StartPack();
				// Called directly rather than through the debug modal's buttons.
				DebugManager.Instance.InitAsset();
				TestFiles.RunUntil(() => UserDataManager.Instance.UserStatus != null);
				int rubies = UserDataManager.Instance.UserStatus.Ruby;

				DebugManager.Instance.AddRubies();
				const string modal = "GameUIManager/Root/Modals/ModalInput/";
				GameObject.Find(modal + "Input").GetComponent<InputField>().text = "0";
				GameObject.Find(modal + "BtnOK").GetComponent<Button>().onClick.Invoke();
				// The same input modal the debug modal uses; "0" keeps it open and "7" closes it
				// once the grant has gone through.
				Assert.NotNull(GameObject.Find(modal + "Input"));	// not a whole number above zero: the modal stays
				GameObject.Find(modal + "Input").GetComponent<InputField>().text = "7";
				GameObject.Find(modal + "BtnOK").GetComponent<Button>().onClick.Invoke();
				TestFiles.RunUntil(() => UserDataManager.Instance.UserStatus.Ruby != rubies);
				Assert.Equal(rubies + 7, UserDataManager.Instance.UserStatus.Ruby);
				Assert.Null(GameObject.Find(modal + "Input"));
			}
		}

		[Fact]
		public void SceneStateIsReadAndApplied()
		{
			StartPack();
			Send("{\"cmd_\":\"Start\",\"scriptURL\":\"ep1/ch1.txt\",\"canvasURL\":\"canvas.xml\"}");
			EngineHost.RunFrames(2);
			// The result is a JSON object embedded in the reply.
			string state = Send("{\"cmd_\":\"GetSceneState\",\"requestID\":\"s\"}");
			Assert.StartsWith("{ \"requestID\" : \"s\", \"success\" : true, \"result\" : {", state);
			Assert.Contains("door", state);
			string applied = Send("{\"cmd_\":\"GetAppliedSceneState\",\"requestID\":\"s\"}");
			Assert.Contains("door", applied);
			// "\"result\" : " is 11 characters long; the substring also drops the closing " }" so
			// that only the state object remains.
			int at = state.IndexOf("\"result\" : ") + 11;
			string json = state.Substring(at, state.Length - at - 2);

			// clear() removes every canvas object, including the door.
			Send("{\"cmd_\":\"Start\",\"scriptBase64\":\"" + B64("clear()\n: Empty.\n") + "\"}");
			EngineHost.RunFrames(2);
			Assert.Null(GameObject.Find("door"));
			// Applying the saved state brings the door back.
			Send("{\"cmd_\":\"ApplySceneState\",\"state\":" + json + "}");
			EngineHost.RunFrames(2);
			Assert.NotNull(GameObject.Find("door"));
			// With force the given state replaces the scene, so a state naming nodoor leaves no
			// door.
			Send("{\"cmd_\":\"ApplySceneState\",\"force\":true,\"state\":" + json.Replace("door", "nodoor") + "}");
			EngineHost.RunFrames(2);
			Assert.Null(GameObject.Find("door"));
		}

		[Fact]
		public void ParseScriptFromTextAssetOrUrl()
		{
			StartPack(",\"chapter\":1");
			// The result is a JSON array of commands, each wrapped in an object keyed by its
			// command type; inline text, an asset and a URL all give identical output.
			string fromText = Send("{\"cmd_\":\"ParseScript\",\"requestID\":\"p\",\"textBase64\":\"" + B64(Script) + "\"}");
			Assert.Contains("[{\"FuncCommand\":{", fromText);
			Assert.Contains("{\"ContentCommand\":{", fromText);
			Assert.Contains("\"Text\":\"The door creaks.\"", fromText);
			Assert.Equal(fromText, Send("{\"cmd_\":\"ParseScript\",\"requestID\":\"p\",\"asset\":\"ep1/ch1.txt\"}"));
			Assert.Equal(fromText, Send("{\"cmd_\":\"ParseScript\",\"requestID\":\"p\",\"url\":\"ep1/ch1.txt\"}"));

			Assert.EndsWith("\"error\" : \"unable to read file\" }", Send("{\"cmd_\":\"ParseScript\",\"requestID\":\"p\",\"url\":\"nothing.txt\"}"));
			// An unknown asset together with an unreadable URL fails with the same error as a bad
			// URL alone.
			Assert.EndsWith("\"error\" : \"unable to read file\" }",
				Send("{\"cmd_\":\"ParseScript\",\"requestID\":\"p\",\"asset\":\"unknown.txt\",\"url\":\"nothing.txt\"}"));
			// The parser refuses this choice block, and the reply carries its own error.
			Assert.EndsWith("\"error\" : \"unable to parse script\" }",
				Send("{\"cmd_\":\"ParseScript\",\"requestID\":\"p\",\"textBase64\":\"" + B64("choice()\noption(A)\n: a\n") + "\"}"));
		}

		[Fact]
		public void GetAssetsListNamesWhatTheScriptAndCanvasUse()
		{
			// The script names music, a sound effect and a voice as well as canvas objects.
			string script = "background(room)\ncanvas_add(d, door)\nbgm(music.ogg)\nse(knock.wav)\nAlice.speak(v1.ogg)\n";
			// no canvas held yet, none given
			Assert.EndsWith("\"error\" : \"Canvas not found\" }", Send("{\"cmd_\":\"GetAssetsList\",\"requestID\":\"a\",\"scriptBase64\":\"" + B64(script) + "\"}"));
			StartPack();
			string list = Send("{\"cmd_\":\"GetAssetsList\",\"requestID\":\"a\",\"scriptBase64\":\"" + B64(script) + "\",\"canvasURL\":\"canvas.xml\"}");
			// Audio files come first in script order, then the canvas images in use, then the
			// canvas file itself.
			Assert.Equal("{ \"requestID\" : \"a\", \"success\" : true, \"result\" : [\"music.ogg\",\"knock.wav\",\"v1.ogg\",\"room.png\",\"door.png\",\"canvas.xml\"] }", list);
		}

		[Fact]
		public void PreviewJumpsToACommandAndMovesObjectsAndCamera()
		{
			StartPack();
			// Loaded after StartPack, through the provider that is active at that point.
			var canvas = new CanvasData();
			Assert.True(canvas.Load("canvas.xml"));
			var preview = new EditorPreview();
			preview.SetScript(Script);
			preview.Init(canvas);
			preview.Jump(4);
			EngineHost.RunFrames(2);
			Assert.Equal("The door creaks.", GameUIManager.Instance.GameText.context.text);
			Assert.NotNull(GameObject.Find("door"));

			// drag the door 100 px right, then with Shift 50 px up: it moves, then grows
			var start = CanvasManager.GetObjectPosScale("door");
			// The drag starts at the door's centre, (960, 540) on the canvas.
			Drag(preview, new Vector2(960, 540), new Vector2(1060, 540));
			var moved = CanvasManager.GetObjectPosScale("door");
			// Asks only for more than half of the 100 px drag, not an exact position.
			Assert.True(moved.Pos.x > start.Pos.x + 50);
			Send("{\"cmd_\":\"OnKey\",\"shift\":true}");
			// With Shift held, a vertical drag changes the scale and leaves the position alone.
			Drag(preview, new Vector2(1060, 540), new Vector2(1060, 590));
			Send("{\"cmd_\":\"OnKey\",\"shift\":false}");
			Assert.True(CanvasManager.GetObjectPosScale("door").Scale > moved.Scale);
			Assert.Equal(moved.Pos, CanvasManager.GetObjectPosScale("door").Pos);

			// dragging empty space pans the camera, the wheel zooms it
			Drag(preview, new Vector2(100, 100), new Vector2(200, 100));
			Assert.NotEqual(0f, CanvasManager.CameraPos.x);
			// One wheel step takes the camera scale from 1 to 1.25, checked to three decimal
			// places.
			EngineHost.AddWheel(1f);
			EngineHost.RunFrame(1f / 60f);
			preview.Update();
			Assert.Equal(1.25f, CanvasManager.CameraScale, 3);

			// SetText replaces the shown line directly, without any script command.
			preview.SetText("Alice", "Edited.");
			Assert.Equal("Edited.", GameUIManager.Instance.GameText.context.text);
			preview.HideTextBox(true);
			Assert.False(GameUIManager.Instance.GameText.gameObject.activeSelf);
			preview.HideTextBox(false);
			Assert.True(GameUIManager.Instance.GameText.gameObject.activeSelf);
			// Finish removes the objects the preview placed on the canvas.
			preview.Finish();
			Assert.Null(GameObject.Find("door"));
		}

		[Fact]
		public void PreviewIgnoresARefusedScriptAndPlaysTheNextOne()
		{
			StartPack();
			var canvas = new CanvasData();
			Assert.True(canvas.Load("canvas.xml"));
			var preview = new EditorPreview();
			preview.Init(canvas);
			// An if with no end is refused and ignored; the script set next plays, and only one
			// preview thread exists.
			preview.SetScript("if(a == 1)\n: never\n");
			preview.SetScript(Script);
			preview.Jump(4);
			EngineHost.RunFrames(2);
			Assert.Equal("The door creaks.", GameUIManager.Instance.GameText.context.text);
			Assert.Single(m_eim.GetComponentsInChildren<V1.CommandThreadV1>());	// one preview thread plays
		}

		/// <summary>
		/// Press, move and release each take one engine frame and then a call to preview.Update,
		/// which reads the input the frame left behind.
		/// </summary>
		static void Drag(EditorPreview preview, Vector2 from, Vector2 to)
		{
			EngineHost.SetMousePosition(from.x, from.y);
			EngineHost.SetMouseButton(0, true);
			EngineHost.RunFrame(1f / 60f);
			preview.Update();
			EngineHost.SetMousePosition(to.x, to.y);
			EngineHost.RunFrame(1f / 60f);
			preview.Update();
			EngineHost.SetMouseButton(0, false);
			EngineHost.RunFrame(1f / 60f);
			preview.Update();
		}
	}
}

/*
 * Tests of the canvas system. XML canvases are loaded from an in-memory file provider, script
 * commands are passed to the canvas, camera and background modules as the command thread would
 * pass them, and the scene objects built from them are checked by name, order, position and
 * colour. The constructor resets the engine and scene state, fills the provider with canvases,
 * includes, PNGs, a keyframe animation and DragonBones data, builds the game scene, loads
 * canvas.xml and runs one 0.25 s frame. Most tests run frames of 0.25 s, so times are traced in
 * quarter seconds. The helpers find object roots under each layer's camera, list what an object
 * shows, read draw order from z, and compare floats within 0.01.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using DragonBones;
using QuavoTo;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;
using Object = UnityEngine.Object;

namespace QuavoTo.Tests
{
	public class CanvasTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts from a fresh file map.
		/// </summary>
		readonly TestFiles.MemoryProvider m_files = new TestFiles.MemoryProvider();

		/// <summary>
		/// The bg layer has influence 0.5. hero has a head anchor at (10, 800) and a cloth parts
		/// node whose default is uniform. The fx node holds one node of each timed kind (animation,
		/// scroll, breath, sequence, cameraalpha) that the tests step through.
		/// </summary>
		const string Canvas = @"<canvas w='1920' h='1080'>
  <include path='parts/common.xml'/>
  <layer name='chara' camera='character'/>
  <layer name='bg' camera='background' influence='0.5'/>
  <bg name='room' as='image' path='img/full.png' w='1920' h='1080' px='0' py='0'/>
  <card name='card' as='image' path='img/half.png' w='400' h='400'/>
  <hero name='hero' layer='chara'>
    <anchor name='head' x='10' y='800'/>
    <parts name='cloth' default='uniform'>
      <image name='uniform' path='img/half.png' w='100' h='100'/>
      <image name='casual' path='' w='50' h='50'/>
    </parts>
    <text name='label' text='Hero' size='32' y='950'/>
  </hero>
  <doll name='doll' layer='chara'>
    <dragonbones name='body' path='chr/doll_ske.json' armature='Armature' animation='idle' slotTags='face:angry'/>
    <dragonbonestags name='tags' target='body' tags='hair:short'/>
  </doll>
  <fx name='fx' layer='bg'>
    <wobble name='wobble' as='animation' path='anim/up.xml'><image name='w1' path='' w='10' h='10'/></wobble>
    <sea name='sea' as='scroll' speedx='0.5'><image name='water' path='img/half.png' w='10' h='10'/></sea>
    <chest name='chest' as='breath' heightmap='img/half.png' weightRX='4'><image name='torso' path='img/half.png' w='10' h='10'/></chest>
    <blink name='blink' as='sequence' loop='true' times='0.5;0.25'><image name='open' path='' w='10' h='10'/><image name='shut' path='' w='10' h='10'/></blink>
    <sky name='sky' as='cameraalpha' scaleFrom='1' scaleAlphaFrom='1' scaleTo='2' scaleAlphaTo='0'><image name='cloud' path='' w='10' h='10'/></sky>
  </fx>
</canvas>";

		public CanvasTests()
		{
			// Engine first, then the scene state is reset and set up again, before the provider
			// and scene that use them.
			EngineHost.Reset();
			SceneStateManager.ResetState();
			SceneStateManager.Init();
			// Every load below reads through this static provider.
			ResourcesProvider.provider = m_files;
			m_files.Add("canvas.xml", Canvas);
			// common.xml names more/deep.xml, and that file is stored as parts/more/deep.xml: an
			// include is looked up from the including file's folder.
			m_files.Add("parts/common.xml", "<canvas w='1' h='1'><include path='more/deep.xml'/><layer name='front' camera='foreground'/><box name='box' as='image' path='img/half.png' w='200' h='200'/></canvas>");
			m_files.Add("parts/more/deep.xml", "<canvas><deep name='deep' as='image' path='' w='10' h='10'/></canvas>");
			m_files.map["img/full.png"] = TestFiles.Png(4, 4, (x, y) => 0x808080ff);
			// The left two of four columns are set and the right two are zero. A card spans x 760
			// to 1160 around 960, so only 760 to 960 is solid for hit tests.
			m_files.map["img/half.png"] = TestFiles.Png(4, 4, (x, y) => x < 2 ? 0xff0000ffu : 0);
			m_files.map["chr/doll_tex.png"] = TestFiles.Png(4, 4, (x, y) => 0xffffffff);
			// Over 1 s the position goes from y 0 to 100 and alpha from 0 to 1, without looping;
			// at 0.5 s that is y 50 and alpha 0.5.
			m_files.Add("anim/up.xml", "<animation loop='false'><curve name='pos' type='vec2'><k t='0' x='0' y='0'/><k t='1' x='0' y='100'/></curve>"
				+ "<curve name='alpha' type='float'><k t='0' v='0'/><k t='1' v='1'/></curve></animation>");
			m_files.Add("chr/doll_tex.json", "{\"name\":\"doll\",\"imagePath\":\"doll_tex.png\",\"width\":4,\"height\":4}");
			// The face and hair slots each have two displays, so index 1 is face_angry or
			// hair_short. idle has playTimes 0 and loops. wave lasts 5 frames at frameRate 10, so
			// 0.5 s. The speak_* animations serve lip sync.
			m_files.Add("chr/doll_ske.json", "{\"frameRate\":10,\"name\":\"doll\",\"armature\":[{\"name\":\"Armature\",\"slot\":[{\"name\":\"face\"},{\"name\":\"hair\"}],"
				+ "\"skin\":[{\"name\":\"\",\"slot\":[{\"name\":\"face\",\"display\":[{\"name\":\"face_smile\"},{\"name\":\"face_angry\"}]},{\"name\":\"hair\",\"display\":[{\"name\":\"hair_long\"},{\"name\":\"hair_short\"}]}]}],"
				+ "\"animation\":[{\"name\":\"idle\",\"duration\":10,\"playTimes\":0},{\"name\":\"wave\",\"duration\":5},{\"name\":\"speak_min\",\"playTimes\":0},{\"name\":\"speak_max\",\"playTimes\":0},{\"name\":\"speak_stop\"}]}]}");
			// Builds the scene so CanvasManager, the cameras and the modules exist before the
			// canvas loads.
			QuavoTo.Player.GameScene.Build();
			Assert.True(CanvasManager.Load("canvas.xml"));
			EngineHost.RunFrame(0.25f);
		}

		/// <summary>One script command, as the command thread hands it to the modules, then the state applied.</summary>
		static void Run(string cmd, params string[] args)
		{
			// The command goes to each module in turn and stops at the first that returns true.
			foreach (CommandResponder r in new CommandResponder[] { CanvasModule.Instance, CameraModule.Instance, BackgroundModule.Instance })
				if (r.ApplyCommandToState(cmd, args.ToList(), SceneStateManager.GetState(), null))
					break;
			// The state is applied and the canvas load run at once, so the scene reflects the
			// command without a frame.
			SceneStateManager.ApplyState(null);
			CanvasManager.ApplyLoad();
		}

		/// <summary>
		/// An object's root is a child of a transform named "camera" under its layer. Inactive ones
		/// are included.
		/// </summary>
		static IEnumerable<Transform> ObjectRoots(string name) =>
			EngineHost.SceneRoots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Where(t => t.name == name && t.parent != null && t.parent.name == "camera");

		/// <summary>Names of the shown sprites and texts of an object.</summary>
		static string[] Shown(string name) => ObjectRoots(name).SelectMany(t => t.GetComponentsInChildren<Renderer>()).Select(r => r.name).OrderBy(n => n).ToArray();

		/// <summary>
		/// First throws when no part of that name exists, which fails the test.
		/// </summary>
		static T Part<T>(string obj, string part) where T : Component => ObjectRoots(obj).SelectMany(t => t.GetComponentsInChildren<T>(true)).First(c => c.name == part);

		/// <summary>Object names back to front, from their draw depth in a layer.</summary>
		static string[] Order(string layer) => GameObject.Find("CanvasManager/layer<" + layer + ">/camera").transform.Cast<Transform>()
			.OrderByDescending(t => t.localPosition.z).Select(t => t.name).ToArray();

		/// <summary>
		/// A tolerance of 0.01 absorbs float error from eases and frame sums.
		/// </summary>
		static void Near(float expected, float actual) => Assert.True(Math.Abs(expected - actual) < 0.01f, $"expected {expected}, got {actual}");
		static void Near(Vector2 expected, Vector2 actual) { Near(expected.x, actual.x); Near(expected.y, actual.y); }

		[Fact]
		public void CanvasLoadsIncludesFirstAndLayersInCameraOrder()
		{
			var data = new CanvasData();
			Assert.True(data.Load("canvas.xml"));
			// Includes are listed deepest first: deep.xml, which common.xml includes, comes before
			// common.xml.
			Assert.Equal(new[] { "parts/more/deep.xml", "parts/common.xml" }, data.Includes);
			// Generated ids starting with _ID# are left out. The file's own nodes come before the
			// included ones, though the includes load first.
			Assert.Equal(new[] { "room", "card", "hero", "doll", "fx", "box", "deep" }, data.Nodes.Select(n => n.id).Where(id => !id.StartsWith("_ID#")));
			// The width is canvas.xml's own 1920, not the included file's 1.
			Assert.Equal(1920, data.Width);
			Assert.Equal(new[] { "chara", "bg", "front" }, data.Layers.Select(l => l.name));
			Assert.Equal(0.5f, data.Layers[1].influence);
			// Child 0 of hero is its anchor, and child 1, the parts node, loads as Variants.
			Assert.IsType<CanvasData.Variants>(data.GetNode("hero").children[1]);
			// The layer objects follow their cameras' order (background, character, foreground),
			// not the order they are declared in.
			Assert.Equal(new[] { "layer<bg>", "layer<chara>", "layer<front>" },
				GameObject.Find("CanvasManager").transform.Cast<Transform>().Select(t => t.name));

			// saved with ToXml, the canvas holds the included nodes itself and loads again
			m_files.Add("saved.xml", data.ToXml());
			var saved = new CanvasData();
			Assert.True(saved.Load("saved.xml"));
			Assert.Equal(new[] { "room", "card", "hero", "doll", "fx", "box", "deep" }, saved.Nodes.Select(n => n.id).Where(id => !id.StartsWith("_ID#")));
			Assert.Equal(new[] { "chara", "bg", "front" }, saved.Layers.Select(l => l.name));

			m_files.Add("bad.xml", "<canvas w='10' h='10'><include path='missing.xml'/></canvas>");
			// A missing include makes both the data load and CanvasManager.Load report failure.
			Assert.False(data.Load("bad.xml"));
			Assert.False(CanvasManager.Load("bad.xml"));
		}

		[Fact]
		public void CanvasFractionsReadAndWriteAlikeOnACommaDecimalDevice()
		{
			var culture = CultureInfo.CurrentCulture;
			// Under de-DE the decimal mark is a comma. The values must still read as 0.5 after a
			// write and read-back.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var data = new CanvasData();
				Assert.True(data.Load("canvas.xml"));
				m_files.Add("saved.xml", data.ToXml());
				Assert.True(data.Load("saved.xml"));
				Assert.Equal(0.5f, data.Layers[1].influence);
				Assert.Equal(0.5f, ((CanvasData.Scroll)data.GetNode("fx").children[1]).speedx);
				Assert.True(CanvasManager.Load("canvas.xml"));
				Run("canvas_add", "fx", "fx");
				EngineHost.RunFrames(2, 0.25f);
				Assert.Contains("shut", Shown("fx"));	// after the first frame's 0.5 s
			}
			finally
			{
				// Restored in finally so a failed assert does not leave later tests under the
				// German culture.
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ObjectsGoToTheirLayerAndShowImagesAndTexts()
		{
			// Added by type only, the object takes the node's name, room, and goes to the bg
			// layer.
			Run("canvas_add", "type:room");
			Run("canvas_add", "front", "card", "960", "540");
			Run("canvas_add", "hero", "hero", "960", "0");
			Assert.Equal(new[] { "room" }, Order("bg"));
			Assert.Equal(new[] { "front" }, Order("front"));
			Assert.Equal(new[] { "hero" }, Order("chara"));
			var card = Part<SpriteRenderer>("front", "card");
			Assert.Equal("img/half.png", card.sprite.texture.name);
			// The 400x400 card from a 4x4 image gets scale 400 / 4 = 100.
			Assert.Equal(new Vector3(100, 100, 1), card.transform.localScale);
			Near(new Vector2(0, 0), card.bounds.center);
			Near(4f, card.bounds.size.x);
			Assert.Equal("Hero", Part<TextMesh>("hero", "label").text);
			// set_var with "part:value" replaces the label's text.
			Run("canvas_set_var", "hero", "label:Alice");
			Assert.Equal("Alice", Part<TextMesh>("hero", "label").text);
		}

		[Fact]
		public void CanvasCommandsAddSetVarAnimateRemoveAndClear()
		{
			// The "cloth:casual" argument picks the casual variant over the default; the anchor
			// draws nothing, so only casual and label show.
			Run("canvas_add", "hero", "hero", "960", "0", "1", "cloth:casual");
			Assert.Equal(new[] { "casual", "label" }, Shown("hero"));
			Run("canvas_set_var", "hero", "cloth:uniform");
			Assert.Equal(new[] { "label", "uniform" }, Shown("hero"));
			Run("canvas_add", "pin", "card", "posID:hero.head");
			// The pin sits at hero's head: hero x 960 plus anchor x 10 gives 970, and y 0 plus 800
			// gives 800.
			Near(new Vector2(970, 800), CanvasManager.GetObjectPosScale("pin").Pos);
			Run("canvas_animation", "pin", "anim/up.xml", "false");
			EngineHost.RunFrames(2, 0.25f);
			// Halfway through the 1 s animation the pin has risen 50, from 800 to 850.
			Near(new Vector2(970, 850), CanvasManager.GetObjectPosScale("pin").Pos);
			Run("canvas_remove", "pin");
			// ShowObject returns false for a name that no longer exists.
			Assert.False(CanvasManager.ShowObject("pin", true));
			Run("canvas_add", "hero");
			EngineHost.RunFrame(0.25f);
			Assert.Empty(Shown("hero"));
			Run("canvas_add", "a", "card");
			Run("canvas_clear");
			// canvas_clear takes effect by the next frame, leaving the front layer empty.
			EngineHost.RunFrame(0.25f);
			Assert.Empty(Order("front"));
		}

		[Fact]
		public void ReorderMovesObjectsAndTheHitTestPicksTheFrontOne()
		{
			foreach (var n in new[] { "a", "b", "c" })
				Run("canvas_add", n, "card", "960", "540");
			// "a c" gives a, b, c, unchanged from the order of adding.
			Run("canvas_reorder", "a", "c");
			Assert.Equal(new[] { "a", "b", "c" }, Order("front"));
			// before:b after:a moves b just behind a; front:b and back:c move to either end.
			Run("canvas_reorder", "before:b", "after:a");
			Assert.Equal(new[] { "b", "a", "c" }, Order("front"));
			Run("canvas_reorder", "front:b");
			Assert.Equal(new[] { "a", "c", "b" }, Order("front"));
			Run("canvas_reorder", "back:c");
			Assert.Equal(new[] { "c", "a", "b" }, Order("front"));
			// All three cards cover x 900 with solid pixels, so the front-most, b, is hit.
			EngineHost.SetMousePosition(900, 540);
			Assert.Equal("b", CanvasManager.HitTest());
			// One name sends b to the back (b, c, a), so a is hit. ("a", "c") gives b, a, c and c
			// is hit; (null, "b") brings b to the front.
			CanvasManager.Reorder("b");
			Assert.Equal("a", CanvasManager.HitTest());
			CanvasManager.Reorder("a", "c");
			Assert.Equal("c", CanvasManager.HitTest());
			CanvasManager.Reorder(null, "b");
			Assert.Equal("b", CanvasManager.HitTest());

			Run("canvas_add", "back", "room");
			// At x 1000 every card pixel is transparent, so the hit falls through to the full-size
			// room. At 2000, past the 1920 width, nothing is hit.
			EngineHost.SetMousePosition(1000, 540);
			Assert.Equal("back", CanvasManager.HitTest());
			EngineHost.SetMousePosition(2000, 540);
			Assert.Null(CanvasManager.HitTest());
		}

		[Fact]
		public void ObjectsMoveWithEasingAndAreShownFlippedColouredAndGivenEffects()
		{
			Run("canvas_add", "front", "card", "100", "100");
			bool done = false;
			// Moves to (300, 100) with target scale 4 over 1 s. After 0.5 s x is halfway, 200.
			// After 1.25 s the move is done and the callback has run.
			CanvasManager.SetPos("front", new Vector2(300, 100), 4, 1f, () => done = true);
			EngineHost.RunFrames(2, 0.25f);
			Near(new Vector2(200, 100), CanvasManager.GetObjectPosScale("front").Pos);
			Near(2f, CanvasManager.GetObjectPosScale("front").Scale);
			EngineHost.RunFrames(3, 0.25f);
			Assert.True(done);
			Near(new Vector2(300, 100), CanvasManager.GetObjectPosScale("front").Pos);

			var root = ObjectRoots("front").Single();
			CanvasManager.SetFlip("front", true);
			Assert.True(root.localScale.x < 0);
			// The colour is set before the effect, and again after it, to check that the effect
			// keeps it.
			CanvasManager.SetColor("front", new Color(1, 0, 0, 1));
			CanvasManager.SetEffect("front", "sepia");
			var sprite = Part<SpriteRenderer>("front", "card");
			Assert.Equal("Sprites/Sepia", sprite.sharedMaterial.shader.name);
			CanvasManager.SetColor("front", new Color(0, 1, 0, 1));
			// The colour goes on the sprite's own material.
			Assert.Equal(new Color(0, 1, 0, 1), sprite.material.color);
			// The private shared sepia material is read by reflection; it stays white, so the
			// colour did not go onto it.
			var sepia = (Material)typeof(CanvasManager).GetField("SepiaMaterial", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CanvasManager.Instance);
			Assert.Equal(Color.white, sepia.color);
			CanvasManager.ShowObject("front", false);
			Assert.False(sprite.gameObject.activeInHierarchy);

			Run("canvas_add", "hero", "hero");
			// The part name hides only the label; uniform stays shown.
			CanvasManager.ShowObject("hero", false, "label");
			Assert.Equal(new[] { "uniform" }, Shown("hero"));
		}

		[Fact]
		public void KeyframeAnimationsMoveAndFadeTheirNodes()
		{
			Run("canvas_add", "fx", "fx");
			var w1 = Part<SpriteRenderer>("fx", "w1");
			// The wobble node plays up.xml from the start, so its alpha begins at 0; after 0.5 s
			// it is at y 50 and alpha 0.5.
			Near(0f, w1.material.color.a);
			EngineHost.RunFrames(2, 0.25f);
			Near(50f, w1.transform.parent.localPosition.y);
			Near(0.5f, w1.material.color.a);
			bool done = false;
			CanvasManager.SetAnim("fx", "anim/up.xml", 1, 0, () => done = true);
			// FinishAnimations jumps to the end (y 100), but the completion callback only runs on
			// the next frame.
			CanvasManager.FinishAnimations();
			Near(100f, CanvasManager.GetObjectPosScale("fx").Pos.y);
			EngineHost.RunFrame(0.25f);
			Assert.True(done);
		}

		[Fact]
		public void ScrollBreathSequenceAndCameraAlphaNodesRunByTime()
		{
			Run("canvas_add", "fx", "fx");
			var water = Part<SpriteRenderer>("fx", "water");
			var torso = Part<SpriteRenderer>("fx", "torso");
			Assert.Equal("Sprites/Displace", torso.sharedMaterial.shader.name);
			// The breath node's sprite gets the displacement shader with a full (0, 0, 1, 1)
			// heightmap transform, and its offset changes as time runs.
			Assert.Equal(new Vector4(0, 0, 1, 1), torso.material.GetVector("_HTCTransform"));
			var before = torso.material.GetVector("_OffsetRG");
			Assert.Contains("open", Shown("fx"));
			Assert.DoesNotContain("shut", Shown("fx"));
			EngineHost.RunFrames(2, 0.25f);
			// speedx 0.5 over 0.5 s gives an offset of 0.25.
			Near(0.25f, water.material.GetVector("_Offset").x);
			Assert.NotEqual(before, torso.material.GetVector("_OffsetRG"));
			// times 0.5;0.25 shows open for 0.5 s, then shut for 0.25 s, then loops back to open.
			Assert.Contains("shut", Shown("fx"));
			Assert.DoesNotContain("open", Shown("fx"));
			EngineHost.RunFrame(0.25f);
			Assert.Contains("open", Shown("fx"));
			EngineHost.RunFrame(0.25f);
			Assert.Contains("open", Shown("fx"));	// the first frame's 0.5 s again

			// The sky node maps scale 1 to 2 onto alpha 1 to 0, so at camera scale 1.5 its alpha
			// is 0.5.
			Run("camera_move", "0", "0", "1.5");
			EngineHost.RunFrame(0.25f);
			Near(0.5f, Part<SpriteRenderer>("fx", "cloud").color.a);
		}

		[Fact]
		public void DragonBonesNodesPlayAnimationsPickTaggedDisplaysAndLipSync()
		{
			Run("canvas_add", "doll", "doll");
			var armature = Object.FindObjectOfType<UnityArmatureComponent>();
			Assert.Equal("body", armature.name);
			var slots = armature.armature.GetSlots();
			// The canvas's slotTags face:angry and the tags node's hair:short both pick display 1.
			Assert.Equal(1, slots.Single(s => s.name == "face").displayIndex);
			Assert.Equal(1, slots.Single(s => s.name == "hair").displayIndex);
			// idle's playTimes 0 is kept, so it loops.
			Assert.Equal(0, armature.animation.GetStates().Single().playTimes);

			int finished = 0;
			CanvasManager.SetAnim("doll", "wave", 1, 0, () => finished++);
			EngineHost.RunFrame(0.25f);
			// wave's 0.5 s is not over after 0.25 s and is over after 0.5 s.
			Assert.Equal(0, finished);
			EngineHost.RunFrame(0.25f);
			Assert.Equal(1, finished);
			CanvasManager.SetAnim("doll", "wave", 1, 0, () => finished++);
			CanvasManager.FinishAnimations();
			// For a DragonBones node, FinishAnimations runs the callback at once, unlike the
			// keyframe case above.
			Assert.Equal(2, finished);
			CanvasManager.SetAnim("doll", "wave", -1, 0, () => finished++);	// a negative count goes to the end
			Assert.Equal(3, finished);

			var voice = new MemoryStream();
			var w = new BinaryWriter(voice);
			w.Write(0u); w.Write(1u); w.Write((short)10); w.Write((short)2); w.Write(0.2f); w.Write(0.8f);
			m_files.map["voice/a.lip"] = voice.ToArray();
			// Lip sync starts at the first sample, 0.2. After 0.05 s the speak_max weight reads
			// 0.5, between the written 0.2 and 0.8.
			CanvasManager.SetSpeak("doll", "voice/a.lip", 1);
			Func<float> open = () => armature.animation.GetStates().Single(s => s.group == "speak_max").weight;
			Near(0.2f, open());
			EngineHost.RunFrame(0.05f);
			Near(0.5f, open());
		}

		[Fact]
		public void CameraMovesWithTimeEaseAndAnchorAndScalesLayersByInfluence()
		{
			Run("camera_move", "x:100", "y:50", "scale:2");
			// At scale 2 the position reads doubled, (200, 100).
			Near(new Vector2(200, 100), CanvasManager.CameraPos);
			Assert.Equal(2f, CanvasManager.CameraScale);
			var bg = GameObject.Find("CanvasManager/layer<bg>/camera").transform;
			var chara = GameObject.Find("CanvasManager/layer<chara>/camera").transform;
			// The chara layer moves by the whole -200, -100. bg, with influence 0.5, moves half as
			// far and its scale is 1 + (2 - 1) × 0.5 = 1.5.
			Near(new Vector2(-100, -50), bg.localPosition);
			Near(1.5f, bg.localScale.x);
			Near(new Vector2(-200, -100), chara.localPosition);

			Run("camera_move", "0", "0", "1");
			Run("camera_move", "x:100", "time:1", "ease:inquad");
			Assert.False(CameraModule.Instance.IsReady());
			EngineHost.RunFrames(2, 0.25f);
			// With inquad at t = 0.5 the ease gives 0.5² = 0.25, so x is 100 × 0.25 = 25. The
			// module is ready again after the full second.
			Near(25f, CanvasManager.CameraPos.x);
			EngineHost.RunFrames(2, 0.25f);
			Assert.True(CameraModule.Instance.IsReady());
			Near(100f, CanvasManager.CameraPos.x);

			Run("canvas_add", "hero", "hero", "960", "0");
			Run("camera_move", "posID:hero.head");
			// The head is at (970, 800) on the canvas, which is (10, 260) from the centre (960,
			// 540).
			Near(new Vector2(10, 260), CanvasManager.CameraPos);
			Run("canvas_add", "hero", "hero", "1060", "0");
			EngineHost.RunFrame(0.25f);
			// The camera keeps following the anchor: moving hero by 100 moves it to 110 within a
			// frame.
			Near(new Vector2(110, 260), CanvasManager.CameraPos);
		}

		[Fact]
		public void ScreenPointsMapToTheCanvas()
		{
			Near(new Vector2(960, 540), CanvasManager.ScreenToCanvas(new Vector2(960, 540)));
			Near(new Vector2(0, 0), CanvasManager.ScreenToCanvas(new Vector2(0, 0)));
			EngineHost.SetScreenSize(1280, 720);
			EngineHost.RunFrame(0.25f);
			// After a resize and one frame, the 1280x720 corner maps to the 1920x1080 canvas
			// corner, a factor of 1.5.
			Near(new Vector2(1920, 1080), CanvasManager.ScreenToCanvas(new Vector2(1280, 720)));
		}

		[Fact]
		public void BackgroundFadesThroughBlackAndKeepsItsVariablesAndEffect()
		{
			Run("canvas_add", "front", "card");
			Run("background_fade_time", "1");
			Run("background", "room");
			var room = Part<SpriteRenderer>("background", "room");
			// A new background starts black; the module is not ready until the fade ends.
			Assert.Equal(Color.black, room.material.color);
			Assert.False(BackgroundModule.Instance.IsReady());
			// The background sits at depth 0 and the card added earlier at -1, so the card stays
			// in front.
			Assert.Equal(new[] { 0f, -1f }, new[] { "background", "front" }.Select(n => ObjectRoots(n).Single().localPosition.z));
			EngineHost.RunFrame(0.25f);
			// From nothing, the red channel reaches 0.5 after 0.25 s of the 1 s fade time; by 1 s
			// it is white.
			Near(0.5f, room.material.color.r);
			EngineHost.RunFrames(3, 0.25f);
			Assert.True(BackgroundModule.Instance.IsReady());
			Assert.Equal(Color.white, room.material.color);

			Run("background", "hero");
			EngineHost.RunFrames(2, 0.25f);
			// When replacing, room still shows after 0.5 s and hero after 1 s, so the swap falls
			// halfway through the fade.
			Assert.Equal(new[] { "room" }, Shown("background"));
			EngineHost.RunFrames(2, 0.25f);
			Assert.Equal(new[] { "label", "uniform" }, Shown("background"));
			// The variable name and value are separate arguments here, unlike canvas_set_var's
			// "name:value".
			Run("background_set_var", "cloth", "casual");
			EngineHost.RunFrames(2, 0.25f);
			Assert.Equal(new[] { "casual", "label" }, Shown("background"));

			Run("background_effect", "sepia");
			Assert.True(GameObject.Find("CameraManager/BackgroundCamera").GetComponent<SepiaTone>().enabled);
			// background_effect with no argument turns the effect off.
			Run("background_effect");
			Assert.False(GameObject.Find("CameraManager/BackgroundCamera").GetComponent<SepiaTone>().enabled);
		}

		[Fact]
		public void SkippingAFadeFromNothingKeepsTheNewBackground()
		{
			Run("background_fade_time", "2");
			Run("background", "room");
			// Forcing the fade done right after it started from no background leaves room fully
			// shown and the module ready.
			BackgroundModule.Instance.Force(true);
			CanvasManager.ApplyLoad();
			Assert.True(BackgroundModule.Instance.IsReady());
			Assert.Equal(Color.white, Part<SpriteRenderer>("background", "room").material.color);
		}

		[Fact]
		public void CameraEffectsSwitchImageEffectsAndQuakeShakesTheBackgroundCamera()
		{
			var chara = GameObject.Find("CameraManager/CharacterCamera");
			var bg = GameObject.Find("CameraManager/BackgroundCamera");
			Run("camera_effect", "character", "gray");
			Assert.True(chara.GetComponent<Grayscale>().enabled);
			// With false, the sepia effect is added and gray stays on.
			CameraManager.Instance.EffectOn(CameraManager.CAMERA_TYPE.CHARACTER, CameraManager.EFFECT_TYPE.SEPIA, false);
			Assert.True(chara.GetComponent<Grayscale>().enabled && chara.GetComponent<SepiaTone>().enabled);
			Run("camera_effect", "background", "sepia");
			// A camera_effect command for the background turns off both of the character camera's
			// effects.
			Assert.False(chara.GetComponent<Grayscale>().enabled || chara.GetComponent<SepiaTone>().enabled);
			Assert.True(bg.GetComponent<SepiaTone>().enabled);

			CameraManager.Instance.Quake(0.5f, CameraManager.QUAKE_TYPE.PORTRAIT, 1f);
			EngineHost.RunFrame(0.125f);
			var p = bg.transform.localPosition;
			// The portrait quake moves only y, staying within ±1 of rest.
			Assert.True(p.x == 0 && p.y != 0 && Math.Abs(p.y) <= 1, p.ToString());
			EngineHost.RunFrames(4, 0.125f);
			// By 0.625 s the quake is over and the camera is back at its rest position.
			Assert.Equal(new Vector3(0, 0, -10), bg.transform.localPosition);
		}

		[Fact]
		public void ScreenFitScalesASpriteToTheMainCameraView()
		{
			var go = new GameObject("fit");
			var tex = new Texture2D(4, 2);
			go.AddComponent<SpriteRenderer>().sprite = Sprite.Create(tex, new Rect(0, 0, 4, 2), new Vector2(0.5f, 0.5f), 1f);
			var fit = go.AddComponent<ScreenFit>();
			// The 4x2 sprite at 1 unit per pixel is scaled by 5.4, which makes it 10.8 high.
			Near(5.4f, go.transform.localScale.y);
			fit.Type = ScreenFit.FitType.SHOWALL;
			fit.yPivot = ScreenFit.Y_Pivot.TOP;
			// OnValidate is sent so the new fit type and pivot take effect.
			go.SendMessage("OnValidate");
			// SHOWALL is limited by the width: 4 × 4.8 = 19.2 wide. The sprite is then 9.6 high,
			// and topped at 5.4 its centre sits at 5.4 − 4.8 = 0.6.
			Near(4.8f, go.transform.localScale.x);
			Near(0.6f, go.transform.localPosition.y);
		}
	}
}

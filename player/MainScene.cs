// The host's part of the PC build's main scene: the UI camera, UIManager, the modal layer (GameUIManager) and the
// IndividualScreen window under a UI canvas, built in code.
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace QuavoTo.Player
{
	public static class MainScene
	{
		/// <summary>The scene's objects; the window starts as the scene starts it.</summary>
		public static void Build()
		{
			Scenes.Managers();
			var camera = new GameObject("UICamera").AddComponent<Camera>();
			new GameObject("UIManager").AddComponent<UIManager>().UICamera = camera;
			new GameObject("GameUIManager").AddComponent<GameUIManager>();
			var canvas = new GameObject("Canvas");
			Scenes.AddTouchParticles(canvas);
			canvas.AddComponent<CanvasScaler>();
			var window = new GameObject("IndividualScreen");
			window.AddComponent<RectTransform>();
			window.transform.SetParent(canvas.transform, false);
			GNUIManager.InitialiseUI(window.AddComponent<IndividualScreen>());
		}

		/// <summary>A movie playing on a camera.</summary>
		public static string DescribeVideo(GameObject go)
		{
			var video = go.GetComponent<VideoPlayer>();
			return video != null && video.clip != null ? "[video " + video.clip.name + (video.isPlaying ? " playing]" : " stopped]") : null;
		}
	}
}

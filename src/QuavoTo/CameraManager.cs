/*
 * Keeps one scene-wide owner of four serialized cameras: background, character, foreground and one
 * overall camera that stands for all three. It switches which of them render, shakes the
 * background camera, toggles image effects on a chosen camera and runs rule-texture fades. Every
 * public operation maps a CAMERA_TYPE to its field through GetCamera, and each caller checks that
 * camera before using it, so an unassigned camera does nothing. Awake drops any duplicate manager,
 * then makes sure the manager's own object carries a black camera that draws nothing beneath the
 * others.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityStandardAssets.ImageEffects;


/*
 * 視点（カメラ）
 */
namespace QuavoTo
{
	/// <summary>
	/// カメラマネージャー クラス
	/// </summary>
	public class CameraManager : SingletonMonoBehaviour<CameraManager>
	{
		/// <summary>
		/// カメラ視点 列挙型
		/// </summary>
		public enum CAMERA_MODE
		{
			INDIVIDUAL	= 0,	// 各カメラ別に動作
			OVERALL		= 1,	// 一つのカメラ、オーバーオールのみ
		}

		/// <summary>
		/// カメラUI 列挙型
		/// </summary>
		public enum CAMERA_TYPE
		{
			BACKGROUND,	// バックグラウンド
			CHARACTER,	// キャラクター
			FOREGROUND,	// フォアグラウンド
			OVERALL,	// オーバーオール ( 上記三種を全部乗せしたもの )
		}

		/// <summary>
		/// エフェクトタイプ 列挙型
		/// </summary>
		public enum EFFECT_TYPE
		{
			NORMAL,
			GRAY,	// グレー
			SEPIA,	// セピア
		}

		/// <summary>
		/// Quakeのタイプ 列挙型
		/// </summary>
		public enum QUAKE_TYPE
		{
			PORTRAIT,
			HORIZONTAL
		}

		//====================================================
		// property
		//====================================================
		/// <summary>
		/// キャラクター カメラ
		/// </summary>
		[SerializeField] private Camera CharacterCamera;

		/// <summary>
		/// バックグラウンド カメラ
		/// </summary>
		[SerializeField] private Camera BackgroundCamera;

		/// <summary>
		/// フォアグラウンド カメラ
		/// </summary>
		[SerializeField] private Camera ForegroundCamera;

		/// <summary>
		/// オーバーオール カメラ
		/// </summary>
		[SerializeField] private Camera OverallCamera;



		//====================================================
		// method
		//====================================================
		/// <summary>
		/// Awake関数
		/// </summary>
		public void Awake()
		{
			// A second manager removes only this component, not its GameObject, and returns before
			// ClearCam, so it adds no extra fallback camera.
			if (this != CameraManager.Instance)
			{
				Destroy(this);
				return;
			}

			ClearCam();

		}


		/// <summary>
		/// quakeする
		/// </summary>
		/// <param name="duration">Duration.</param>
		public void Quake(float duration = 0.3f, QUAKE_TYPE type = QUAKE_TYPE.HORIZONTAL, float strength = 0.3f)
		{
			// The direction is a unit axis scaled by strength, so the defaults (HORIZONTAL,
			// strength 0.3) shake by (0.3, 0, 0) for 0.3 seconds.
			var vecDirction = new Vector3();

			switch (type)
			{
				case QUAKE_TYPE.HORIZONTAL:
					vecDirction.Set(1, 0, 0);
					break;
				case QUAKE_TYPE.PORTRAIT:
					vecDirction.Set(0, 1, 0);
					break;
			}


			// Only the background camera is shaken; the character, foreground and overall cameras
			// keep their position.
			iTween.ShakePosition(BackgroundCamera.gameObject, vecDirction * strength, duration);
		}



		/// <summary>
		/// カメラをONにする
		/// </summary>
		/// <param name="type"></param>
		public void CameraOn(CAMERA_TYPE type)
		{
			var targetCamera = GetCamera(type);

			// Unity's bool conversion of Object treats an unassigned or destroyed camera as false,
			// so this call then does nothing.
			if (targetCamera)
				targetCamera.enabled = true;
		}



		/// <summary>
		/// カメラをOFFにする
		/// </summary>
		/// <param name="type"></param>
		public void CameraOff(CAMERA_TYPE type)
		{
			var targetCamera = GetCamera(type);

			if (targetCamera)
				targetCamera.enabled = false;
		}



		/// <summary>
		/// カメラ視点を指定のものに切り替える
		/// </summary>
		/// <param name="mode"></param>
		public void SwitchCameraMode(CAMERA_MODE mode)
		{
			// The two modes are exact opposites: INDIVIDUAL renders the three layer cameras and
			// hides the overall one, and OVERALL does the reverse.
			switch (mode)
			{
				case CAMERA_MODE.INDIVIDUAL:
					CameraOn(CAMERA_TYPE.CHARACTER);
					CameraOn(CAMERA_TYPE.BACKGROUND);
					CameraOn(CAMERA_TYPE.FOREGROUND);
					CameraOff(CAMERA_TYPE.OVERALL);
					break;

				case CAMERA_MODE.OVERALL:
					CameraOff(CAMERA_TYPE.CHARACTER);
					CameraOff(CAMERA_TYPE.BACKGROUND);
					CameraOff(CAMERA_TYPE.FOREGROUND);
					CameraOn(CAMERA_TYPE.OVERALL);
					break;
			}
		}



		/// <summary>
		/// 指定のカメラを取得する
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public Camera GetCamera(CAMERA_TYPE type)
		{
			// Stays null when the matching serialized field is unassigned, and callers test for
			// that before use.
			Camera camera = null;

			switch (type)
			{
				case CAMERA_TYPE.CHARACTER:
					camera = CharacterCamera;
					break;

				case CAMERA_TYPE.BACKGROUND:
					camera = BackgroundCamera;
					break;

				case CAMERA_TYPE.FOREGROUND:
					camera = ForegroundCamera;
					break;

				case CAMERA_TYPE.OVERALL:
					camera = OverallCamera;
					break;
			}

			return camera;
		}


		/// <summary>
		/// 指定のカメラのレイヤーを返す
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public int GetCameraLayer(CAMERA_TYPE type)
		{
			var camera = GetCamera(type);

			// With no camera assigned, this falls back to layer 1 instead of throwing.
			return ((camera == null) ? 1 : camera.gameObject.layer);
		}



		/// <summary>
		/// 指定のカメラのエフェクトをすべてOFFにする
		/// </summary>
		/// <param name="type"></param>
		public void AllEffectOff(CAMERA_TYPE type)
		{
			var camera = GetCamera(type);

			if (camera)
			{
				// Only components deriving from ImageEffectBase are touched; other scripts on the
				// camera keep their state.
				var effects = camera.gameObject.GetComponents<ImageEffectBase>();

				foreach (var e in effects)
				{
					e.enabled = false;
				}
			}
		}


		/// <summary>
		/// 指定のカメラに指定のエフェクトを乗せる
		/// </summary>
		/// <param name="cameraType"></param>
		/// <param name="effectType"></param>
		/// <param name="othersOff"></param>
		public void EffectOn(CAMERA_TYPE cameraType, EFFECT_TYPE effectType, bool othersOff = true)
		{
			var camera = GetCamera(cameraType);
			Type targetType = null;

			if (camera)
			{
				switch (effectType)
				{
					case EFFECT_TYPE.NORMAL:
						// NORMAL means no effect, so it disables every effect and returns before
						// the type matching below.
						AllEffectOff(cameraType);
						return;
					case EFFECT_TYPE.GRAY:
						targetType = typeof(Grayscale);
						break;

					case EFFECT_TYPE.SEPIA:
						targetType = typeof(SepiaTone);
						break;
				}

				// 目標エフェクトが入っているならば処理
				if (targetType != null)
				{
					var effects = camera.gameObject.GetComponents<ImageEffectBase>();


					// The check compares the exact runtime type. When othersOff is false, the
					// non-matching effects keep their current state, so several effects can stay
					// on together.
					foreach (var e in effects)
					{
						// 合致するなら、On
						if (e.GetType() == targetType)
						{
							e.enabled = true;
						}
						else
						{
							if (othersOff)
								e.enabled = false;
						}
					}
				}
			}
		}


		/// <summary>
		/// RuleFade
		/// </summary>
		/// <param name="cameraType"></param>
		public void RuleFade(CAMERA_TYPE cameraType, Texture ruleTex, float time)
		{
			var camera = GetCamera(cameraType);

			if (camera)
			{
				RuleFader fader = camera.GetComponent<RuleFader>();
				// The fader is enabled for the fade. When Fade invokes the callback, DelayMethod
				// disables the fader again one frame later.
				fader.enabled = true;
				fader.Fade(ruleTex, time, () =>
				{
					StartCoroutine(DelayMethod(1, () =>
					{
						fader.enabled = false;
					}));
				});
			}
		}

		private IEnumerator DelayMethod(int delayFrameCount, Action action)
		{
			// Each yield return null waits one frame, so a delay of 1 runs the action on the next
			// frame. A count of zero or less runs it at once inside StartCoroutine.
			for (int i = 0; i < delayFrameCount; i++)
			{
				yield return null;
			}
			action();
		}


		/// <summary>
		/// 空のカメラを作る
		/// </summary>
		public void ClearCam()
		{
			var cam = gameObject.GetComponent<Camera>();

			// The camera is added only when the manager's object has none yet, so a repeated
			// ClearCam adds nothing.
			if (!cam)
			{
				var newCamera = gameObject.AddComponent<Camera>();

				// Depth -100 keeps this camera below the others, and a culling mask of 0 makes it
				// draw only its solid black clear, so areas no other camera covers show black.
				newCamera.depth = -100.0f;
				newCamera.clearFlags = CameraClearFlags.SolidColor;
				newCamera.backgroundColor = Color.black;
				newCamera.cullingMask = 0;
			}
		}
	}
}

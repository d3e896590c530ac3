/*
 * Drives the editor's live preview. Init loads a canvas into CanvasManager and switches to the
 * game scene, and its callback finds or creates the "engine" object under EditorInteractManager,
 * resets the game UI and replays the stored script. SetScript rebuilds a "preview" command thread,
 * resets scene state, loads it at the stored command index and runs it. Script, command index and
 * text-box visibility are static, so they survive a new instance and are reapplied after each
 * Init. Update handles mouse dragging of canvas objects and camera pan and zoom, and reports the
 * results through EditorInteractManager's static hooks.
 */
using UnityEngine;
using System.Linq;

namespace QuavoTo
{
	public class EditorPreview
	{
		#region Constants

		#endregion

		#region Fields
		private static string m_script;

		/// <summary>
		/// Id of the canvas object being dragged, or null when none is.
		/// </summary>
		private string m_drag;
		private bool m_camDrag;
		/// <summary>
		/// Start position and scale of the drag. They hold either the dragged object's values or
		/// the camera's, depending on the kind of drag.
		/// </summary>
		private Vector2 m_dragPos;
		private float m_dragScale;
		private Vector2 m_dragMpos;

		private CommandEngine m_engine;
		private V1.CommandThreadV1 m_previewCommandThread;
		private static int m_previewCommandIdx;
		private static bool m_hideTextBox;

		private bool m_needReapply;

		public static bool DragAndDropEnabled = true;
		public static bool CameraMoveEnabled = true;
		#endregion

		#region Unity methods


		#endregion

		#region Public methods
		public void Init(CanvasData data)
		{
			// Finish runs first so the previous preview's state, audio and thread are torn down
			// before the new canvas loads.
			Finish();

			// 指定のデータを今のデータに設定
			if (CanvasManager.Load(data) == false)
			{
				return;
			}

			// ゲーム状態に遷移する
			GlobalSceneManager.LoadGameScene(() =>
			{
				m_engine = EditorInteractManager.Instance.transform.Find<CommandEngine>("engine");
				if (m_engine == null)
				{
					m_engine = EditorInteractManager.Instance.transform.AddChildGameObjectComponent<CommandEngine>("engine");
				}
				else
				{
					m_engine.transform.DestroyChildren();
				}
				GameUIManager.Instance.Clear();
				GameUIManager.Instance.Activate(true);
				GameUIManager.Instance.LoadComponentsEditor();
				GameUIManager.Instance.Paused = m_hideTextBox;
				SetScript(m_script);
				SharedResources<Texture2D>.ClearAll();
				SharedResources<AudioClip>.ClearAll();
				Resources.UnloadUnusedAssets();
			});
		}

		public void SetScript(string script)
		{
			m_script = script;
			// Without an engine the script is only stored, and Init replays it once the engine
			// exists.
			if (m_engine == null || string.IsNullOrEmpty(script))
			{
				return;
			}
			if (GameUIManager.IsInstantiated())
			{
				GameUIManager.CloseAllModals();
			}
			// The previous preview thread ends, as in Finish, before its replacement starts.
			if (m_previewCommandThread != null)
			{
				m_previewCommandThread.Terminate();
			}
			m_engine.transform.DestroyChildren();
			m_previewCommandThread = m_engine.transform.AddChildGameObjectComponent<V1.CommandThreadV1>("preview");
			m_previewCommandThread.Init(m_engine, script, m_previewCommandIdx);
			if (m_previewCommandThread.Commands.Count == 0)
			{
				return;
			}
			// The index is clamped to the command count. For example, 12 with 10 commands becomes
			// 10.
			if (m_previewCommandIdx > m_previewCommandThread.Commands.Count)
			{
				m_previewCommandIdx = m_previewCommandThread.Commands.Count;
			}
			// A fresh default State is applied so the thread starts from a clean scene before
			// loading up to the index.
			SceneStateManager.ApplyState(m_engine, new SceneStateManager.State());
			m_needReapply = false;
			m_previewCommandThread.LoadAndStop(m_previewCommandIdx);
			while (m_previewCommandThread.IsReadyToPlay == false)
			{
			}
			m_previewCommandThread.Run();
			EditorInteractManager.SendState();
		}

		public void SetText(string speaker, string text)
		{
			if (GameUIManager.IsInstantiated() == false)
			{
				return;
			}
			// Player-name placeholders are substituted in both texts, and a null text is shown as
			// empty.
			text = GameManager.ReplacePlayerName(text);
			GameUIManager.Instance.ChangeText(text ?? string.Empty, false);
			speaker = GameManager.ReplacePlayerName(speaker);
			GameUIManager.Instance.ChangeSpeakerText(speaker);
		}

		public void HideTextBox(bool hidden)
		{
			// Stored statically so Init can reapply it when the UI is rebuilt.
			m_hideTextBox = hidden;
			if (GameUIManager.IsInstantiated())
			{
				GameUIManager.Instance.Paused = hidden;
			}
		}

		public void Jump(int idx)
		{
			// The index is stored even with no thread yet, and the next SetScript uses it.
			m_previewCommandIdx = idx;
			if (m_previewCommandThread == null)
			{
				return;
			}
			SetScript(m_script);
		}

		public void Finish()
		{
			if (m_engine != null)
			{
				SceneStateManager.ResetState();
				SceneStateManager.ApplyState(m_engine);
				SceneStateManager.Init();
				m_engine.transform.DestroyChildren();
			}
			AudioManager.StopAll(0f);
			if (GameUIManager.IsInstantiated())
			{
				GameUIManager.Instance.Paused = false;
				GameUIManager.Instance.Activate(false);
			}
			if (m_previewCommandThread != null)
			{
				m_previewCommandThread.Terminate();
			}
		}

		public void Update()
		{
			if (Input.GetMouseButtonDown(0)) //マウスが押された のでドラッグ対象を調べる
			{
				m_camDrag = false;
				m_drag = null;

				//pos/scaleドラッグ調べ

				if (DragAndDropEnabled)
				{
					m_drag = CanvasManager.HitTest();
					// A hit on the background is not draggable, so that click falls through to
					// camera panning.
					if (m_drag == "background")
					{
						m_drag = null;
					}

					if (m_drag != null)
					{
						var obj = CanvasManager.GetObjectPosScale(m_drag);
						m_dragPos = obj.Pos;
						m_dragScale = obj.Scale;
						m_dragMpos = CanvasManager.ScreenToCanvas((Vector2)Input.mousePosition);
					}
				}

				//camera move ドラッグ調べ
				if (m_drag == null && CameraMoveEnabled)
				{
					m_dragMpos = CanvasManager.ScreenToCanvas((Vector2)Input.mousePosition);
					m_camDrag = true;
					m_dragPos = CanvasManager.CameraPos;
					m_dragScale = CanvasManager.CameraScale;

				}
			}
			if (m_drag != null)
			{
				Vector2 mpos = CanvasManager.ScreenToCanvas((Vector2)Input.mousePosition);
				// Each frame the object is placed relative to its start values, so movement does
				// not accumulate rounding. The mouse delta is divided by the camera scale.
				Vector2 d = (mpos - m_dragMpos) / CanvasManager.CameraScale;

				Vector2 pos = m_dragPos;
				float scale = m_dragScale;
				if (EditorInteractManager.ShiftButton)
				{
					// Shift scales instead of moving. For example, a drag of (30, 20) adds 0.5 to
					// the scale.
					scale += (d.x + d.y) * 0.01f;
				}
				else
				{
					pos += d; //ドラッグ量を足す
				}
				CanvasManager.SetPos(m_drag, pos, scale);
				if (Input.GetMouseButtonUp(0)) //ドラッグ終了
				{
					//pos/scale変更確定処理
					EditorInteractManager.OnPreviewUpdatePosScale(m_drag, pos, scale);
					m_needReapply = true;
					m_drag = null;
				}
			}

			//cam pos/scale
			if (CameraMoveEnabled)
			{
				bool sendCamInfo = false;
				if (m_camDrag)
				{
					Vector2 mpos = CanvasManager.ScreenToCanvas((Vector2)Input.mousePosition);
					Vector2 d = mpos - m_dragMpos;
					// Panning subtracts the delta, so the view follows the mouse.
					CanvasManager.CameraPos = m_dragPos - d;
					if (Input.GetMouseButtonUp(0)) //ドラッグ終了
					{
						m_camDrag = false;
						sendCamInfo = true;
					}
				}
				// scale change
				float wheel = Input.GetAxis("Mouse ScrollWheel");
				if (wheel != 0f)
				{
					float scaleOld = CanvasManager.CameraScale;
					// Each wheel step changes the scale in proportion to itself. For example,
					// scale 2 with wheel 0.1 becomes 2.05, clamped to the range 0.1 to 10.
					float scaleNew = scaleOld + wheel * CanvasManager.CameraScale / 4;
					if (scaleNew < 0.1f)
					{
						scaleNew = 0.1f;
					}
					if (scaleNew > 10)
					{
						scaleNew = 10;
					}
					CanvasManager.CameraPos += (CanvasManager.ScreenToCanvas((Vector2)Input.mousePosition) + CanvasManager.CameraPos) / CanvasManager.CameraScale * (scaleNew - scaleOld);
					CanvasManager.CameraScale = scaleNew;
					sendCamInfo = true;
				}
				if (sendCamInfo)
				{
					// The reported position is CameraPos divided by the scale. For example, (100,
					// 50) at scale 2 is sent as (50, 25).
					var vec = CanvasManager.CameraPos / CanvasManager.CameraScale;
					EditorInteractManager.OnPreviewUpdateCamPosScale(vec, CanvasManager.CameraScale);
				}
			}
		}

		#endregion

		#region Private methods
		#endregion
	}
}

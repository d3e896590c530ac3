/*
 * Scales and places a sprite to fill the main orthographic camera's view under one of five fit
 * modes, recomputing on Awake and on each inspector change, also in edit mode. Scale factors are
 * the ratios of view size to sprite size. The pivots then shift the sprite toward an edge by half
 * the leftover space.
 */
using UnityEngine;

namespace QuavoTo {
	[ExecuteInEditMode]
	public class ScreenFit : MonoBehaviour {
		public enum FitType {
			NOBORDER,
			EXACTFIT,
			SHOWALL,
			WIDTHFIT,
			HEIGHTFIT
		}
		public enum X_Pivot {
			CENTER,
			RIGHT,
			LEFT
		}
		public enum Y_Pivot {
			CENTER,
			BOTTOM,
			TOP
		}
		
		public FitType Type;
		public Y_Pivot yPivot;
		public X_Pivot xPivot;
		
		private SpriteRenderer		_renderer;
		public SpriteRenderer Renderer {
			get { return QuavoToMethodExtensions.GetComponentCache<SpriteRenderer>(gameObject, ref _renderer); }
		}
		
		void Awake() {
			Fit();
		}
		
		void OnValidate() {
			Fit();
		}
		
		public void Clear() {
			Renderer.sprite = null;
		}
		
		/// <summary>
		/// Resetting the scale first leaves a neutral scale when there is no sprite or it has zero
		/// size.
		/// </summary>
		private void Fit() {
			transform.localScale = new Vector3(1, 1, 1);
			if (Renderer.sprite == null) {
				return;
			}
			float w = Renderer.sprite.bounds.size.x;
			float h = Renderer.sprite.bounds.size.y;
			if (w == 0 || h == 0)
			{
				return;
			}
			// Visible height is twice orthographicSize, and width follows from the aspect; size 5
			// at aspect 0.5625 gives a view 5.625 wide and 10 high.
			float camH = Camera.main.orthographicSize * 2;
			float camW = camH * ScreenUtil.aspect;
			float rw = camW / w;	
			float rh = camH / h;
			// NOBORDER takes the larger ratio and may crop; SHOWALL takes the smaller and may
			// leave borders. EXACTFIT stretches each axis on its own, and WIDTHFIT or HEIGHTFIT
			// match one axis while keeping proportions.
			if (Type == FitType.NOBORDER) {
				float rn = Mathf.Max(rw, rh);
				rw = rn;
				rh = rn;
			} else if (Type == FitType.EXACTFIT) {
			} else if (Type == FitType.SHOWALL) {
				float rn = Mathf.Min(rw, rh);
				rw = rn;
				rh = rn;
			} else if (Type == FitType.WIDTHFIT) {
				float rn = rw;
				rw = rn;
				rh = rn;
			} else if (Type == FitType.HEIGHTFIT) {
				float rn = rh;
				rw = rn;
				rh = rn;
			}
			//	실제 픽셀 수에서의 너비 높이
			float rpw = w * rw;
			float rph = h * rh;
			//	면적 차이
			float rdw = (camW - rpw) / 2;
			float rdh = (camH - rph) / 2;
			float offX = 0;
			float offY = 0;
			// EXACTFIT fills both axes, so there is nothing left to shift by.
			if (Type != FitType.EXACTFIT) {
				if (xPivot == X_Pivot.RIGHT) {
					offX = rdw;
				} else if(xPivot == X_Pivot.LEFT) {
					offX = rdw * -1;
				}
				if (yPivot == Y_Pivot.TOP) {
					offY = rdh;
				} else if(yPivot == Y_Pivot.BOTTOM) {
					offY = rdh * -1;
				}
			}
			transform.localPosition = new Vector3(offX, offY, transform.localPosition.z);
			transform.localScale = new Vector3(rw, rh, 1);
		}
		
		void Update () {
	
		}
	}
}

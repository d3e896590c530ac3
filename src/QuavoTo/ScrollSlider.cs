/*
 * Endless horizontal banner carousel with page dots. LoadBanners creates one item and one dot per
 * banner, and UpdatePosition lays the items out around index with wrap at zero. A drag moves wrap
 * by the accumulated posX; on release, ScrollAnim tweens wrap one step left or right or back to
 * center. OnCompletePos then returns wrap to zero and re-lays the items around the new index,
 * which is how the loop wraps. isDrag and isAnim hold off Update's auto-advance timer, and small
 * horizontal drags are also forwarded to the parent ScrollRect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RuntimeEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuavoTo
{
	public class ScrollSlider : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
	{
		[SerializeField]
		private GameObject wrap;
		[SerializeField]
		private Transform DotsContent;
		[SerializeField]
		private ScrollRect parentScroll;

		[SerializeField]
		private float scrollMargin = 50f;

		[SerializeField]
		private GameObject ScrollItem;
		[SerializeField]
		private float space;
		[SerializeField]
		private AnimType AutoAnimType = AnimType.LEFT;

		enum AnimType
		{
			RIGHT,
			CENTER,
			LEFT
		}

		/// <summary>
		/// Position in m_itemList of the item shown at x = 0 with the white dot.
		/// </summary>
		private int index;
		private static float verticalScrollMargin = 10f;
		private static float animTimer = 3f;
		private List<GameObject> m_itemList;
		private List<GameObject> m_dotList;
		private float posX;
		private bool isAnim;
		private bool isDrag;
		private float timer = animTimer;

		#region MonoBehaviour

		void Awake()
		{
			m_itemList = new List<GameObject>();
			m_dotList = new List<GameObject>();
			timer = animTimer;
		}

		void Update()
		{
			timer -= Time.deltaTime;
				
			// During a drag or tween the countdown restarts at animTimer, so auto-advance waits
			// three seconds after both end.
			if (isDrag || isAnim)
			{
				timer = animTimer;
			}

            // ScrollAnim sets isAnim, so the next frame resets the timer; a single item never
            // auto-scrolls.
            if (timer < 0 && m_itemList.Count > 1)
			{
				ScrollAnim(AutoAnimType);
			}
		}
        
		public void OnPointerClick(PointerEventData eventData)
		{
			if(!isDrag)
			{
				var uiCamera = RuntimeEngine.UIManager.Instance.UICamera;
				if (uiCamera == null)
				{
					return;
				}
				foreach(var go in m_itemList)
				{
					var rect = go.GetComponent<RectTransform>();
					if (rect == null)
					{
						continue;
					}
					bool isInternal = false;
					Vector2 localPos;
					if(RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, uiCamera, out localPos))
					{
						// Only the x range of the item's rect is tested; every item it covers gets
						// OnClick.
						if(localPos.x >= rect.rect.x && localPos.x <= rect.rect.x + rect.rect.width)
						{
							isInternal = true;
						}
					}
					if(!isInternal)
					{
						continue;
					}
					ScrollSliderItem item = go.GetComponent<ScrollSliderItem>();
					if(item != null)
					{
						item.OnClick();
					}
				}
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			// isDrag is set even during a tween so Update keeps the timer reset.
			isDrag = true;

			if (isAnim)
			{
				return;
			}

			if (Mathf.Abs(posX) < verticalScrollMargin && parentScroll)
			{
				parentScroll.OnBeginDrag(eventData);
			}

			Drag(eventData);
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (isAnim)
			{
				return;
			}

			// While the accumulated horizontal offset is under verticalScrollMargin, the parent
			// scrolls too.
			if (Mathf.Abs(posX) < verticalScrollMargin && parentScroll)
			{
				parentScroll.OnDrag(eventData);
			}

			Drag(eventData);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			isDrag = false;
			
			if (isAnim)
			{
				return;
			}

			// With fewer than two items there is no snap tween: the layout is put back at once.
			if (m_itemList.Count < 2)
			{
				UpdatePosition();
				return;
			}

			if (Mathf.Abs(posX) < verticalScrollMargin && parentScroll)
			{
				parentScroll.OnEndDrag(eventData);
			}

			Drag(eventData);

			// Example: with scrollMargin 50, a release at posX 80 goes RIGHT, -80 goes LEFT, and
			// 30 snaps back to CENTER.
			if (Mathf.Abs(posX) > scrollMargin)
			{
				if (posX > 0)
				{
					ScrollAnim(AnimType.RIGHT);
				}
				else
				{
					ScrollAnim(AnimType.LEFT);
				}
			}
			else
			{
				ScrollAnim(AnimType.CENTER);
			}
		}

		#endregion

		#region Private method
		private void ScrollAnim(AnimType type)
		{
			isAnim = true;

			var val_from = wrap.transform.localPosition.x;
			var val_to = ScrollItem.GetComponent<RectTransform>().rect.width + space;
			var lastIdx = m_itemList.Count - 1;

			if (type == AnimType.RIGHT)
			{
				// RIGHT first places the last item one step left of item 0's current x before wrap
				// slides right.
				var replacePosX = m_itemList[0].transform.localPosition.x - (ScrollItem.GetComponent<RectTransform>().rect.width + space);
				UpdateGameObjectPosition(m_itemList[lastIdx].gameObject, replacePosX);
				index--;
				// Both index updates wrap: 0 minus one becomes Count - 1, and the last index plus
				// one becomes 0.
				index = index >= 0 ? index : m_itemList.Count - 1;
			}
			else if(type == AnimType.LEFT)
			{
				val_to = (ScrollItem.GetComponent<RectTransform>().rect.width + space) * -1;
				index++;
				index = index < m_itemList.Count ? index : 0;
			}
			else//CENTER
			{
				val_from = wrap.transform.localPosition.x;
				val_to = 0;
			}

			// Example: width 600 and space 20 give a step of 620, so LEFT tweens wrap from its
			// dragged x to -620 over 0.3 seconds. The callbacks are named by string, so renaming
			// OnUpdatePos or OnCompletePos breaks the tween.
			iTween.ValueTo(gameObject,
				iTween.Hash(
						"from", val_from,
						"to", val_to,
						"time", 0.3f,
						"easeType", iTween.EaseType.easeInOutSine,
						"onupdate", "OnUpdatePos",
						"oncomplete", "OnCompletePos"
				));
		}

		private void OnUpdatePos(float pos)
		{
			UpdateGameObjectPosition(wrap, pos);
		}

		private void OnCompletePos()
		{
			isAnim = false;
			// Turns the finished wrap offset into item positions around the new index.
			UpdatePosition();
		}

		private void Drag(PointerEventData eventData)
		{
			posX += eventData.delta.x;
			UpdateGameObjectPosition(wrap, posX);
		}
		#endregion

		#region Public method
		void Start()
		{
		}

		private void OnEnable()
		{
			// Started by name, so InitPosition must keep its name.
			StartCoroutine("InitPosition");
		}

		/// <summary>
		/// Rebuilds the items and dots from scratch. m_dotList[i] always matches m_itemList[i],
		/// which UpdatePosition relies on. index is kept unless it is past the new items.
		/// </summary>
		public void LoadBanners(DramaGroupData dramaGroup)
		{
			m_itemList.Clear();
			m_dotList.Clear();
			UIUtil.DestroyAllChildren(wrap);
			UIUtil.DestroyAllChildren(DotsContent.gameObject);
			
			// order counts banners from 1 in list order for the click analytics.
			var order = 1;
			
			foreach (var BannerData in dramaGroup.BannerList)
			{
				var episodeId = BannerData["episode_id"];
				var dramaId = BannerData["drama_id"];

				var objData = new Dictionary<string, object>();
				// Banners with a positive episode_id link to the episode; others use drama_id.
				if (episodeId > 0)
				{
					objData["EpisodeMasterData"] = MasterDataManager.Instance.GetEpisodeMasterData(episodeId);
				}
				else
				{
					objData["DramaMasterData"] = MasterDataManager.Instance.GetDramaMasterData(dramaId);
				}

				objData["UserClickBehavior"] = new UserClickBehavior
					{
						did = dramaId,
						eid = episodeId,
						thtype = (int)UserClickBehavior.THTYPE.BANNER,
						group = dramaGroup.Name,
						order = order
					};

				GameObject item = GNUIManager.LoadUIBase(
					ScrollItem, 
					wrap.transform, 
					objData, 
					true).gameObject;
				m_itemList.Add(item);
				m_dotList.Add(PrefabManager.LoadPrefab("Items/DotItem", DotsContent));
				order++;
			}

			index = index < m_itemList.Count ? index : 0;
			UpdatePosition();
		}

		IEnumerator InitPosition()
		{
			yield return new WaitForEndOfFrame();
			UpdatePosition();
		}

		private void UpdatePosition()
		{
			UpdateGameObjectPosition(wrap,0);//wrapを原点に戻す

			// Gives each item an offset from index, folded into about [-half, half]. Example: 5
			// items, index 0, half 2 gives i=3 → -2 and i=4 → -1.
			int halfCount = m_itemList.Count / 2;
			
			for(int i = 0; i < m_itemList.Count; i++)
			{
				int newIndex = i - index;
				// Even-count example: 4 items, index 0, half 2 give 0, 1, 2 and -1, so the extra
				// item goes right.
				newIndex = newIndex <= halfCount ? newIndex : newIndex - m_itemList.Count; 
				newIndex = newIndex >= -1 * halfCount ? newIndex : newIndex + m_itemList.Count;
				
				float pos = (ScrollItem.GetComponent<RectTransform>().rect.width + space) * newIndex; 
				UpdateGameObjectPosition(m_itemList[i].gameObject, pos);//アイテムを正しい位置に置く
				if(index == i)
				{
					m_dotList[i].GetComponent<Image>().color = Color.white;
				}
				else
				{
					m_dotList[i].GetComponent<Image>().color = Color.gray;
				}
			}

			posX = 0;
		}

		private void UpdateGameObjectPosition(GameObject go, float x)
		{
			go.transform.localPosition = new Vector3(x, go.transform.localPosition.y, go.transform.localPosition.z);
		}

		#endregion
	}
}

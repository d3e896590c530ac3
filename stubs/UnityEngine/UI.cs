// Stand-in for the Unity engine: uGUI data holders with their events (UnityEngine.UI Graphic, Text, Image, Selectable,
// Button, Toggle, ToggleGroup, InputField, Dropdown, ScrollRect, CanvasScaler), Canvas, CanvasGroup, CanvasRenderer and
// Animator (parameters kept, no states played); nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
	/// <summary>Keeps the parameters set on it: a trigger reads true from GetBool until it is reset.</summary>
	public partial class Animator : Behaviour
	{
		Dictionary<string, bool> m_bools;	// made on first use, so a copy never shares its view's
		public void SetBool(string name, bool value) => (m_bools ??= new Dictionary<string, bool>())[name] = value;
		public bool GetBool(string name) => m_bools != null && m_bools.TryGetValue(name, out var v) && v;
		public void SetTrigger(string name) => SetBool(name, true);
		public void ResetTrigger(string name) => SetBool(name, false);
	}

	/// <summary>A UI canvas: its RectTransform is the space its children lie in; worldCamera null means screen space.</summary>
	public partial class Canvas : Behaviour
	{
		public Camera worldCamera;
	}
}

namespace UnityEngine.UI
{
	public partial class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public partial class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;

		/// <summary>The width the text takes: half the font size a narrow character, the whole for a wide one.</summary>
		public float preferredWidth
		{
			get
			{
				float w = 0f;
				foreach (var c in text ?? "")
					w += (c < 0x1100 ? 0.5f : 1f) * fontSize;
				return w;
			}
		}
	}

	public partial class Image : Graphic
	{
		public Sprite sprite;
	}

	public partial class Selectable : MonoBehaviour
	{
		public bool interactable = true;
		public Image image => GetComponent<Image>();
		public Graphic targetGraphic;
	}

	public partial class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public partial class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		public ToggleGroup group;
		/// <summary>The check mark, shown while on.</summary>
		public Graphic graphic;
		bool m_IsOn;
		/// <summary>
		/// Setting a new value calls onValueChanged. In an active group, turning one on first turns the others off,
		/// and the one that is on stays on.
		/// </summary>
		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				if (group != null && group.isActiveAndEnabled)
				{
					var others = Object.FindObjectsOfType<Toggle>().Where(t => t != this && t.group == group).ToList();
					if (m_IsOn || !others.Any(t => t.m_IsOn))
					{
						m_IsOn = true;
						others.ForEach(t => t.isOn = false);
					}
				}
				onValueChanged.Invoke(m_IsOn);
			}
		}
	}

	/// <summary>Its active toggles (those naming it as their group) have one on at most.</summary>
	public partial class ToggleGroup : MonoBehaviour
	{
	}

	public partial class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		public class SubmitEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();
		public Text textComponent;
		string m_Text = "";
		/// <summary>Setting a new value shows it on textComponent and calls onValueChanged.</summary>
		public string text
		{
			get => m_Text;
			set
			{
				value = value ?? "";
				if (m_Text == value) return;
				m_Text = value;
				if (textComponent != null) textComponent.text = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	/// <summary>Takes the drags handed to it; nothing scrolls.</summary>
	public partial class ScrollRect : MonoBehaviour, EventSystems.IBeginDragHandler, EventSystems.IDragHandler, EventSystems.IEndDragHandler
	{
		public Vector2 normalizedPosition;
		public void OnBeginDrag(EventSystems.PointerEventData eventData) { }
		public void OnDrag(EventSystems.PointerEventData eventData) { }
		public void OnEndDrag(EventSystems.PointerEventData eventData) { }
	}

	/// <summary>A list of options, one of them chosen by its index.</summary>
	public partial class Dropdown : Selectable
	{
		public class OptionData
		{
			public string text;
			public OptionData(string text) { this.text = text; }
		}
		public List<OptionData> options = new List<OptionData>();
		public int value;
	}

	public partial class CanvasScaler : MonoBehaviour
	{
		/// <summary>0 matches the reference width, 1 the height.</summary>
		public float matchWidthOrHeight;
	}
}

namespace UnityEngine
{
	/// <summary>The opacity of a UI subtree.</summary>
	public partial class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}

	/// <summary>Marks a drawn UI object.</summary>
	public partial class CanvasRenderer : Component
	{
	}
}

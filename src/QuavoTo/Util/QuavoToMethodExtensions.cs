using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public static partial class QuavoToMethodExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items)
				action(item);
		}

		/// <summary>Calls the action with each item and its index.</summary>
		public static void ForEachWithIndex<T>(this IEnumerable<T> items, Action<T, int> action)
		{
			int index = 0;
			foreach (var item in items)
				action(item, index++);
		}

		/// <summary>The toggle's background (its target graphic).</summary>
		public static Graphic GetBackground(this Toggle toggle)
		{
			return toggle.targetGraphic;
		}

		/// <summary>The toggle's check mark.</summary>
		public static Graphic GetCheckMark(this Toggle toggle)
		{
			return toggle.graphic;
		}

		/// <summary>The cached component, or the object's own, which is then cached.</summary>
		public static T GetComponentCache<T>(this GameObject gameObject, ref T cache) where T : Component
		{
			if (cache == null)
				cache = gameObject.GetComponent<T>();
			return cache;
		}

		public static void DestroyChildren(this Transform transform)
		{
			foreach (Transform child in transform)
				UnityEngine.Object.Destroy(child.gameObject);
		}

		/// <summary>The toggles below the group that name it as their group, hidden ones too.</summary>
		public static List<Toggle> GetToggles(this ToggleGroup group)
		{
			return group.GetComponentsInChildren<Toggle>(true).Where(t => t.group == group).ToList();
		}

		/// <summary>The component T on the descendant at the path, or null.</summary>
		public static T Find<T>(this Transform transform, string path) where T : Component
		{
			var child = transform.Find(path);
			return child != null ? child.GetComponent<T>() : null;
		}

		/// <summary>A new child object of that name with a T on it.</summary>
		public static T AddChildGameObjectComponent<T>(this Transform transform, string name) where T : Component
		{
			var child = new GameObject(name);
			transform.AddChild(child);
			return child.AddComponent<T>();
		}

		/// <summary>Parents the child keeping its local values, and gives its tree the parent's layer.</summary>
		public static void AddChild(this Transform parent, GameObject child)
		{
			child.transform.SetParent(parent, false);
			SetLayer(child.transform, parent.gameObject.layer);
		}

		/// <summary>The first descendant of that name, hidden ones too, or null (logged when logOnNull).</summary>
		public static Transform Child(this Transform transform, string name, bool logOnNull = false)
		{
			foreach (var t in transform.GetComponentsInChildren<Transform>(true))
				if (t != transform && t.name == name)
					return t;
			if (logOnNull)
				Debug.LogWarning("Child not found: " + name);
			return null;
		}

		/// <summary>The component T on the first descendant of that name, or null.</summary>
		public static T Child<T>(this Transform transform, string name, bool logOnNull = false) where T : Component
		{
			var child = transform.Child(name, logOnNull);
			return child != null ? child.GetComponent<T>() : null;
		}

		/// <summary>The first length characters, or the whole string when it is shorter.</summary>
		public static string Left(this string text, int length)
		{
			return text.Length <= length ? text : text.Substring(0, length);
		}

		private static void SetLayer(Transform t, int layer)
		{
			t.gameObject.layer = layer;
			foreach (Transform c in t)
				SetLayer(c, layer);
		}
	}
}

/*
 * Loads keyframed curves from XML text and samples them over time. LoadXML reads an "animation"
 * root into named Curve<Vector2> or Curve<float> objects. It turns each frame's "t" seconds into
 * integer milliseconds and keeps the largest last-frame time as the animation Length. GetCurve
 * finds a curve by name and type and gives it that shared Length. Curve.Get then interpolates
 * linearly between neighbouring frames, and GetCurve returns null until LoadXML has run.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
	public class Animation
	{
		//------------------------------------
		// animation curves
		//------------------------------------

		public class Curve<T> where T : new()
		{
			public int Length { get; internal set; }
			public bool Looped { get; internal set; }

			internal Func<float, T, T, T> m_interpolate;
			internal List<KeyValuePair<int, T>> m_frames = new List<KeyValuePair<int, T>>();

			// find frame by time
			public T Get(int time)
			{
				// loop time
				if (Looped && time > Length)
				{
					// Wraps the time into the loop. With Length 2000, a time of 2500 becomes 500,
					// while a time equal to Length is not wrapped and yields the last frame's
					// value.
					time = Length <= 0 ? 0 : time % Length;
				}
				// Nothing sorts the frames, so the search relies on the XML listing them in
				// ascending time. It stops at the first frame whose time is not less than the
				// requested one.
				for (int i = 0; i < m_frames.Count; i++)
				{
					// check for frame by time
					if (time > m_frames[i].Key) continue;
					// return first frame
					if (i == 0) return m_frames[i].Value;

					// interpolate two frames
					float p = (float)(time - m_frames[i - 1].Key) / (m_frames[i].Key - m_frames[i - 1].Key);
					// Example: with frames at 0 ms (value 0) and 1000 ms (value 10), time 250
					// gives p 0.25, and a float curve returns 2.5.
					return m_interpolate(p, m_frames[i - 1].Value, m_frames[i].Value);
				}
				// return last frame because time bigger
				return m_frames[m_frames.Count - 1].Value;
			}
		}

		//------------------------------------
		// animation
		//------------------------------------

		public int Length { get; private set; }
		public bool Looped { get; private set; }

		/// <summary>
		/// Holds name and boxed Curve&lt;T&gt; pairs in document order. A repeated name is kept,
		/// and GetCurve returns the first pair whose name and exact Curve&lt;T&gt; type both match.
		/// </summary>
		List<KeyValuePair<string, object>> m_curves; // currently set animation

		/// <summary>
		/// アニメーションを取得する
		/// </summary>
		public Curve<T> GetCurve<T>(string name) where T : new()
		{
			// check animation set
			if (m_curves == null) return null;
			foreach (var pair in m_curves)
			{
				if (pair.Key == name && pair.Value.GetType() == typeof(Curve<T>))
				{
					var result = (Curve<T>)pair.Value;
					// Every returned curve takes the longest curve's Length, so shorter curves
					// loop on the same period.
					result.Length = Length;
					return result;
				}
			}
			return null;
		}


		/// <summary>
		/// XML のロード
		/// </summary>
		public bool LoadXML(string text)
		{
			// задать длину анимации с учетом типа кривой 
			Length = 0;
			Looped = false;

			// load xml
			var doc = new System.Xml.XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(text);

			// get root
			var root = doc.DocumentElement;
			// Length and Looped were reset above, so a rejected root leaves them at 0 and false
			// while previously loaded curves stay in m_curves.
			if (root == null || root.Name != "animation") return false;

			// check loop
			Looped = root.HasAttribute("loop") && System.Convert.ToBoolean(root.GetAttribute("loop"));

			// parse curves
			m_curves = new List<KeyValuePair<string, object>>();
			foreach (System.Xml.XmlElement eCurve in root.ChildNodes)
			{
				// curve element
				if (eCurve.Name != "curve") continue;

				// read animation name
				string animation = eCurve.GetAttribute("name");
				if (String.IsNullOrEmpty(animation)) continue;

				// read curve type
				string type = eCurve.GetAttribute("type");
				switch (type)
				{
					case "vec2":
						var curveVec2 = new Curve<Vector2>();
						curveVec2.m_interpolate = (k, a, b) => Vector2.Lerp(a, b, k);
						foreach (System.Xml.XmlElement eFrame in eCurve.ChildNodes)
						{
							// For example, t="1.5" becomes 1500 ms, and the cast truncates any
							// fraction of a millisecond.
							int time = (int)(XmlAttributeFloat(eFrame, "t") * 1000);
							var value = new Vector2(XmlAttributeFloat(eFrame, "x"), XmlAttributeFloat(eFrame, "y"));
							curveVec2.m_frames.Add(new KeyValuePair<int, Vector2>(time, value));
						}

						// set looping
						curveVec2.Looped = Looped;

						// set max frame time
						if (curveVec2.m_frames.Count > 0) curveVec2.Length = curveVec2.m_frames[curveVec2.m_frames.Count - 1].Key;
						if (curveVec2.Length > Length) Length = curveVec2.Length;
						m_curves.Add(new KeyValuePair<string, object>(animation, curveVec2));
						break;
					case "float":
						var curveScalar = new Curve<float>();
						curveScalar.m_interpolate = (k, a, b) => a + (b - a) * k; // interpolate floats
						foreach (System.Xml.XmlElement eFrame in eCurve.ChildNodes)
						{
							int time = (int)(XmlAttributeFloat(eFrame, "t") * 1000);
							float value = XmlAttributeFloat(eFrame, "v");
							curveScalar.m_frames.Add(new KeyValuePair<int, float>(time, value));
						}
						// set looping
						curveScalar.Looped = Looped;
						if (curveScalar.m_frames.Count > 0) curveScalar.Length = curveScalar.m_frames[curveScalar.m_frames.Count - 1].Key;
						if (curveScalar.Length > Length) Length = curveScalar.Length;
						m_curves.Add(new KeyValuePair<string, object>(animation, curveScalar));
						break;
				}
			}
			return true;
		}

		int XmlAttributeInt(XmlElement e, string a)
		{
			string value = e.GetAttribute(a);
			return !String.IsNullOrEmpty(value) ? int.Parse(value) : 0;
		}

		float XmlAttributeFloat(XmlElement e, string a)
		{
			string value = e.GetAttribute(a);
			// A missing or empty attribute reads as 0. The invariant culture makes "0.5" parse the
			// same under any device locale.
			return !String.IsNullOrEmpty(value) ? float.Parse(value, CultureInfo.InvariantCulture) : 0;
		}
	}
}

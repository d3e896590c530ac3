// Replacement of the iTween tween library, written from the calls in src: ValueTo (Hash or Action<float> form), ShakePosition, PunchScale, StopByName.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>One running tween, a component on its target that advances by game time each frame and removes itself at the end.</summary>
public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutExpo, easeInOutSine }

	enum Kind { Value, Shake, Punch }

	static readonly System.Random s_random = new System.Random();
	static readonly List<iTween> s_running = new List<iTween>();

	Kind m_kind;
	string m_name;
	float m_time, m_elapsed;
	EaseType m_ease = EaseType.easeOutExpo;
	float m_from, m_to;
	bool m_intValues;
	Action<float> m_onUpdate;
	Action m_onComplete;
	Vector3 m_amount, m_start;
	bool m_stopped;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i].ToString().ToLowerInvariant()] = args[i + 1];
		return table;
	}

	/// <summary>Tweens "from" to "to" over "time" seconds with "easetype", sending each value to the "onupdate" method and then calling "oncomplete" on the target (or "onupdatetarget"/"oncompletetarget"). Whole-number ends give whole numbers.</summary>
	public static void ValueTo(GameObject target, Hashtable args)
	{
		var t = Add(target, Kind.Value, args["name"] as string, Convert.ToSingle(args["time"] ?? 1f));
		t.m_from = Convert.ToSingle(args["from"]);
		t.m_to = Convert.ToSingle(args["to"]);
		t.m_intValues = args["from"] is int && args["to"] is int;
		if (args["easetype"] is EaseType ease)
			t.m_ease = ease;
		else if (args["easetype"] is string s)
			t.m_ease = (EaseType)Enum.Parse(typeof(EaseType), s);
		if (args["onupdate"] is string update)
		{
			var updateTarget = args["onupdatetarget"] as GameObject ?? target;
			t.m_onUpdate = v => updateTarget.SendMessage(update, t.m_intValues ? (object)(int)Math.Round(v) : v);
		}
		if (args["oncomplete"] is string complete)
		{
			var completeTarget = args["oncompletetarget"] as GameObject ?? target;
			t.m_onComplete = () => completeTarget.SendMessage(complete);
		}
	}

	public static void ValueTo(GameObject target, float from, float to, Action<float> onUpdate, float time, Action onComplete = null, string name = null)
	{
		var t = Add(target, Kind.Value, name, time);
		t.m_from = from;
		t.m_to = to;
		t.m_onUpdate = onUpdate;
		t.m_onComplete = onComplete;
	}

	/// <summary>Shakes the local position by up to amount, less and less, and puts it back at the end.</summary>
	public static void ShakePosition(GameObject target, Vector3 amount, float time)
	{
		var t = Add(target, Kind.Shake, null, time);
		t.m_amount = amount;
		t.m_start = target.transform.localPosition;
	}

	/// <summary>Springs the local scale out by amount and back, dying down over time.</summary>
	public static void PunchScale(GameObject target, Vector3 amount, float time)
	{
		var t = Add(target, Kind.Punch, null, time);
		t.m_amount = amount;
		t.m_start = target.transform.localScale;
	}

	/// <summary>Ends the tweens of that name at once, without their completion.</summary>
	public static void StopByName(string name)
	{
		s_running.RemoveAll(t => t == null || t.m_stopped);
		foreach (var t in s_running)
		{
			if (t.m_name != name)
				continue;
			t.m_stopped = true;
			Destroy(t);
		}
	}

	static iTween Add(GameObject target, Kind kind, string name, float time)
	{
		var t = target.AddComponent<iTween>();
		t.m_kind = kind;
		t.m_name = name;
		t.m_time = time;
		s_running.Add(t);
		return t;
	}

	void Update()
	{
		if (m_stopped)
			return;
		m_elapsed += Time.deltaTime;
		float p = m_time > 0 ? Mathf.Clamp01(m_elapsed / m_time) : 1f;
		switch (m_kind)
		{
			case Kind.Value:
				if (m_onUpdate != null)
					m_onUpdate(m_from + (m_to - m_from) * Ease(p));
				break;
			case Kind.Shake:
				transform.localPosition = p < 1f ? m_start + Vector3.Scale(m_amount, new Vector3(Rand(), Rand(), Rand())) * (1f - p) : m_start;
				break;
			case Kind.Punch:
				transform.localScale = m_start + m_amount * (Mathf.Sin(p * Mathf.PI * 3f) * (1f - p));
				break;
		}
		if (p < 1f)
			return;
		m_stopped = true;
		Destroy(this);
		if (m_onComplete != null)
			m_onComplete();
	}

	static float Rand() => (float)(s_random.NextDouble() * 2 - 1);

	float Ease(float p)
	{
		switch (m_ease)
		{
			case EaseType.easeOutExpo: return p >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * p);
			case EaseType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * p) - 1f);
			default: return p;
		}
	}
}

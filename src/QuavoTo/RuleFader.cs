using System;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// Rule-image transition on a camera: the rule texture's levels are revealed from 0 to 1
	/// over the given time, then the callback runs once.
	/// </summary>
	public class RuleFader : MonoBehaviour
	{
		private Texture m_rule;
		private float m_time;
		private float m_progress = 1.0f;
		private Action m_onComplete;

		public void Fade(Texture rule, float time, Action onComplete)
		{
			m_rule = rule;
			m_time = time;
			m_progress = 0.0f;
			m_onComplete = onComplete;
		}

		void Update()
		{
			if (m_progress >= 1.0f)
				return;
			m_progress = (m_time > 0) ? Mathf.Min(m_progress + Time.deltaTime / m_time, 1.0f) : 1.0f;
			if (m_progress < 1.0f || m_onComplete == null)
				return;
			var onComplete = m_onComplete;
			m_onComplete = null;
			onComplete();
		}
	}
}

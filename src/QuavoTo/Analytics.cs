// Plain stand-in of the analytics service the game reports to: events are kept and printed, nothing is sent.
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// Plain stand-in of the analytics service: an event the game reports.
	/// </summary>
	public class AnalyticsData
	{
	}

	/// <summary>
	/// A script's metrics command: its key and value with the chapter and episode it came from.
	/// </summary>
	public class MetricsAnalyticsData : AnalyticsData
	{
		public int chapter_id;
		public int episode_id;
		public string key;
		public string value;
	}

	/// <summary>
	/// The stars the user gave in the review prompt.
	/// </summary>
	public class ReviewAnalyticsData : AnalyticsData
	{
		public int star;
	}

	/// <summary>
	/// Plain stand-in of the analytics service: each pushed event is kept in Pushed and printed as JSON.
	/// </summary>
	public static class AnalyticsHelper
	{
		public static readonly System.Collections.Generic.List<AnalyticsData> Pushed = new System.Collections.Generic.List<AnalyticsData>();

		public static void PushData(AnalyticsData data, bool immediate = true)
		{
			Pushed.Add(data);
			Debug.Log("analytics " + data.GetType().Name + " " + JsonHelper.ToJson(data));
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// A download waiting in DownloadManager's queue: it queues itself when made, and its WWW (W3) exists from the
	/// moment the queue starts it until it is disposed. Disposed, it counts as done with no W3.
	/// </summary>
	public class WWW2 : IDisposable
	{
		private static int s_count;

		private readonly string m_url;
		private readonly byte[] m_postData;
		private readonly Dictionary<string, string> m_headers;
		private bool m_disposed;

		public WWW W3 { get; private set; }
		public string Key { get; private set; }
		public string UniqueName { get { return m_url; } }
		public bool IsLocalFile { get { return m_url.StartsWith("file://", StringComparison.OrdinalIgnoreCase); } }
		public bool Started { get; private set; }
		public bool isDone { get { return m_disposed || (W3 != null && W3.isDone); } }

		public WWW2(string url) : this(url, null, null)
		{
		}

		public WWW2(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_url = url;
			m_postData = postData;
			m_headers = headers;
			// Each download has its own key, so the same address may be queued again (a retry) while the
			// finished one is still listed.
			Key = url + "#" + (++s_count);
			DownloadManager.Instance.AddDownloadQueue(this);
		}

		public void Start()
		{
			if (!Started && !m_disposed)
			{
				Started = true;
				W3 = new WWW(m_url, m_postData, m_headers);
			}
		}

		public void Dispose()
		{
			m_disposed = true;
			if (W3 != null)
			{
				W3.Dispose();
				W3 = null;
			}
		}
	}
}

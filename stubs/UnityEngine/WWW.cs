// Stand-in for the Unity engine: WWW, a transfer of a file:// or http(s):// address run in the background (HttpClient), done when isDone turns true.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public partial class WWW : IDisposable
	{
		static readonly HttpClient s_client = new HttpClient();

		readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		volatile bool m_done;
		/// <summary>Transfers not done yet.</summary>
		internal static int s_running;
		volatile float m_progress;

		public string url { get; private set; }
		public bool isDone => m_done;
		public float progress => m_progress;
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string text => System.Text.Encoding.UTF8.GetString(bytes);
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public WWW(string url) : this(url, null, null) { }

		/// <summary>A POST when postData is given, else a GET; the headers go with the request.</summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Interlocked.Increment(ref s_running);
			Task.Run(() => Transfer(postData, headers));
		}

		async Task Transfer(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					bytes = await File.ReadAllBytesAsync(new Uri(url).LocalPath, m_cancel.Token);
					return;
				}
				using (var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url))
				{
					if (postData != null)
						request.Content = new ByteArrayContent(postData);
					if (headers != null)
						foreach (var h in headers)
							if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
								request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					using (var response = await s_client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, m_cancel.Token))
					{
						var got = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						foreach (var h in response.Headers) got[h.Key] = string.Join(", ", h.Value);
						foreach (var h in response.Content.Headers) got[h.Key] = string.Join(", ", h.Value);
						responseHeaders = got;
						long total = response.Content.Headers.ContentLength ?? -1;
						var buffer = new MemoryStream();
						using (var stream = await response.Content.ReadAsStreamAsync(m_cancel.Token))
						{
							var chunk = new byte[81920];
							int n;
							while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, m_cancel.Token)) > 0)
							{
								buffer.Write(chunk, 0, n);
								if (total > 0) m_progress = (float)buffer.Length / total;
							}
						}
						bytes = buffer.ToArray();
						if (!response.IsSuccessStatusCode)
							error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				error = e is OperationCanceledException ? "aborted" : e.Message;
			}
			finally
			{
				m_progress = 1f;
				m_done = true;
				Interlocked.Decrement(ref s_running);
			}
		}

		/// <summary>Stops a running transfer.</summary>
		public void Dispose()
		{
			if (!m_done)
				m_cancel.Cancel();
		}
	}
}

// Stand-in for UnityEngine.WWW: real HTTP through HttpClient in the background, file:// URLs read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient s_client = new HttpClient();

		private readonly string m_url;
		private byte[] m_bytes;
		private string m_error;
		private volatile bool m_isDone;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_url = url;
			Task.Run(() => Fetch(postData, headers));
		}

		private async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (m_url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					m_bytes = File.ReadAllBytes(new Uri(m_url).LocalPath);
				}
				else
				{
					HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, m_url);
					if (postData != null)
					{
						request.Content = new ByteArrayContent(postData);
					}
					if (headers != null)
					{
						foreach (KeyValuePair<string, string> h in headers)
						{
							if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
							{
								request.Content.Headers.Remove(h.Key);
								request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
						}
					}
					using (HttpResponseMessage response = await s_client.SendAsync(request))
					{
						m_bytes = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode)
						{
							m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
			}
			catch (Exception e)
			{
				m_error = e.Message;
			}
			if (m_bytes == null)
			{
				m_bytes = new byte[0];
			}
			m_isDone = true;
		}

		public override bool keepWaiting { get { return !m_isDone; } }

		public string url { get { return m_url; } }

		public bool isDone { get { return m_isDone; } }

		/// <summary>
		/// Jumps from 0 to 1 on completion; Unity's WWW reports fractional progress.
		/// </summary>
		public float progress { get { return m_isDone ? 1f : 0f; } }

		public int bytesDownloaded { get { return m_isDone ? m_bytes.Length : 0; } }

		public byte[] bytes { get { return m_isDone ? m_bytes : new byte[0]; } }

		public string text { get { return m_isDone ? Encoding.UTF8.GetString(m_bytes) : ""; } }

		public string error { get { return m_isDone ? m_error : null; } }

		/// <summary>
		/// Does nothing, and the background fetch runs on; Unity's WWW aborts its request when
		/// disposed.
		/// </summary>
		public void Dispose() { }
	}
}

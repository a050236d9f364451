// Stand-in for BestHTTP's HTTPResponse: status, reason phrase, headers and body of an HttpClient reply.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		internal HTTPResponse(HttpResponseMessage reply, byte[] data)
		{
			StatusCode = (int)reply.StatusCode;
			Message = reply.ReasonPhrase;
			Data = data;
			Headers = new Dictionary<string, List<string>>();
			foreach (var header in reply.Headers.Concat(reply.Content.Headers))
			{
				// A repeated name keeps only its last list's values here, whereas BestHTTP
				// collects them all.
				Headers[header.Key.ToLowerInvariant()] = header.Value.ToList();
			}
		}

		public int StatusCode { get; private set; }

		public string Message { get; private set; }

		/// <summary>Nothing is cached here.</summary>
		public bool IsFromCache { get { return false; } }

		public Dictionary<string, List<string>> Headers { get; private set; }

		public byte[] Data { get; private set; }

		public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }
	}
}

// Stand-in for BestHTTP's HTTPRequest: real HTTP through HttpClient, the callback delivered on Unity's main thread in a frame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	/// <summary>
	/// BestHTTP also has Queued, Aborted and timeout states, which this stub never reaches.
	/// </summary>
	public enum HTTPRequestStates
	{
		Initial,
		Processing,
		Finished,
		Error,
	}

	public class HTTPRequest
	{
		static readonly HttpClient Client = new HttpClient();

		readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			Callback = callback;
		}

		public Uri Uri { get; set; }

		public HTTPMethods MethodType { get; set; }

		public OnRequestFinishedDelegate Callback { get; set; }

		public byte[] RawData { get; set; }

		/// <summary>Kept for the callers; HttpClient's own TLS is always used.</summary>
		public bool UseAlternateSSL { get; set; }

		public HTTPRequestStates State { get; private set; }

		public Exception Exception { get; private set; }

		public void AddHeader(string name, string value)
		{
			_headers.Add(new KeyValuePair<string, string>(name, value));
		}

		/// <summary>May be called again to resend; each send ends in one callback.</summary>
		public void Send()
		{
			State = HTTPRequestStates.Processing;
			Exception = null;
			Task.Run(Run);
		}

		async Task Run()
		{
			HTTPResponse response = null;
			Exception error = null;
			try
			{
				using (var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri))
				{
					if (RawData != null)
					{
						message.Content = new ByteArrayContent(RawData);
					}
					foreach (var header in _headers)
					{
						// Headers HttpClient keeps off the request, such as Content-Type, go on
						// the body and are dropped without RawData, whereas BestHTTP sends every
						// header.
						if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
						{
							message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					}
					using (var reply = await Client.SendAsync(message))
					{
						response = new HTTPResponse(reply, await reply.Content.ReadAsByteArrayAsync());
					}
				}
			}
			catch (Exception e)
			{
				error = e;
			}
			MainThread.Post(() =>
			{
				Exception = error;
				State = error == null ? HTTPRequestStates.Finished : HTTPRequestStates.Error;
				if (Callback != null)
				{
					Callback(this, response);
				}
			});
		}
	}
}

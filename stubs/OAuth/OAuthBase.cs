// Stand-in for the OAuth.OAuthBase helper: OAuth 1.0 nonce, timestamp and HMAC-SHA1 signature (RFC 5849) with .NET's HMACSHA1.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace OAuth
{
	public class OAuthBase
	{
		/// <summary>
		/// This stub defines only HMACSHA1, and GenerateSignature ignores signatureType and always
		/// signs with HMAC-SHA1, whereas the public OAuthBase helper also offers PLAINTEXT and
		/// RSASHA1.
		/// </summary>
		public enum SignatureTypes
		{
			HMACSHA1,
		}

		public string GenerateNonce()
		{
			// Gives 32 lowercase hex characters from 16 random bytes, unlike the public helper,
			// which returns a random decimal number as its nonce.
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
		}

		public string GenerateTimeStamp()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
		}

		/// <summary>
		/// Base string: METHOD&amp;enc(normalizedUrl)&amp;enc(normalizedRequestParameters); key: enc(consumerSecret)&amp;enc(tokenSecret).
		/// normalizedRequestParameters are the URL's query parameters and the oauth_ ones (oauth_token only when given),
		/// each name and value percent-encoded, sorted by name then value, joined as name=value with '&amp;'.
		/// Returns the Base64 HMAC-SHA1 digest.
		/// </summary>
		public string GenerateSignature(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret,
			string httpMethod, string timeStamp, string nonce, SignatureTypes signatureType,
			out string normalizedUrl, out string normalizedRequestParameters)
		{
			var parameters = new List<KeyValuePair<string, string>>();
			foreach (var pair in url.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string name = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
				parameters.Add(new KeyValuePair<string, string>(Decode(name), Decode(value)));
			}
			parameters.Add(new KeyValuePair<string, string>("oauth_consumer_key", consumerKey));
			parameters.Add(new KeyValuePair<string, string>("oauth_nonce", nonce));
			parameters.Add(new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"));
			parameters.Add(new KeyValuePair<string, string>("oauth_timestamp", timeStamp));
			parameters.Add(new KeyValuePair<string, string>("oauth_version", "1.0"));
			if (!string.IsNullOrEmpty(token))
			{
				parameters.Add(new KeyValuePair<string, string>("oauth_token", token));
			}

			var encoded = parameters.ConvertAll(p => new KeyValuePair<string, string>(Encode(p.Key), Encode(p.Value)));
			encoded.Sort((a, b) =>
			{
				int byName = string.CompareOrdinal(a.Key, b.Key);
				return byName != 0 ? byName : string.CompareOrdinal(a.Value, b.Value);
			});
			normalizedRequestParameters = string.Join("&", encoded.ConvertAll(p => p.Key + "=" + p.Value));

			normalizedUrl = url.Scheme.ToLowerInvariant() + "://" + url.Host.ToLowerInvariant();
			if (!url.IsDefaultPort)
			{
				normalizedUrl += ":" + url.Port;
			}
			normalizedUrl += url.AbsolutePath;

			string baseString = httpMethod.ToUpperInvariant() + "&" + Encode(normalizedUrl) + "&" + Encode(normalizedRequestParameters);
			string key = Encode(consumerSecret ?? string.Empty) + "&" + Encode(tokenSecret ?? string.Empty);
			using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
			{
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseString)));
			}
		}

		// RFC 3986 percent-encoding: everything but ALPHA, DIGIT, '-', '.', '_', '~'.
		static string Encode(string value)
		{
			return Uri.EscapeDataString(value ?? string.Empty);
		}

		static string Decode(string value)
		{
			return Uri.UnescapeDataString(value.Replace('+', ' '));
		}
	}
}

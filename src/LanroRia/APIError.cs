/*
 * Holds an API error code and description, either given directly or read from a deserialized JSON
 * response body.
 */
using System;
using System.Collections.Generic;

namespace LanroRia
{
	public class APIError
	{
        private int _code;
        private string _description;

        private Dictionary<string, object> _responseBody;

        public APIError(int code, string description)
        {
            _code = code;
            _description = description;
        }

        public APIError(Dictionary<string, object> responseBody)
        {
            _responseBody = responseBody;
            ParseResponseBody();
        }

        public int Code { get { return _code; } }
        public string Description { get { return _description; } }

        /// <summary>
        /// With a null body the code stays 0 and the description null.
        /// </summary>
        private void ParseResponseBody()
        {
            if (_responseBody == null) { return; }

            ParseCode();
            ParseDescription();
        }

        /// <summary>
        /// response_code is preferred and status is the fallback. The value is turned into text and
        /// parsed, so 401 or "401" both give 401, while a missing key or text like "denied" gives
        /// 0.
        /// </summary>
        private void ParseCode()
        {
            object code = null;
            _responseBody.TryGetValue("response_code", out code);
            if (code == null)
            {
                _responseBody.TryGetValue("status", out code);
            }
            if (code == null || !Int32.TryParse(code.ToString(), out _code))
            {
                _code = 0;
            }
        }

        /// <summary>
        /// exception is tried first; error is read only when that left the description null or
        /// empty.
        /// </summary>
        private void ParseDescription()
        {
            _responseBody.GetValueIfExists<string>("exception", ref _description);
            if (string.IsNullOrEmpty(_description))
            {
                _responseBody.GetValueIfExists<string>("error", ref _description);
            }
        }
	}
}

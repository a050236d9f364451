/*
 * Builds GET requests: the body dictionary, including the global params, becomes the
 * URLGetRequest's parameters, and no headers are added.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanroRia
{
	public class GetRequest : Request
	{

        public GetRequest(string path, Dictionary<string, object> body) : base(path, body) { }

        #region Creating
        protected override void CreateRequest()
        {
            CreateURLRequest();
        }

        /// <summary>
        /// CreateRequest calls this on each Send, so the URL request is rebuilt from the current
        /// _body every time.
        /// </summary>
        protected override void CreateURLRequest()
        {
            _urlRequest = new URLGetRequest(_url, _body);
        }
        #endregion

        #region Logging
        protected override void LogRequest()
        {
            Debug.Log("REQUEST: " + _url + "  " + ((URLGetRequest)_urlRequest).parameters);
        }
        #endregion
    }
}

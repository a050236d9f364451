/*
 * Builds JSON POST requests. The body is serialized once at construction, and each Send rebuilds
 * the JSON headers and the URLPostRequest around those bytes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanroRia
{

    public class PostRequest : Request
    {
        protected Dictionary<string, string> _headers;

        protected string _bodyJson;
        protected byte[] _bodyData;

        public PostRequest(string path, Dictionary<string, object> body) : base(path, body) { }

        protected override void CreateRequest()
        {
            CreateHeaders();
            CreateURLRequest();
        }

        protected override void CreateURLRequest()
        {
            _urlRequest = new URLPostRequest(_url, _bodyData, _headers);
        }

        /// <summary>
        /// Runs from the base constructor after the base has added the global params, so they are
        /// part of the JSON. Later changes to _body do not reach _bodyJson or _bodyData.
        /// </summary>
        protected override void CreateBody(Dictionary<string, object> body)
        {
            base.CreateBody(body);
            _bodyJson = MiniJSON.Json.Serialize(_body);
            _bodyData = StringByteArrayConverter.StringToByteArray(_bodyJson, false);
        }

        #region Headers
        /// <summary>
        /// A new dictionary on every call, so headers a subclass added on an earlier send do not
        /// carry over.
        /// </summary>
        protected void CreateHeaders()
        {
            _headers = new Dictionary<string, string>();
            _headers.Add("Content-Type", "application/json");
            _headers.Add("Accept", "application/json");
        }
        #endregion

        #region Logging
        protected override void LogRequest()
        {
            Debug.Log("REQUEST:  " + _url + "  " + _bodyJson);
        }
        #endregion
    }
}

/*
 * A POST request that adds an OAuth Authorization header built from Client's current key and
 * secret.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanroRia
{

    public class OAuthRequest : PostRequest
    {

        public OAuthRequest(string path, Dictionary<string, object> body) : base(path, body) { }

        #region Creating
        /// <summary>
        /// CreateHeaders must run first because it replaces _headers with a new dictionary, and the
        /// URL request is created last so it carries the Authorization header. Headers are rebuilt
        /// on each Send, so Add never meets a duplicate key.
        /// </summary>
        protected override void CreateRequest()
        {
            CreateHeaders();
            AddOAuthHeaders();
            CreateURLRequest();
        }

        private void AddOAuthHeaders()
        {
            Uri uri = new Uri(_url);
            string header = OAuthHeader.Generate(uri, Client.OauthKey, Client.OauthSecret);
            _headers.Add("Authorization", header);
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

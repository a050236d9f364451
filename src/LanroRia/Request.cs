/*
 * Base for API requests. The constructor fixes the URL and body; Send has the subclass build its
 * URLRequest, logs it when Client.ShouldLog is set, and routes the URLResponse into the given
 * Response.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanroRia
{
    public abstract class Request
    {
        protected string _url;
        protected Dictionary<string, object> _body;

        protected URLRequest _urlRequest;
        private string _versionPath;

        /// <summary>
        /// CreateBody is virtual and is called here, so a subclass override runs before that
        /// subclass's constructor body.
        /// </summary>
        public Request(string path, Dictionary<string, object> body)
        {
            CreateURLForPath(path);
            CreateBody(body);
        }

        #region Sending
        public void Send(Response response)
        {
            // Rebuilt on every Send, so headers such as the OAuth one are regenerated each time.
            CreateRequest();

            if (Client.ShouldLog)
            {
                LogRequest();
            }

            _urlRequest.Send(urlResponse =>
            {
                response.HandleResponse(urlResponse);
            });
        }
        #endregion

        #region URL Logic
        private void CreateURLForPath(string path)
        {
            // For example, path "users" gives Global.LanroRiaURL followed by "/api/v2.8/users".
            _url = string.Format("{0}{1}{2}", Global.LanroRiaURL, GetVersionPath(), path);
        }

        private string GetVersionPath()
        {
            if (_versionPath == null)
            {
                _versionPath = "/api/v2.8/";
            }
            return _versionPath;
        }
        #endregion

        #region Body Logic
        /// <summary>
        /// A null body becomes an empty dictionary. A given dictionary is used as it is, not
        /// copied, so the global params are applied to the caller's own instance.
        /// </summary>
        protected virtual void CreateBody(Dictionary<string, object> body) 
        {
            _body = body;
            if (_body == null)
            {
                _body = new Dictionary<string, object>();
            }

            AddGlobalBodyParams(_body);
        }

        private void AddGlobalBodyParams(Dictionary<string, object> dict)
        {
            dict.AddOrUpdate("product_key", "domino");
            dict.AddOrUpdate("product_uuid", "PRODUCT_UUID_PLACEHOLDER");

            string playerUUID = null;
            if (!string.IsNullOrEmpty(LocalUser.Instance.uuid))
            {
                playerUUID = LocalUser.Instance.uuid;
            }
            // player_uuid is always written; it is null when the local user has no uuid.
            dict.AddOrUpdate("player_uuid", playerUUID);
        }
        #endregion

        #region Virtuals
        protected abstract void CreateRequest();
        protected abstract void CreateURLRequest();
        protected abstract void LogRequest();
        #endregion
    }
}

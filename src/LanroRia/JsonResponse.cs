/*
 * Parses a JSON reply into status, timestamp, data, mailbox and error, then hands itself to the
 * completion. ParseResponse runs only when the base class found no network problem. Its steps run
 * in a fixed order because ParseStatus sets _responseStatus, which gates the rest: only "ok"
 * yields timestamp, data and mailbox, and only "error" yields an APIError.
 */
using System;
using System.Collections.Generic;

using MiniJSON;

namespace LanroRia
{

    public class JsonResponse : Response
    {
        private const string SuccessfulResponseStatus = "ok";

        private string _responseStatus;

        private Dictionary<string, object> _body;
        private Action<JsonResponse> _completion;
        private Dictionary<string, object> _data;
        private Dictionary<string, object> _mailbox;
        protected APIError _apiError;

        public JsonResponse(Action<JsonResponse> completion)
        {
            _completion = completion;
        }

        #region Getters
        public Dictionary<string, object> Data { get { return _data; } }
        public Dictionary<string, object> Mailbox { get { return _mailbox; } }
        public APIError APIError { get { return _apiError; } }
        #endregion

        #region HasError
        /// <summary>
        /// True only for an APIError parsed from an error status; network failures and timeouts
        /// show up through IsFail and IsTimeOut instead.
        /// </summary>
        public override bool HasError
        {
            get
            {
                if (_apiError == null)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion

        #region Handling Network Result
        public override void HandleResponse(URLResponse urlResponse)
        {
            base.HandleResponse(urlResponse);
            _completion(this);
        }
        #endregion

        #region Parse Response
        /// <summary>
        /// DeserializeJson must run first. A reply that is not a JSON object leaves _body null,
        /// every later step returns early, and the response has no data and no error.
        /// </summary>
        protected override void ParseResponse()
        {
            DeserializeJson();
            ParseStatus();
            ParseTimeStamp();
            ParseData();
            ParseMailbox();
            ParseError();
        }

        private void DeserializeJson()
        {
            _body = Json.Deserialize(_urlResponse.responseText) as Dictionary<string, object>;
        }

        private void ParseStatus()
        {
            if (_body == null) { return; }

            if (_body.ContainsKey<string>("response"))
            {
                _responseStatus = (string)_body["response"];
            }
        }

        private void ParseTimeStamp()
        {
            if (_body == null) { return; }
            if (_responseStatus != SuccessfulResponseStatus) { return; }
            
            DateTime dt;
            if (_body.ContainsKey<string>("timestamp") && DateTime.TryParse((string)_body["timestamp"], out dt))
            {
                // SpecifyKind labels the parsed value as UTC without converting it, and Client
                // compares it with DateTime.UtcNow as it stands.
                _serverTime = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            }
        }

        private void ParseData()
        {
            if (_body == null) { return; }
            if (_responseStatus != SuccessfulResponseStatus) { return; }

            if (_body.ContainsKey<Dictionary<string, object>>("data"))
            {
                _data = (Dictionary<string, object>)_body["data"];
            }
        }

        private void ParseMailbox()
        {
            if (_body == null) { return; }
            if (_responseStatus != SuccessfulResponseStatus) { return; }

            if (_body.ContainsKey<Dictionary<string, object>>("mbox"))
            {
                _mailbox = _body["mbox"] as Dictionary<string, object>;
            }
        }

        private void ParseError()
        {
            if (_body == null) { return; }
            // Any status other than ok or error leaves data, mailbox and APIError all null.
            if (_responseStatus != "error") { return; }

            _apiError = new APIError(_body);
        }
        #endregion
    }
}

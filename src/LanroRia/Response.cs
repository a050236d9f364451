/*
 * Base for parsed replies. HandleResponse classifies the URLResponse as success, fail or timeout,
 * asserts on failures, lets subclasses parse only successful replies, and logs when
 * Client.ShouldLog is set. Subclasses call the base first and then their completion.
 */
using System;
using UnityEngine;

namespace LanroRia
{

	public abstract class Response
	{
        protected URLResponse _urlResponse;
        protected DateTime? _serverTime;
        protected Status _status;

        protected enum Status
        {
            Success,
            Fail,
            TimeOut
        }

        public DateTime? ServerTime { get { return _serverTime; } }
        public bool IsSuccess { get { return _status == Status.Success; } }
        public bool IsFail { get { return _status == Status.Fail; } }
        public bool IsTimeOut { get { return _status == Status.TimeOut; } }

        public virtual bool HasError { get { return false; } }

        public virtual void HandleResponse(URLResponse urlResponse)
        {
            _urlResponse = urlResponse;

            DetermineNetworkStatusFromURLResponse();
            HandleBadNetworkStatus();

            // Parsing is skipped on fail or timeout, so the fields a subclass parses keep their
            // defaults.
            if (IsSuccess)
            {
                ParseResponse();
            }

            if (Client.ShouldLog)
            {
                LogResponse();
            }
        }

        #region Network Status

        protected void DetermineNetworkStatusFromURLResponse()
        {
            // Timeout is checked before error, so a timed-out reply is TimeOut even if it also has
            // an error string; a null or empty error means success.
            _status = Status.Success;
            if (_urlResponse.didTimeOut)
            {
                _status = Status.TimeOut;
            }
            else if (!string.IsNullOrEmpty(_urlResponse.error))
            {
                _status = Status.Fail;
            }
        }

        private void HandleBadNetworkStatus()
        {
            // Only Fail asserts; a timeout passes without one.
            if (IsFail)
            {
                Melvenex.Assert.Fail("Bad Network Status: " + _urlResponse.error);
            }
        }
        #endregion

        #region Virtuals

        protected virtual void ParseResponse() { }

        #endregion

        #region Debugging

        protected virtual void LogResponse()
        {
            Debug.Log("RESPONSE: " + _urlResponse.url + "   " + _urlResponse.responseText);
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            return string.Format("status: {0}", _status);
        }
        #endregion
    }
}

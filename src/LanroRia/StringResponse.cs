/*
 * Keeps the raw reply text as Body and hands itself to the completion after the base handling.
 */
using System;
namespace LanroRia
{

	public class StringResponse : Response
	{
		private Action<StringResponse> _completion;
		private string _body;

		public StringResponse(Action<StringResponse> completion) 
		{
			_completion = completion;
		}

		#region Getters
		public string Body { get { return _body; } }
		#endregion

		#region Handling Network Result
		public override void HandleResponse(URLResponse urlResponse)
		{
			base.HandleResponse(urlResponse);
			_completion(this);
		}
		#endregion

        #region Parsing
        /// <summary>
        /// Only called on success, so Body is null after a failure or timeout.
        /// </summary>
        protected override void ParseResponse()
        {
            _body = _urlResponse.responseText;
        }
        #endregion
    }
}

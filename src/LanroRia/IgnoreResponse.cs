/*
 * Runs the base status handling and then always invokes the completion, whatever the status; no
 * body is parsed.
 */
using System;

namespace LanroRia
{
	public class IgnoreResponse : Response
	{
        Action<IgnoreResponse> _completion;

        public IgnoreResponse(Action<IgnoreResponse> completion)
        {
            _completion = completion;
        }

        public override void HandleResponse(URLResponse urlResponse)
        {
            base.HandleResponse(urlResponse);
            _completion(this);
        }
	}
}

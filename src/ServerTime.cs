/*
 * Fetches the current time from the server and passes it back, converted to local time, together
 * with the ModelResponse.
 */
using System;
using System.Collections.Generic;

public class ServerTime
{	
	private const string Endpoint = "getServerTime";

    private DateTime _time;

	public ServerTime () {}
	
	public void Fetch(Action<DateTime, ModelResponse> completion)
	{
		// The request carries no body.
		LanroRia.PostRequest request = new LanroRia.PostRequest(Endpoint, null);
				
		LanroRia.Client.MakeRequest(request, this.FetchCompletion(completion));
	}
	
	private Action<LanroRia.JsonResponse> FetchCompletion(Action<DateTime, ModelResponse> completion)
	{
		return delegate(LanroRia.JsonResponse response) 
		{
			ModelResponse modelResponse = new ModelResponse(response);
			
			if (modelResponse.IsSuccess)
			{
				this.ParseDateFromResponse(response.Data);
			}
					
			// Completion always runs with _time. After a failure, or a missing or unparseable
			// datetime, that is the last parsed value, or DateTime.MinValue if none was ever
			// parsed, so callers should check the ModelResponse first.
			completion (this._time, modelResponse);
		};
	}
	
	private void ParseDateFromResponse(Dictionary<string, object> response)
	{
		if (response != null)
		{
            if (response.ContainsKey("datetime"))
			{
                string dateString = (string)response["datetime"];

				// Parsed into a local first, so a failed parse keeps the last parsed value.
				DateTime parsedTime;
				if (DateTime.TryParse(dateString, out parsedTime))
				{
                    this._time = parsedTime.ToLocalTime();
				}
			}
		}
	}
}

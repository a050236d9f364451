/*
 * Wraps an int status code with three built-in values: 0 Success, 1 Fail and 2 Timeout. Subclasses
 * widen the accepted set by overriding ValidateStatus, and any code nobody accepts becomes Fail.
 * It can be built from a raw int, a transport response or an API error, and each route ends in the
 * int check. Equality and hashing use the status alone, so separately built instances with the
 * same code compare equal.
 */
using System;

public class ModelResponse : IEquatable<ModelResponse>
{
	public const int SuccessValue = 0;
	public const int FailValue = 1;
	public const int TimeoutValue = 2;
	protected int _status;

	public static ModelResponse Success = new ModelResponse(SuccessValue);
	public static ModelResponse Fail = new ModelResponse(FailValue);
	public static ModelResponse Timeout = new ModelResponse(TimeoutValue);

	public bool IsSuccess
	{
		get { return _status == SuccessValue; }
	}
	public bool IsFail
	{
		get { return _status == FailValue; }
	}
	public bool IsTimeout
	{
		get { return _status == TimeoutValue; }
	}

	public ModelResponse()
	{
		// With no input the status is Fail.
		_status = FailValue;
	}

	public ModelResponse(int status)
	{
		SetStatus(status);
	}

	public ModelResponse(LanroRia.Response response)
	{
		SetStatus(response);
	}

	public ModelResponse(LanroRia.APIError error)
	{
			SetStatus(error);
	}

	private void SetStatus(LanroRia.Response response)
	{
		// Order of checks: success with no error gives 0, then timeout gives 2, then a JSON
		// response takes its API error code. Anything else, including null, is Fail.
		if (response == null)
		{
			_status = FailValue;
		}
		else 
		{
			if (response.IsSuccess && !response.HasError)
			{
				_status = SuccessValue;
			}
			else if (response.IsTimeOut)
			{
				_status = TimeoutValue;
			} 
			else if (!SetStatusWithAPIError(response))
			{
				_status = FailValue;
			}
		}
	}

	private void SetStatus(LanroRia.APIError error)
	{
		if (error == null)
		{
			_status = FailValue;
		}
		else 
		{
			// The API error code passes through the same validity check as a raw int.
			SetStatus(error.Code);
		}
	}

	private void SetStatus(int status) 
	{
		// For example, 404 becomes Fail on a plain ModelResponse but is kept by a subclass whose
		// ValidateStatus accepts it.
		if (IsStatusValid(status))
		{
			_status = status;
		}
		else 
		{
			_status = FailValue;
		}
	}

	/// <summary>
	/// Returns true for any JsonResponse, even when its code is rejected or its APIError is null,
	/// because SetStatus has already fallen back to Fail in those cases.
	/// </summary>
	private bool SetStatusWithAPIError(LanroRia.Response response)
	{
		if(!(response is LanroRia.JsonResponse))
		{
			return false;
		}
		LanroRia.JsonResponse jsonResponse = (LanroRia.JsonResponse)response;
		SetStatus(jsonResponse.APIError);
		return true;
	}

	private bool IsStatusValid(int status)
	{
		if (status == SuccessValue)
		{
			return true;
		}
		else if (status == FailValue)
		{
			return true;
		}
		else if (status == TimeoutValue)
		{
			return true;
		}
		// Codes other than 0, 1 and 2 are accepted only if a subclass override allows them.
		return ValidateStatus(status);
	}

	protected virtual bool ValidateStatus(int status)
	{
		return false;
	}
		
	public override int GetHashCode ()
	{
		// Matches Equals, which also compares only the status.
		return _status;
	}

	public override bool Equals (object obj)
	{
		if (!(obj is ModelResponse))
		{
			return false;
		}
		ModelResponse response = (ModelResponse)obj;
		return _status == response._status;
	}

	public bool Equals (ModelResponse response)
	{
		if (((object)response) == null)
		{
			return false;
		}
		return _status == response._status;
	}

	public override string ToString()
	{
		return string.Format("status: {0}", _status);
	}

	public static bool operator == (ModelResponse modelResponse1, ModelResponse modelResponse2)
	{
		// A null left operand gives false, even when both sides are null; a null right operand
		// makes Equals return false.
		if (((object)modelResponse1) == null)
		{
			return false;
		}
		return modelResponse1.Equals (modelResponse2);
	}

	public static bool operator != (ModelResponse modelResponse1, ModelResponse modelResponse2)
	{
		if (((object)modelResponse1) == null)
		{
			// A null left operand also gives false here, so with null on the left both == and !=
			// return false.
			return false;
		}
		return !modelResponse1.Equals (modelResponse2);
	}

}

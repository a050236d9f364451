/*
 * Singleton client for a JSON API. Post builds the URL from the base address, a fixed version path
 * and the endpoint. It adds product fields to the body, optionally signs the request with an OAuth
 * header built from device identifiers, and reports a NetworkStatus plus the response's data
 * dictionary to its callback. Missing credentials trigger one device authorization followed by a
 * retry, and a 401 error leads to a server-time check and then reauthorization. Instance flags
 * limit these retries, and GetServerTime reuses Post to read the server clock.
 */
using System;
using System.Collections.Generic;

public class LanroRiaClient
{


  public delegate void RequestFinished(NetworkStatus networkStatus, Dictionary<string, object> response);


  /// <summary>
  /// Key and secret are read from Device on every access and are not cached here.
  /// </summary>
  public string OauthKey { get { return Device.Instance.UDID; } }
  public string OauthSecret { get { return Device.Instance.UUID; } }


  #region Singleton

  private string _versionPath;

  private LanroRiaClient()
  {
    _versionPath = "/api/v2.1/";
  }

  private static LanroRiaClient instance;

  private static object syncRoot = new System.Object();

  public static LanroRiaClient Instance
  {
    get
    {
      if (instance == null)
      {
        lock (syncRoot)
        {
          if (instance == null)
            instance = new LanroRiaClient();
        }
      }

      return instance;
    }
  }

  #endregion


  #region Public

  public void GetServerTime(Action<DateTime, NetworkStatus> completion)
  {

    // Completion is called once in every case, with the device clock as the fallback. It falls
    // back when the request fails, the datetime key is missing or its text does not parse; in the
    // last two cases the status can still be Success.
    LanroRiaClient.RequestFinished requestCompletion = delegate(NetworkStatus networkStatus, Dictionary<string, object> response) {
      if (networkStatus == NetworkStatus.Success &&
          response != null &&
          response.ContainsKey("datetime") )
      {
        string datetimeString = (string)response["datetime"];
        DateTime serverTime;
        if (datetimeString != null && DateTime.TryParse(datetimeString, out serverTime))
        {
          // The time is converted to local time so callers can subtract DateTime.Now directly, as
          // HandleUnauthorized does.
          serverTime = serverTime.ToLocalTime();
          completion(serverTime, networkStatus);
          return;
        }
      }

      completion(DateTime.Now, networkStatus);
    };

    // Sent without OAuth, so it does not depend on the device already being authorized.
    LanroRiaClient.Instance.Post("getServerTime/", null, false, requestCompletion);
  }

  /// <summary>
  /// The first flag allows one authorize-and-retry while credentials are missing, and any response
  /// without a transport error resets it. The second flag is set once a 401-triggered
  /// reauthorization succeeds, and it then blocks further ones.
  /// </summary>
  private bool _hasRefetchedMissingOAuthToken;
  private bool _hasRefetchedBadOAuthToken;

  public void Get(string path, Dictionary<string, object> body, bool isOAuth, LanroRiaClient.RequestFinished completion)
  {
  }

  /// <summary>
  /// Starts an hour back so the first unreachable-network alert is not suppressed.
  /// </summary>
  private DateTime _lastNetworkAlertTime = DateTime.Now.AddHours(-1);

  public void Post(string path,
                   Dictionary<string, object> body,
                   bool isOAuth,
                   LanroRiaClient.RequestFinished completion,
                   bool suppressAssertions = false)
  {
    // The alert appears at most once every 60 seconds, and the request is still sent afterwards.
    if (!NetworkConnectivity.IsNetworkReachable())
    {
      var span = (DateTime.Now - _lastNetworkAlertTime);
      if (span.TotalSeconds > 60)
      {
        Alert.Instance.Show("Network Unavailable", "You are not currently able to connect to the internet", "OK", null);
        _lastNetworkAlertTime = DateTime.Now;
      }
    }

    if (isOAuth && 
        (String.IsNullOrEmpty(this.OauthKey) || String.IsNullOrEmpty(this.OauthSecret))
        ) {

	    // The first time, the device is authorized and the same request is resent; the flag stops
	    // an endless loop if no credentials result. Later calls fail at once.
	    if (!_hasRefetchedMissingOAuthToken) {
		    _hasRefetchedMissingOAuthToken = true;

	      Device.Instance.Authorize(delegate(ModelResponse status) {
	        this.Post(path, body, isOAuth, completion);
	      });
	    } else {
		    completion(NetworkStatus.Failed, null);
		    if (!suppressAssertions) {
		      Melvenex.Assert.Fail("oauth call but no oauth token");
        }
	    }
	    
	    return;
    }

    // Example: the endpoint getServerTime/ yields the base URL followed by
    // /api/v2.1/getServerTime/.
    string url = Global.LanroRiaURL + this._versionPath + path;

    // A null body becomes an empty dictionary so the product fields can still be added; a caller's
    // own dictionary is modified in place.
    if (body == null)
    {
      body = new Dictionary<string, object>();
    }

    body.Add("product_key", "domino");
    body.Add("product_uuid", "YOUR_PRODUCT_UUID");

    string json = MiniJSON.Json.Serialize(body);

    byte[] postBody = StringByteArrayConverter.StringToByteArray(json, false);

    var headers = this.CreateHeaders();
    // The OAuth header is generated from the full URL, so it must be added after the URL is final.
    if (isOAuth)
    {
        this.AddOAuthHeader(headers, url);
    }

    new URLPostRequest(url, postBody, headers).Send(delegate(URLResponse response) {

        NetworkStatus networkStatus = NetworkStatus.Failed;
        Dictionary<string, object> apiData = null;

        // A timeout takes priority. Otherwise success needs no transport error and a JSON object
        // whose response is "ok". Data is optional, so apiData can stay null even on success.
        if (response.didTimeOut)
        {
            networkStatus = NetworkStatus.TimedOut;
        }
        else
        {
            var requestSucceeded = false;

            if ( string.IsNullOrEmpty(response.error) )
            {
            // Any delivered response resets the missing-token retry, so a later loss of
            // credentials can trigger another authorization.
            _hasRefetchedMissingOAuthToken = false;

            var responseText = response.responseText;
            
            var json2 = MiniJSON.Json.Deserialize(responseText) as Dictionary<string, object>;
            if ( json2 != null && json2.ContainsKey("response")) {

            	var statusString = json2["response"] as string;
              if (statusString == "ok")
              {
                requestSucceeded = true;
                if (json2.ContainsKey("data"))
                {
                  apiData = json2["data"] as Dictionary<string, object>;
                }
              }
              else
              {
                   // Non-ok responses reach HandleAPIError only when assertions are not
                   // suppressed, so suppressing them also skips the 401 recovery.
                   if (!suppressAssertions)
                   {
                     this.HandleAPIError(response);
                   }
              }
            }
            } else {
                if (!suppressAssertions)
                {
                    Melvenex.Assert.Fail("WWW Error: " +  response.error);
                }
            }
            
            if ( requestSucceeded ) {
              networkStatus = NetworkStatus.Success;
            }
        }

        // The completion runs here for every delivered response; apiData is null unless the
        // response was ok and carried a data object.
        completion(networkStatus, apiData);

    });

  }

  private void HandleAPIError(URLResponse response)
  {
    var error = Error.ErrorFromResponseText(response.responseText);
    if (error != null)
    {
      Melvenex.Assert.Fail("API Error: " + error.Code + "  " + error.Description);
      // 401 recovery only runs until a reauthorization has succeeded once.
      if (error.Code == 401 && !_hasRefetchedBadOAuthToken)
      {
        this.HandleUnauthorized();
      }
    }
    else
    {
      Melvenex.Assert.Fail("API Error: " + response.responseText);
    }
  }

  private void HandleUnauthorized()
  {
    // If the time request itself fails, the clock check is skipped and reauthorization goes ahead.
    this.GetServerTime(delegate(DateTime dt, NetworkStatus dateStatus) {
      if (dateStatus == NetworkStatus.Success)
      {
        // A clock off by more than 4 minutes either way shows an alert and skips reauthorization.
        // For example, server 10:06 against device 10:00 is off by 6 minutes.
        var localTimeDifference = dt - DateTime.Now;
        if (localTimeDifference.TotalMinutes > 4 || localTimeDifference.TotalMinutes < -4)
        {
          Alert.Instance.Show("Time Incorrect", "Please enable automatic time in your device settings.", "OK", null);
          return;
        }
      }

      Device.Instance.Authorize(delegate (ModelResponse authStatus) {
        if (authStatus.IsSuccess)
        {
          _hasRefetchedBadOAuthToken = true;
        }
      });
    });
  }

  #endregion


  #region Private

  #region Error
  private class Error
  {
    public int Code;
    public string Description;

    public Error(int code, string description) {
      this.Code = code;
      this.Description = description;
    }

    /// <summary>
    /// Returns an Error only for a JSON object whose response is "error"; a response_code that does
    /// not parse as an integer becomes code 0.
    /// </summary>
    public static Error ErrorFromResponseText(string responseText) {
      string jsonString = responseText;
      
      var json = MiniJSON.Json.Deserialize(jsonString) as Dictionary<string, object>;
      if ( json != null ) {
      	var statusString = json["response"] as string;
      	if ( statusString != null && statusString == "error" ) {
              object responseCodeRaw = null;
              json.TryGetValue("response_code", out responseCodeRaw);

              int statusCode;
              if (!int.TryParse(responseCodeRaw.ToString(), out statusCode))
              {
                statusCode = 0;
              }

              var exception = string.Empty;
              json.GetValueIfExists("exception", ref exception);
              return new Error(statusCode, exception);
          }
      }
      return null;
    }
  }
  #endregion

  /// <summary>
  /// A fresh dictionary is created per request, because AddOAuthHeader adds to it.
  /// </summary>
  private Dictionary<string, string> CreateHeaders()
  {
    return new Dictionary<string, string>()
    {
      {"Content-Type", "application/json"},
      {"Accept", "application/json"},
    };
  }

  private void AddOAuthHeader(Dictionary<string, string> headers, string url)
  {
    var authHeader = OAuthHeader.Generate(new Uri(url),
                                          this.OauthKey,
                                          this.OauthSecret);

    headers.Add("Authorization", authHeader);
  }

  #endregion
}

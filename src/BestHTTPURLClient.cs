/*
 * Wraps one URLRequest in a Transaction that builds a BestHTTP request once, sends it, and races
 * it against a CoroutineProxy timer of URLClient.timeout. The HTTP callback and the timer share
 * the _hasCompleted, _hasTimedOut and _attempt fields, so whichever finishes first decides the
 * outcome. An error reply, or a timeout when retryOnTimeout is set, can trigger a resend of the
 * same HTTPRequest. Both paths share _didRetry, so a transaction resends at most once in total.
 * The result reaches the caller's completion as a URLResponse.
 */
using System;
using BestHTTP;
using System.Collections.Generic;

public static class BestHTTPURLClient
{
    /// <summary>
    /// retryOnTimeout is set by the object initializer after the constructor has built the HTTP
    /// request; it is only read when a timer fires, so the order is fine.
    /// </summary>
    public static void MakeRequest(URLRequest urlRequest, bool retryOnTimeout, Action<URLResponse> completion)
    {
        new Transaction(urlRequest, completion)
            {
                retryOnTimeout = retryOnTimeout
            }.
            Send();
    }

    class Transaction
    {
        public bool retryOnTimeout;

        URLRequest _urlRequest;

        Action<URLResponse> _completion;
        HTTPRequest _httpRequest;
        /// <summary>
        /// _hasTimedOut makes the HTTP callback drop a reply that arrives after the timeout
        /// response went out; _hasCompleted makes a pending timer do nothing once a reply was
        /// handled.
        /// </summary>
        bool _hasTimedOut;
        bool _hasCompleted;
        bool _didRetry;
        /// <summary>
        /// Counts sends; each timer captures the value current when it started and acts only while
        /// it still matches.
        /// </summary>
        int _attempt;

        /// <summary>
        /// The HTTP request is built here, so Send and any retry reuse the same HTTPRequest object
        /// with its headers and body.
        /// </summary>
        public Transaction(URLRequest urlRequest, Action<URLResponse> completion)
        {
            _urlRequest = urlRequest;
            _completion = completion;

            GenerateHTTPRequest();
        }

        public void Send()
        {
            // Reset on every attempt, so a retry gets a fresh timeout and its reply can be
            // accepted again.
            _hasCompleted = false;
            _hasTimedOut = false;
            // The first send makes _attempt 1 and a retry makes it 2, so the timer started for
            // attempt 1 sees 1 != 2 and returns.
            _attempt++;

            // A timer from an earlier attempt may still be pending; it ignores later attempts.
            StartTimeout();
            _httpRequest.Send();
        }

        #region HTTPRequest
        /// <summary>
        /// Picks the builder by the runtime subtype of _urlRequest. It then applies the settings
        /// both share: UseAlternateSSL is turned off and the User-Agent comes from URLClient.
        /// </summary>
        private void GenerateHTTPRequest()
        {
            if (_urlRequest is URLGetRequest)
            {
                GenerateGetRequest();
            }
            else if (_urlRequest is URLPostRequest)
            {
                GeneratePostRequest();
            }

            _httpRequest.UseAlternateSSL = false;

            _httpRequest.AddHeader("User-Agent", URLClient.userAgentString);
        }

        private void GenerateGetRequest()
        {
            URLGetRequest urlGetRequest = _urlRequest as URLGetRequest;
            // The parameters are appended verbatim: url "x" with parameters "y" gives "xy", so any
            // separator must already be in one of the parts.
            string urlString = string.Format("{0}{1}", (urlGetRequest).url, (urlGetRequest).parameters);

            _httpRequest = new HTTPRequest(new Uri(urlString), GetHTTPCompletion());
        }

        private void GeneratePostRequest()
        {
            URLPostRequest urlPostRequest = _urlRequest as URLPostRequest;

            _httpRequest = new HTTPRequest(new Uri((urlPostRequest).url), HTTPMethods.Post, GetHTTPCompletion());
            _httpRequest.RawData = (urlPostRequest).postBody;

            // The caller's headers are added after the body is set; GenerateHTTPRequest adds the
            // User-Agent afterwards.
            foreach (KeyValuePair<string, string> pair in (urlPostRequest).headers)
            {
                _httpRequest.AddHeader(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// The delegate closes over this Transaction, so every send of the reused request reports
        /// into the same fields.
        /// </summary>
        private OnRequestFinishedDelegate GetHTTPCompletion()
        {
            return delegate (HTTPRequest httpRequest, HTTPResponse httpResponse)
            {
                // Once the timer has delivered a timeout response, any later reply is discarded.
                if (_hasTimedOut)
                {
                    return;
                }
                _hasCompleted = true;
                URLResponse urlResponse = GenerateURLResponse(httpRequest, httpResponse);

                // An error reply is resent if the one retry is still unused. After that Retry
                // returns false and the error is delivered.
                if (!string.IsNullOrEmpty(urlResponse.error) && Retry())
                {
                    return;
                }
                _completion(urlResponse);
            };
        }
        #endregion

        #region Timeout
        /// <summary>
        /// Each attempt starts its own delayed lambda; capturing attempt here lets a stale timer
        /// recognise itself.
        /// </summary>
        private void StartTimeout()
        {
            int attempt = _attempt;
            AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(URLClient.timeout, () =>
                {
                    if (_hasCompleted || attempt != _attempt)
                    {
                        return;
                    }

                    // When retryOnTimeout is off, or the retry is already spent, the timeout is
                    // final.
                    if (retryOnTimeout && Retry())
                    {
                        return;
                    }

                    // Set before delivering, so a reply arriving later is ignored by the HTTP
                    // callback.
                    _hasTimedOut = true;

                    // A timeout response carries no text and no error, only the timeout flag,
                    // which Response maps to its TimeOut status.
                    URLResponse urlResponse = new URLResponse(_urlRequest.url, null, null, true);
                    _completion(urlResponse);
                });
        }
        #endregion

        #region URLResponse
        /// <summary>
        /// Text is kept only when GetErrorString finds no error and a response object exists. With
        /// no exception and no response, both text and error are null.
        /// </summary>
        private URLResponse GenerateURLResponse(HTTPRequest httpRequest, HTTPResponse httpResponse)
        {
            string text = null;

            string error = GetErrorString(httpRequest, httpResponse);
            if (error == null && httpResponse != null)
            {
                text = httpResponse.DataAsText;
            }
            else
            {
                text = null;
            }

            return new URLResponse(_urlRequest.url, text, error, false);
        }

        /// <summary>
        /// An exception takes precedence over the status code. Codes below 400, redirects included,
        /// count as no error; for example 404 with message Not Found gives "404: Not Found".
        /// </summary>
        private string GetErrorString(HTTPRequest request, HTTPResponse response)
        {
            if (request.Exception != null)
            {
                return request.Exception.ToString();
            }
            else if (response != null && response.StatusCode >= 400)
            {
                return string.Format("{0}: {1}", response.StatusCode, response.Message);
            }
            return null;
        }
        #endregion

        #region Retry
        /// <summary>
        /// _didRetry is set before Send, so the error path and the timer path together allow one
        /// resend, never two.
        /// </summary>
        private bool Retry()
        {
            if (!_didRetry)
            {
                _didRetry = true;
                Send();
                return true;
            }
            return false;
        }
        #endregion
    }
}

/*
 * Sends requests through Unity's WWW inside a coroutine, racing each one against a timer of
 * URLClient.timeout seconds. A Transaction per request holds the shared flags; whichever of the
 * coroutine or the timer finishes first sets its flag so the other stands down. After an error, or
 * after a timeout when retries are on, the transaction sends once more. Leftover first-attempt
 * coroutines and timers recognise themselves by comparing the retry flag they captured at the
 * start. The completion receives a URLResponse holding the text, the error, or the timed-out
 * marker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class UnityURLClient
{
    public static void MakeRequest(URLRequest urlRequest, bool retryOnTimeout, Action<URLResponse> completion)
    {
        Transaction transaction = new Transaction(urlRequest, completion) {
            retryOnTimeout = retryOnTimeout
        };
        transaction.Send();
    }

    private class Transaction
    {
        public bool retryOnTimeout;
        
        private URLRequest _urlRequest;
        private Action<URLResponse> _completion;

        private bool _hasTimedOut;
        private bool _hasCompleted;
        private bool _didRetry;

        public Transaction(URLRequest urlRequest, Action<URLResponse> completion)
        {
            _urlRequest = urlRequest;
            _completion = completion;
        }

        public void Send()
        {
            _hasCompleted = false;
            _hasTimedOut = false;
            StartTimeout();            
            AutoInstantiatingSingleton<CoroutineProxy>.Instance.StartCoroutine(MakeRequest());
        }

        private IEnumerator MakeRequest()
        {
            // Records whether this run is the retry. If a retry started while this first attempt
            // was still in flight, this attempt's result is dropped below.
            bool isRetry = _didRetry;
            WWW www = GetWWW();
            yield return www;
            
            if(_hasTimedOut) {
                yield break;
            } else if(_didRetry && ! isRetry) {
                yield break;
            }

            // Marking completion first makes this attempt's pending timer return without firing.
            _hasCompleted = true;
            string responseText = null;
            if(! string.IsNullOrEmpty(www.error)) {
                // The first error triggers one resend and ends this run. A second error falls
                // through and reports the error with null text.
                bool shouldStop = Retry();
                if(shouldStop) {
                    yield break;
                }
            } else {
                responseText = www.text;
            }

            URLResponse response = new URLResponse(_urlRequest.url, responseText, www.error, false);
            _completion(response);

            www.Dispose();
        }

        private WWW GetWWW()
        {
            if(_urlRequest is URLGetRequest) {
                return GetGetWWW();
            } else if(_urlRequest is URLPostRequest) {
                return GetPostWWW();
            } else {
                return null;
            }
        }

        private WWW GetGetWWW()
        {
            URLGetRequest getRequest = _urlRequest as URLGetRequest;
            // Joins the url and parameters with nothing in between; for example, "a/b" and "?x=1"
            // give "a/b?x=1".
            string url = string.Format("{0}{1}", getRequest.url, getRequest.parameters);
            return new WWW(url, null, GetHeaders(null));
        }

        private WWW GetPostWWW()
        {
            URLPostRequest postRequest = _urlRequest as URLPostRequest;
            return new WWW(postRequest.url, postRequest.postBody, GetHeaders(postRequest.headers));
        }

        private Dictionary<string, string> GetHeaders(Dictionary<string, string> headers)
        {
            if(headers == null) {
                headers = new Dictionary<string, string>();
            }
            
            // A User-Agent supplied by the caller is kept; the shared agent string is added only
            // on mobile. The caller's dictionary is modified in place.
            if(! headers.ContainsKey("User-Agent") && Global.Platform == Platform.Mobile) {
                headers.Add("User-Agent", URLClient.userAgentString);
            }

            return headers;
        }

        private void StartTimeout()
        {
            bool isRetry = _didRetry;
            // Each timer belongs to one attempt and returns if that attempt has finished or been
            // replaced by a retry. Otherwise, with retries on, the first timeout resends and
            // returns. A second timeout, or any timeout with retries off, marks the transaction
            // timed out so the late WWW result is ignored, then reports didTimeOut.
            AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(URLClient.timeout, () => {
                if(_hasCompleted || (_didRetry && ! isRetry)) {
                    return;
                } else if(retryOnTimeout) {
                    bool shouldCancel = Retry();
                    if(shouldCancel) {
                        return;
                    }
                }

                _hasTimedOut = true;
                URLResponse response = new URLResponse(_urlRequest.url, null, null, true);
                _completion(response);
            });
        }

        private bool Retry()
        {
            // Allows one resend per transaction and returns true when it resent, so the caller
            // stops reporting.
            if(! _didRetry) {
                _didRetry = true;
                Send();
                return true;
            } else {
                return false;
            }
        }
    }
}

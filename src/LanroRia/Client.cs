/*
 * Static front end for LanroRia API calls. Each MakeRequest overload sends a Request with a
 * matching Response subclass. On the reply it records server time, forwards the mailbox to
 * DidReceiveMailboxMessage subscribers and checks for API errors. POSTs that are OAuthRequest
 * instances wait until Device has OAuth credentials: Client authorizes first, then resends once
 * with throttleAuthorization set. A 401 API error starts a server time check and, until one
 * reauthorization succeeds, a new Authorize call.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Melvenex;

namespace LanroRia
{
    public static class Client
    {
        public static event Action<Dictionary<string, object>> DidReceiveMailboxMessage;

        public static bool ShouldLog = false;

        /// <summary>
        /// Updated after every reply by GetServerTimeOffset; serverTimeOffset is local UTC minus
        /// server time.
        /// </summary>
        public static DateTime serverTime;
        public static TimeSpan serverTimeOffset;

        /// <summary>
        /// Read live from Device on every access, so a request built after Authorize sees the new
        /// values.
        /// </summary>
        public static string OauthKey          { get { return Device.Instance.UDID; } }
        public static string OauthSecret       { get { return Device.Instance.UUID; } }

        /// <summary>
        /// Becomes true only after a reauthorization started by a 401 succeeds; from then on later
        /// 401s no longer reauthorize.
        /// </summary>
        private static bool _hasTriedToReauthorize = false;
        /// <summary>
        /// Starts an hour back, so the first unreachable-network check can alert at once.
        /// </summary>
        private static DateTime _lastNetworkAlertTime = DateTime.Now.AddHours(-1);

        #region GET requests

        /// <summary>
        /// String replies skip API error and mailbox handling; only server time is recorded.
        /// </summary>
        public static void MakeRequest(GetRequest request, Action<StringResponse> completion)
        {
            request.Send(new StringResponse(response =>
            {
                GetServerTimeOffset(response.ServerTime);

                if (completion != null)
                {
                    completion(response);
                }
            }));
        }

        /// <summary>
        /// Error, server time and mailbox are handled before the caller's completion runs, so the
        /// completion sees the updated state.
        /// </summary>
        public static void MakeRequest(GetRequest request, Action<JsonResponse> completion)
        {
            request.Send(new JsonResponse(response =>
            {
                HandleAPIError(response.APIError);
                GetServerTimeOffset(response.ServerTime);
                SendMailbox(response.Mailbox);

                if (completion != null)
                {
                    completion(response);
                }
            }));
        }

        #endregion

        #region POST requests

        /// <summary>
        /// Fire-and-forget POST. If authorization is needed and fails, the request is dropped
        /// without any callback.
        /// </summary>
        public static void MakeRequest(PostRequest request, bool throttleAuthorization = false)
        {
            if (!throttleAuthorization && NeedsAuthorization(request))
            {
                Authorize(success =>
                {
                    if (success)
                    {
                        // Passing true skips the authorization check on the resend, so one call
                        // authorizes at most once, even if the credentials are still empty.
                        MakeRequest(request, true);
                    }
                });
                return;
            }

            request.Send(new IgnoreResponse(response => 
            {
                GetServerTimeOffset(response.ServerTime);
            }));
        }

        /// <summary>
        /// Unlike the overload without completion, this one checks network reachability and reports
        /// an authorization failure to the caller.
        /// </summary>
        public static void MakeRequest(PostRequest request, Action<JsonResponse> completion, bool throttleAuthorization = false)
        {
            AlertIfNetworkUnreachable();

            if (!throttleAuthorization && NeedsAuthorization(request))
            {
                Authorize(success =>
                {
                    if (success)
                    {
                        MakeRequest(request, completion, true);
                    }
                    else
                    {
                        Melvenex.Assert.Fail("oauth call but no oauth token");
                        if (completion != null)
                        {
                            // OAuthFailResponse has success status and a 401 APIError, so the
                            // caller sees HasError rather than IsFail. It skips HandleAPIError, so
                            // no reauthorization starts from it.
                            completion(new OAuthFailResponse());
                        }
                    }
                });
                return;
            }

            request.Send(new JsonResponse(response =>
            {
                HandleAPIError(response.APIError);
                GetServerTimeOffset(response.ServerTime);
                SendMailbox(response.Mailbox);

                if (completion != null)
                {
                    completion(response);
                }
            }));
        }
        #endregion

        #region Server Time Logic
        /// <summary>
        /// With no server timestamp, serverTime becomes now and the offset is about zero. Local UTC
        /// 12:00:10 with server 12:00:00 gives an offset of +10 seconds.
        /// </summary>
        private static void GetServerTimeOffset(DateTime? givenServerTime)
        {
            serverTime = givenServerTime.HasValue ? givenServerTime.Value : DateTime.UtcNow;
            serverTimeOffset = DateTime.UtcNow - serverTime;
        }
        #endregion

        #region Miscellaneous
        /// <summary>
        /// Raised even when mailbox is null, which is the case for every reply that was not parsed
        /// with status ok.
        /// </summary>
        private static void SendMailbox(Dictionary<string, object> mailbox)
        {
            if (DidReceiveMailboxMessage != null)
            {
                DidReceiveMailboxMessage(mailbox);
            }
        }

        /// <summary>
        /// Alerts at most once per 60 seconds while the network is unreachable; the check also
        /// refreshes NetworkUtility's cached reachability.
        /// </summary>
        private static void AlertIfNetworkUnreachable()
        {
            if (!NetworkUtility.IsNetworkReachable() && (DateTime.Now - _lastNetworkAlertTime).TotalSeconds > 60)
            {
                Alert.Instance.Show("Network Unavailable", "You are not currently able to connect to the internet", "OK", null, false);
                _lastNetworkAlertTime = DateTime.Now;
            }
        }
        #endregion

        #region Oauth Logic
        /// <summary>
        /// Only OAuthRequest posts need credentials; a plain PostRequest never triggers
        /// authorization.
        /// </summary>
        private static bool NeedsAuthorization(PostRequest request)
        {
            return request is OAuthRequest && !HasValidOauthToken();
        }

        /// <summary>
        /// Valid here means only that both values are non-empty.
        /// </summary>
        private static bool HasValidOauthToken()
        {
            return !string.IsNullOrEmpty(OauthKey) && !string.IsNullOrEmpty(OauthSecret);
        }

        private static void Authorize(Action<bool> completion)
        {
            Device.Instance.Authorize(response =>
            {
                completion(response.IsSuccess);
            });
        }
        #endregion

        #region Unauthorized request
        /// <summary>
        /// The error comes from a JSON body with status error. A reply that failed at the HTTP
        /// level is not parsed, so it never reaches here.
        /// </summary>
        private static void HandleAPIError(APIError error)
        {
            if (error == null)
            {
                return;
            }

            Debug.Log("API Error: " + error.Code + "  " + error.Description);

            if (error.Code == 401)
            {
                HandleUnauthorized();
            }
        }

        private static void HandleUnauthorized()
        {
            // when a request is unauthorized, it may be for two reasons:
            // 1) request signature doesn't match the server's because the local clock is incorrect
            // 2) request signature doesn't match the server's because the local authorization is incorrect

            // in either event, try to get the server time 
            ServerTime serverTime = new ServerTime();
            // If the fetch succeeds and the device clock is more than four minutes off, the user
            // is asked to fix it and no reauthorization happens.
            serverTime.Fetch((dt, response) =>
            {
                if (response.IsSuccess && AlertIfIncorrectTime(dt))
                {
                    return;
                }

                // if this is the first attempt at re-authorizing, try it
                if (!_hasTriedToReauthorize)
                {
                    // A failed Authorize leaves the flag false, so the next 401 tries again.
                    Authorize(success => 
                    {
                        if (success) 
                        {
                            _hasTriedToReauthorize = true;
                        }
                    });
                }
                // if not the first attempt, don't re-authorize and hope for the best
            });
        }

        /// <summary>
        /// The fetched time is compared with local DateTime.Now. A difference of 5 minutes either
        /// way shows the alert; 3 minutes, or exactly 4, does not.
        /// </summary>
        private static bool AlertIfIncorrectTime(DateTime dt)
        {
            TimeSpan timespan = dt - DateTime.Now;
            if (timespan.TotalMinutes > 4 || timespan.TotalMinutes < -4)
            {
                Alert.Instance.Show("Time Incorrect", "Please enable automatic time in your device settings.", "OK", null, false);
                return true;
            }
            return false;
        }

        #endregion 
    }
}

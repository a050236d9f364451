/*
 * Gets one native ad for a screen location by working through a list of ad providers, trying them
 * in order. FetchAdContent first downloads the waterfall config, or falls back to a default one,
 * and keeps it in _currentWaterfall. It then calls FetchNextAd, which asks the waterfall for the
 * next provider and has FetchAdForProvider request an XML ad from that provider's campaign URL.
 * Each failed provider loops back through FetchNextAd, until one response deserializes or the
 * waterfall has no more providers. The caller's callback gets the content, or null when every
 * provider failed.
 */
using System;
using UnityEngine;
using MiniJSON;
using System.Text;
using System.Collections.Generic;

namespace Ads.NativeAds
{
    public class NativeAdContentService : BaseConfigService
	{
        const string AdNativeWaterfallKey = "native";

        private AdWaterfall _currentWaterfall;

        /// <summary>
        /// Holds the waterfall from the most recent FetchAdContent call. It is null until the first
        /// config response has been handled.
        /// </summary>
        public AdWaterfall Waterfall
        {
          get
          {
            return _currentWaterfall;
          }
        }

		/// <summary>
		/// Downloads a new waterfall on every call, so the provider attempts start over for each ad
		/// request. completeCallback runs at most once per provider chain, with either content or
		/// null.
		/// </summary>
		public void FetchAdContent(AdLocation adLocation, Action<NASTContent> completeCallback)
		{
			FetchAdWaterfall((AdWaterfall waterfall) => {
				FetchNextAd(
				 	adLocation,
				 	waterfall,
				 	(NASTContent NASTResponse) => { //Success
				 		if (completeCallback !=null) {
				 			completeCallback(NASTResponse);
				 		}
				 	},
				 	() => { //Failure
				 		if (completeCallback !=null) {
				 			completeCallback(null);
				 		}
				 	}
			 	);
			});
		}

		/// <summary>
		/// Steps through the providers by recursion: the failure lambda passed to
		/// FetchAdForProvider calls this method again on the same waterfall. For example, with
		/// providers A, B and C, where A times out and B sends bad XML, C is requested third. If C
		/// also fails, GetNextProvider returns null and failureCallback runs once.
		/// </summary>
		private void FetchNextAd(AdLocation adLocation, AdWaterfall waterfall, Action<NASTContent> successCallback, Action failureCallback)
		{
			AdProvider nextProvider = waterfall.GetNextProvider();
			if (nextProvider != null) {
				FetchAdForProvider(
					adLocation,
					nextProvider,
					successCallback,
					() => { 
							FetchNextAd(adLocation, waterfall, successCallback, failureCallback);
					});
			}
			else if (failureCallback != null)
			{
				failureCallback();
			}
		}

		private void FetchAdForProvider(AdLocation adLocation, AdProvider nextProvider, Action<NASTContent> successCallback, Action failureCallback)
		{
			// The flag is set before the request goes out, so a provider counts as attempted even
			// if its request never completes.
			nextProvider.hasBeenAttempted = true;

		 	string URL = GetRequestUrl(nextProvider, adLocation);
			URLGetRequest request = new URLGetRequest(URL);

		 	request.Send((URLResponse response) => {
				// A timeout or a transport error goes straight to the next provider without
				// looking at the body.
				if (response.didTimeOut || !string.IsNullOrEmpty(response.error)) 
				{
					if (failureCallback != null)
					{
						failureCallback();
					}
				}
				else
				{
					if (!string.IsNullOrEmpty(response.responseText))
					{
						try
						{
							NASTContent resultNASTotent = ProcessResponse(response.responseText);								
							if (successCallback != null) {
								successCallback(resultNASTotent);
							}
							// Returning here keeps failureCallback below from also running after a
							// successful parse.
							return;
						}
						catch (InvalidOperationException e)
						{
							Debug.LogFormat("NativeAdService xml deserialization: {0} {1}", e, response.responseText);
						}
					}

					// Reached on an empty body or on a caught parse error.
					if (failureCallback != null)
					{
						failureCallback();
					}
				}
			});
		}

        #region Ad waterfall retrieval & validation

		/// <summary>
		/// Always calls completeCallback exactly once. It passes either a waterfall parsed from the
		/// "native" object of the JSON config, or the default native waterfall when the request
		/// fails, the JSON is not an object, the key is missing or not an object, or the parsed
		/// waterfall has no tiers.
		/// </summary>
		private void FetchAdWaterfall(Action<AdWaterfall> completeCallback)
		{
            var URL = Global.GetAdConfigURL(AdType.Native);
            URLGetRequest request = new URLGetRequest(URL);

            request.Send((URLResponse response) => {
                _currentWaterfall = null;
                if (response.didTimeOut || !string.IsNullOrEmpty(response.error))
                {
                    _currentWaterfall = AdWaterfall.DefaultNativeAdWaterfall();
                }
                else
                {
                    var jsonResponse = response.responseText;
						// Deserialize gives back null for text it cannot parse; that, or a
						// value that is not an object, ends in the default waterfall.
						var dictionary = Json.Deserialize(jsonResponse) as Dictionary<string, object>;

						if (dictionary != null && dictionary.ContainsKey(AdNativeWaterfallKey))
						{
							var dictionaryValue = dictionary[AdNativeWaterfallKey] as Dictionary<string, object>;
							if (dictionaryValue != null)
							{
								_currentWaterfall = WaterfallParser.CreateWaterfall(dictionaryValue);
								// A parsed waterfall with no tiers is replaced by the default
								// below, so the caller never walks an empty list from the config.
								if (_currentWaterfall.HasTiers()) {
									if (completeCallback != null)
									{
										completeCallback(_currentWaterfall);
									}
									return;
								}
							}
						}
                }

                _currentWaterfall = AdWaterfall.DefaultNativeAdWaterfall();

            	if (completeCallback != null)
            	{
					completeCallback(_currentWaterfall);
				}

            });
		}

		#endregion
		
		#region Response parsing

		private NASTContent ProcessResponse(string xmlResponse)
		{
			return NativeAdDeserializer.Deserialize(xmlResponse);
		}

		#endregion
		
		#region Utils

        /// <summary>
        /// Builds the full request URL: the Global host, then a path ending in the provider's
        /// campaign, then query parameters for app, device, network and placement. For example,
        /// with AdLocation.NextGame the query ends with "&amp;placement=next-game&amp;locale=enUS".
        /// </summary>
        string GetRequestUrl(AdProvider adProvider, AdLocation adLocation) {
			//Base URL
			string url = string.Format("/abner/v1.0/domino/native/serve/{0}", adProvider.campaign);
            StringBuilder urlBuilder = new StringBuilder();

			//Parameters
			urlBuilder.AppendFormat("?bundleid={0}", WWW.EscapeURL(Application.bundleIdentifier));
			urlBuilder.AppendFormat("&app_version={0}", "2.7.6");
			urlBuilder.AppendFormat("&model={0}", WWW.EscapeURL(Device.Instance.Model));
			urlBuilder.AppendFormat("&brand={0}", Device.Instance.Brand);
			urlBuilder.AppendFormat("&platform={0}", Global.PlatformString);
			urlBuilder.AppendFormat("&os={0}", WWW.EscapeURL(Device.Instance.OS));
			urlBuilder.AppendFormat("&idfa={0}", WWW.EscapeURL(Device.Instance.GetDeviceId()));
			urlBuilder.AppendFormat("&dnt={0}", 0);
			urlBuilder.AppendFormat("&ip={0}", WWW.EscapeURL(Network.player.ipAddress));
			urlBuilder.AppendFormat("&network={0}", Global.InternetConnection.ToString());
			urlBuilder.AppendFormat("&placement={0}", GetAdLocationString(adLocation));
			urlBuilder.AppendFormat("&locale={0}", "enUS");
			string convertedURL = string.Format("{0}{1}{2}", Global.LanroRiaURL, url, urlBuilder);

			return convertedURL;
		}
		
		/// <summary>
		/// Any location other than the two handled here produces an empty placement value.
		/// </summary>
		private string GetAdLocationString(AdLocation adLocation)
		{
			switch (adLocation)
			{
				case AdLocation.GameList:
					return "game-list";
				case AdLocation.NextGame:
					return "next-game";
				default:
					return string.Empty;
			}
		}

		#endregion
	}
}

/*
 * Loads one native ad at a time and keeps it cached. RequestAdsCache fetches content through
 * NativeAdContentService, and ProcessResponse parses it and starts one coroutine per image. Each
 * downloaded image reaches ProcessCachedImage, which raises AdLoadingSuccessful once all of them
 * have arrived. _adResources is the shared state, replaced before each fetch and again by the
 * parsed result, and _totalImages tells ProcessCachedImage how many images to wait for.
 * SendAdImpression fires the tracker URLs of a fully loaded ad and reports the display to
 * AdWaterfallConfigService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ads.NativeAds
{
    public class NativeAdService
    {
        /// <summary>
        /// Set while a content fetch is pending; it is cleared in the fetch callback after the
        /// image downloads have been started, not when they finish.
        /// </summary>
        private bool _isLoading;

        private RemoteConfigService _remoteConfigService;
        private static NativeAdService _instance;
        private NativeAdContentService _nativeAdContentService = new NativeAdContentService();

        private NativeAdResources _adResources = new NativeAdResources();

        private int _totalImages;

        /// <summary>
        /// The bool is true when the ad has just finished loading and false when an already loaded
        /// ad is reported again.
        /// </summary>
        public Action<NativeAdResources, bool> AdLoadingSuccessful;
        public Action AdLoadingFailed;
        public Action AdLoadingDisabled;

        public NativeAdService()
        {
            _remoteConfigService = RemoteConfigService.Instance;
        }
        static object _lockObject = new object();

        /// <summary>
        /// Lazily created singleton; the lock with a second null check keeps concurrent first calls
        /// from creating two instances.
        /// </summary>
        public static NativeAdService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new NativeAdService();
                        }
                    }
                }
                return _instance;
            }

        }
        public NativeAdResources AdResources
        {
            get { return _adResources; }
        }

        public void RequestAdsCache()
        {
            RequestAdsCache(AdLocation.GameList);
        }

        public void RequestAdsCache(AdLocation adLocation)
        {
            if (AdsManager.Instance.AreNativeAdsEnabled == false)
            {
                if (AdLoadingDisabled != null)
                {
                    AdLoadingDisabled.Invoke();
                }
            }
            else
            {

                // A new fetch starts only when none is pending and the cached ad has expired.
                // Otherwise a finished ad is reported again with false, and an ad still loading
                // gets no callback.
                if (_isLoading == false && _adResources.IsExpired)
                {
                    _isLoading = true;

                    // Cleared before the fetch so that counts and images from the previous ad
                    // cannot mix with the new one.
                    _totalImages = 0;
                    _adResources = new NativeAdResources();

                    _nativeAdContentService.FetchAdContent(
                        adLocation,
                        (NASTContent NASTResponse) =>
                        {
                            // A null response is reported as failure; otherwise ProcessResponse
                            // reports success or failure itself.
                            if (NASTResponse != null)
                            {
                                ProcessResponse(NASTResponse);

                            }
                            else if (AdLoadingFailed != null)
                            {
                                AdLoadingFailed.Invoke();
                            }
                            _isLoading = false;
                        });
                }
                else if (_adResources.LoadingFinished && AdLoadingSuccessful != null)
                {
                    AdLoadingSuccessful.Invoke(_adResources, false);
                }
            }

        }

        /// <summary>
        /// Must be run with StartCoroutine; it waits 5 seconds and then requests an ad for the
        /// GameList location.
        /// </summary>
        public IEnumerator DelayedRequestAdsCache()
        {
            yield return new WaitForSeconds(5);
            RequestAdsCache();
        }

        /// <summary>
        /// Discards the cached ad without touching _isLoading, so a pending fetch still writes its
        /// result afterwards.
        /// </summary>
        public void Reset()
        {
            _adResources = new NativeAdResources();
        }

        public void SendAdImpression()
        {

            // Impressions are sent only for a fully loaded ad that is not being replaced by a
            // pending fetch.
            if (_isLoading == false)
            {
                if (_adResources.LoadingFinished)
                {
                    var impressionUrls = _adResources.TrackImpressionUrls;
                    if (impressionUrls == null || !impressionUrls.Any())
                    {
                        Debug.Log("NativeAdService Impression Url is missing");
                        return;
                    }

                    foreach (var impressionUrl in impressionUrls)
                    {
                        var request = new URLGetRequest(impressionUrl);
                        // Requests are fire-and-forget: failures and timeouts are only logged, and
                        // the waterfall display is tracked without waiting for them.
                        request.Send((response) =>
                        {
                            if (response.didTimeOut || !string.IsNullOrEmpty(response.error))
                            {
                                Debug.LogFormat("NativeAdService impression HTTP request error: {0} {1} {2}"
                                            , response.url, response.error, response.responseText);
                            }

                        });
                    }

                    AdWaterfallConfigService.Instance.TrackAdDisplay(_nativeAdContentService.Waterfall);

                }
            }
        }

        private void ProcessResponse(NASTContent response)
        {
            _adResources = NativeAdResponseParser.Parse(response);

            var images = NativeAdResponseParser.GetImages(response);

            // An ad without images could never finish loading, and its cell shows an image, so it
            // counts as failed.
            if (images == null || images.Count == 0)
            {
                if (AdLoadingFailed != null)
                {
                    AdLoadingFailed.Invoke();
                }
                return;
            }
            // Set before any download starts, so ProcessCachedImage compares against the full
            // count.
            _totalImages = images.Count;
            var instance = AutoInstantiatingSingleton<CoroutineProxy>.Instance;
            foreach (AdImage image in images)
            {
                var imageUrl = image.Text.Trim();

                instance.StartCoroutine(CacheImage(imageUrl, image, ProcessCachedImage));
            }
        }

        // processing cached images in case we have multiple images
        private void ProcessCachedImage(NativeAdImage.AdImageType adImageType, NativeAdImage adImage)
        {
            _adResources.SetImage(adImageType, adImage);

            // Finished only once every expected image has been stored; e.g. with 2 images the
            // first callback leaves it false and the second sets it true. A failed download
            // reports the ad as failed instead.
            _adResources.LoadingFinished = (_adResources.ImagesCount == _totalImages);

            if (_adResources.LoadingFinished && AdLoadingSuccessful != null)
            {
                AdLoadingSuccessful.Invoke(_adResources, true);
            }
        }

        private IEnumerator CacheImage(string url, AdImage source, Action<NativeAdImage.AdImageType, NativeAdImage> cacheCallback)
        {

            var imageRequest = new WWW(url);

            yield return imageRequest;

            if (string.IsNullOrEmpty(imageRequest.error))
            {
                var nativeAdImage = new NativeAdImage();
                nativeAdImage.Id = source.Id;
                nativeAdImage.ImageUrl = url;
                nativeAdImage.Height = source.Height;
                nativeAdImage.Width = source.Width;
                nativeAdImage.Texure = imageRequest.texture;

                NativeAdImage.AdImageType imageType = NativeAdImage.AdImageType.Other;

                if (source.Type == "main")
                {
                    imageType = NativeAdImage.AdImageType.Main;
                }
                else if (source.Type == "icon")
                {
                    imageType = NativeAdImage.AdImageType.Icon;
                }

                cacheCallback(imageType, nativeAdImage);

            }
            else
            {
                // Each failed image raises AdLoadingFailed separately, so one ad with two broken
                // images reports failure twice.
                Debug.LogErrorFormat(" NativeAdService failed to retrieve image {0} {1}", imageRequest.url, imageRequest.error);
                if (AdLoadingFailed != null)
                {
                    AdLoadingFailed.Invoke();
                }
            }
        }

    }
}

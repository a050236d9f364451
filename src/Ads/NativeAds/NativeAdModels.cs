/*
 * Models for a loaded native ad: NativeAdImage describes one image, and NativeAdResources holds
 * the ad's texts, tracking URLs and images keyed by type. Images can only be read back once
 * LoadingFinished has been set to true, and the time of that call starts the expiry clock used by
 * IsExpired.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ads.NativeAds
{
	public class NativeAdImage
	{
		public enum AdImageType
		{
			Main = 0,
			Icon,
			Other
		}

		public string Id { get; set; }
		
		/// <summary>
		/// Width and height are kept as strings, as they came from the source data, and are not
		/// parsed here.
		/// </summary>
		public string Width { get; set; }
		
		public string Height { get; set; }
		
		public string ImageUrl { get; set; }
		
		public Texture2D Texure { get; set; }
	}
	
	public class NativeAdResources
	{
		private const int SECONDS_EXPIRATION = 59; //Ad expires if loaded for more than 59 seconds

		public string HeadlineText { get; set; }
		public string MainText { get; set; }
		public string CallToActionText { get; set; }
		public string Rating { get; set; }
		
		public string ActionUrl { get; set; }

		public List<string> TrackImpressionUrls { get; set; }

		private bool _loadingFinished;
		private System.DateTime? _loadedTimeStamp = null;

		/// <summary>
		/// Holds at most one image per AdImageType.
		/// </summary>
		private Dictionary<NativeAdImage.AdImageType, NativeAdImage> _images
			= new Dictionary<NativeAdImage.AdImageType, NativeAdImage>();

		public int ImagesCount
		{
			get
			{
				return _images.Count;
			}
		}

		public bool LoadingFinished
		{
			get
			{
				return _loadingFinished;
			}
			// Setting this to true records the current UTC time as the load time. Setting it to
			// false leaves any earlier load time in place.
			set
			{
				if (_loadingFinished = value)
					_loadedTimeStamp = System.DateTime.UtcNow;

				_loadingFinished = value;
			}
		}

		/// <summary>
		/// An ad that has never finished loading counts as expired. Otherwise the elapsed time is
		/// rounded to whole seconds and compared with the limit: 59.4 seconds rounds to 59 and is
		/// still valid, while 59.6 rounds to 60 and is expired.
		/// </summary>
		public bool IsExpired
		{
			get
			{
				if (!_loadedTimeStamp.HasValue)
					return true;

				System.TimeSpan diffResult = System.DateTime.UtcNow - _loadedTimeStamp.Value;
				int seconds = System.Convert.ToInt32(diffResult.TotalSeconds);
				if (seconds > SECONDS_EXPIRATION)
					return true;

				return false;
			}
		}

		public NativeAdImage MainImage
		{
			get
			{
				return GetImage(NativeAdImage.AdImageType.Main);
			}
		}

		public NativeAdImage IconImage
		{
			get
			{
				return GetImage(NativeAdImage.AdImageType.Icon);
			}
		}

		public void ClearImages()
		{
			_images.Clear();
		}

		/// <summary>
		/// The first image stored for a type wins, and later calls for that type are ignored until
		/// ClearImages empties the dictionary.
		/// </summary>
		public void SetImage(NativeAdImage.AdImageType imageType, NativeAdImage image)
		{
			if (!_images.ContainsKey(imageType))
			{
				_images[imageType] = image;
			}
		}

		/// <summary>
		/// Returns null until LoadingFinished is true, even if an image of that type was already
		/// stored.
		/// </summary>
		public NativeAdImage GetImage(NativeAdImage.AdImageType adImageType)
		{
			if (LoadingFinished && _images.ContainsKey(adImageType))
			{
				return _images[adImageType];
			}
			return null;
		}
	}
}

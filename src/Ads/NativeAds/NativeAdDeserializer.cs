/*
 * Turns an XML string into an NASTContent object using XmlSerializer. It reads through an
 * XmlReader that skips whitespace, comments and processing instructions. Parse failures surface as
 * the serializer's InvalidOperationException, which NativeAdContentService catches.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Ads.NativeAds
{
	public static class NativeAdDeserializer
	{
		public static NASTContent Deserialize(string xmlContents)
		{
			NASTContent result = null;

			XmlSerializer xmlSerializer = new XmlSerializer(typeof(NASTContent));

			using (StringReader sr = new StringReader(xmlContents))
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.IgnoreWhitespace = true; // We need to do this to prevent the serialization from crashing.
				settings.IgnoreComments = true;
				settings.IgnoreProcessingInstructions = true;

              	XmlReader xmlReader = XmlReader.Create(sr, settings);
              	result = (NASTContent) xmlSerializer.Deserialize(xmlReader);
			}

			return result;
		}
	}
}

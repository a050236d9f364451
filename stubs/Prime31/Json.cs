// Stand-in for Prime31's Json (decode/encode), handed on to the MiniJSON stand-in.
namespace Prime31
{
	public static class Json
	{
		public static object decode(string json) { return global::MiniJSON.Json.Deserialize(json); }

		public static string encode(object obj) { return global::MiniJSON.Json.Serialize(obj); }
	}
}

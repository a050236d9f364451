/*
 * Features built from a dictionary are collected in one static list shared by the whole app, and
 * GetTopFeature picks from it the entry with the lowest priority number.
 */
using System.Collections.Generic;
using System.Linq;

public class Feature : ModelBase {
	[Serializable("imageURL", Serializable.Mode.Both)]
	public string imageURLString;

	[Serializable("image@2xURL", Serializable.Mode.Both)]
	public string hdImageURLString;

	[Serializable("actionURL", Serializable.Mode.Both)]
	public string actionURLString;

	[Serializable("featureAction", Serializable.Mode.Both)]
	public CalloutAction.Action action;

	[Serializable("priority", Serializable.Mode.Both)]
	public int priority;

	public Feature(Dictionary<string, object> dict) : base(dict) { }


	private static List<Feature> _features = new List<Feature>();
	
	public static void AddFeature(Feature feature)
	{
		_features.Add(feature);
	}
	
	public static bool IsFeatureAvailable {
		get {
			return _features.Any();
		}
	}
	
	public static Feature GetTopFeature()
	{
		// Priorities 1 to 3 are tried in order, and the first-added feature wins within one
		// priority, so priorities 2 and 1 give the one with 1; any other priority is never
		// returned.
		for (int i = 1; i <= 3; ++i) { // max priority is 3
			for (int j = 0; j < _features.Count; ++j) {
				Feature feature = _features[j];
				if (feature.priority == i) {
					return feature;
				}
			}
		}
		return null;
	}
}

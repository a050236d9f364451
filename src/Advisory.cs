/*
 * Keeps a static queue of advisories and shows at most one per ShowAdvisoryIfAvailable call: the
 * first whose guid has not been shown before. Shown guids are loaded lazily from ObscuredPrefs as
 * a JSON array. Each guid is added before its alert opens and written back at once, so an advisory
 * counts as shown across runs even if its alert is dismissed.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Prime31;

public class Advisory: ModelBase 
{
    /// <summary>
    /// Shared by all callers; AddAdvisory appends without checking for duplicates, but a repeated
    /// guid is shown only once.
    /// </summary>
    private static List<Advisory> _advisories = new List<Advisory>();
    private static List<string> _alreadyShownGUIDs;
    private static string _alreadyShownGUIDsKey = "AlreadyShownAdvisoryGUIDs";

    public static void AddAdvisory(Advisory advisory)
    {
        _advisories.Add(advisory);
    }

    public static bool ShowAdvisoryIfAvailable()
    {
        foreach (Advisory advisory in _advisories)
        {
            if (!advisory.HasBeenShown)
            {
                advisory.Show();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each attribute pairs the field with the key named in it; the constructor passes the whole
    /// dictionary to ModelBase.
    /// </summary>
    [@Serializable("guid", Serializable.Mode.Both)]
    public string guid;
    [@Serializable("title", Serializable.Mode.Both)]
    public string title;
    [@Serializable("message", Serializable.Mode.Both)]
    public string message;
    [@Serializable("dismissButtonTitle", Serializable.Mode.Both)]
    public string dismissButtonTitle;
    [@Serializable("actionButtonTitle", Serializable.Mode.Both)]
    public string actionButtonTitle;
    [@Serializable("actionURL", Serializable.Mode.Both)]
    public string actionURLString;
    [@Serializable("advisoryAction", Serializable.Mode.Both)]
    public CalloutAction.Action action;


    public Advisory(Dictionary<string, object> dict) : base(dict)
    {
    }

    static List<string> AlreadyShownGUIDs
    {
        get
        {
            // Loaded once per run; later reads use the cached list, which Show keeps in step with
            // the saved copy.
            if (_alreadyShownGUIDs == null)
            {
                _alreadyShownGUIDs = new List<string>();
                var existingShownGuidsString = ObscuredPrefs.GetString(_alreadyShownGUIDsKey);
                if (!string.IsNullOrEmpty(existingShownGuidsString))
                {
                    var existingShownGuidsJson = (List<object>)Json.decode(existingShownGuidsString);
                    foreach (var guid in existingShownGuidsJson)
                    {
                        _alreadyShownGUIDs.Add((string)guid);
                    }
                }
            }
            return _alreadyShownGUIDs;
        }
    }

    static void SaveAlreadyShownGUIDs()
    {
        ObscuredPrefs.SetString(_alreadyShownGUIDsKey, Json.encode(AlreadyShownGUIDs));
        ObscuredPrefs.Save();
    }

    bool HasBeenShown
    {
        get
        {
            foreach (string alreadyShownGUID in AlreadyShownGUIDs)
            {
                if (guid == alreadyShownGUID)
                {
                    return true;
                }
            }
            return false;
        }
    }

    void Show()
    {
        AlreadyShownGUIDs.Add(guid);
        SaveAlreadyShownGUIDs();

        // Only the button at index 1 runs the advisory action with its URL; any other index does
        // nothing here.
        Alert.Instance.Show(title, message, dismissButtonTitle, actionButtonTitle, (int index) =>
        {
            if (index == 1)
            {
                CalloutAction.DoAction(action, actionURLString);
            }
        }, false);
    }
}

/*
 * Upgrades stored preferences step by step, from the saved prefs version up to PrefsVersion, then
 * saves the new version number. Going from version 1 to 2 moves legacy keys to new names and sets
 * flags for later use. Going from version 2 to 3 removes one session key. The singleton holds the
 * flags that these steps set.
 */
using UnityEngine;
using System.Collections.Generic;

using CodeStage.AntiCheat.ObscuredTypes;

public class MigrationManager
{
    public const string PrefsVersionKey = "LocalUser.PrefsVersionKey";
    public int PrefsVersion = 3;
    /// <summary>
    /// Holds the saved version read as an int; a missing key counts as 1.0.
    /// </summary>
    private float _currentPrefsVersion;

    /// <summary>
    /// Of these, Migrate reads ResetRestore, and the 1-to-2 step sets MigrateAIMatches and
    /// MigrateLogin.
    /// </summary>
    public bool UnobscurePrefs;
    public bool ClearAllPrefs;
    public bool ResetRestore;
    public bool MigrateAIMatches;
    public bool MigrateLogin;

    private static MigrationManager _instance;
    public static MigrationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MigrationManager();
            }
            return _instance;
        }
    }

    public void Migrate()
    {

        // only preserve player prefs in non-production
         ObscuredPrefs.preservePlayerPrefs = Global.Server != Global.ServerType.Production;

        // Deleting the saved version makes the run below start from version 1, repeating every
        // step.
        if (ResetRestore)
        {
            ObscuredPrefs.DeleteKey(PrefsVersionKey);
        }

        _currentPrefsVersion = !ObscuredPrefs.HasKey(PrefsVersionKey) ? 1.0f : ObscuredPrefs.GetInt(PrefsVersionKey);

        // The steps chain: with PrefsVersion 3, a saved version 1 runs both steps, a saved 2 runs
        // only the second, and a saved 3 runs neither.
        if (_currentPrefsVersion <= 1.0f && PrefsVersion > 1)
        {
            MigrateFrom1To2();
        }

        if (_currentPrefsVersion <= 2.0f && PrefsVersion > 2)
        {
            MigrateFrom2To3();
        }        

        // The version is written even when a step returned early, so a step is not retried on the
        // next launch.
        ObscuredPrefs.SetInt(PrefsVersionKey, PrefsVersion);
        ObscuredPrefs.Save();
    }

    private void MigrateFrom1To2()
    {
        // Without the legacy volume key there is nothing to move, so no mappings or flags are
        // applied.
        if (!ObscuredPrefs.HasKey("kVolumeDefaultsKey"))
        {
            return;
        }

        var mappings = new List<KeyMapping>();

        mappings.Add(new KeyMapping("kColoredPipsDefaultsKey", "LocalUser.UsesColorPipsPrefsKey", "int"));
        mappings.Add(new KeyMapping("kVolumeDefaultsKey", AppController.VolumePrefsKey, "float"));

        mappings.Add(new KeyMapping("kUserIDDefaultsKey", "LocalUser.UUIDPrefsKey", "string"));
        mappings.Add(new KeyMapping("kUsernameDefaultsKey", "LocalUser.UsernamePrefsKey", "string"));
        mappings.Add(new KeyMapping("kLocalUserHasPasswordDefaultsKey", "LocalUser.HasPasswordPrefsKey", "bool"));
        mappings.Add(new KeyMapping("kLocalUserDeclinedAuthDefaultsKey", "LocalUser.LocalUserDeclinedAuthKey", "bool"));

        mappings.Add(new KeyMapping("kOAuthKeyDefaultsKey", "Session.OauthKeyKey", "string"));
        mappings.Add(new KeyMapping("kOAuthSecretDefaultsKey", "Session.OauthSecretKey", "string"));

        MigrateAIMatches = true;
        MigrateLogin = true;

        if (Global.IsIOSPaidVersion)
        {
            ObscuredPrefs.SetInt("LocalUser.IsAdFreeKey", 1);
        }

        if (ObscuredPrefs.HasKey("kLocalUserFacebookIDDefaultsKey"))
        {
            Session.Instance.FacebookSession.ShouldMigrate = true;
        }
        
        // Mappings run after the flags are set; source keys missing from storage are skipped
        // there.
        UpdateMappings(mappings);
    }

    private void MigrateFrom2To3()
    {
        ObscuredPrefs.DeleteKey("Session.IsAssociatedWithDevicePrefsKey");
    }

    private void UpdateMappings(List<KeyMapping> maps)
    {
        foreach(var map in maps)
        {
            // Each present key is read by its declared type, written to its new name and then
            // deleted, so a repeat run finds nothing to move.
            if (ObscuredPrefs.HasKey(map.from))
            {
                if (string.Equals(map.type, "bool"))
                {
                    var temp = PlayerPrefs.GetInt(map.from);
                    ObscuredPrefs.SetInt(map.to, temp);
                }
                else if (string.Equals(map.type, "float"))
                {
                    var temp = PlayerPrefs.GetFloat(map.from);
                    ObscuredPrefs.SetFloat(map.to, temp);
                }
                else if (string.Equals(map.type, "int"))
                {
                    var temp = PlayerPrefs.GetInt(map.from);
                    ObscuredPrefs.SetInt(map.to, temp);
                }
                else if (string.Equals(map.type, "string"))
                {
                    var temp = PlayerPrefs.GetString(map.from);
                    ObscuredPrefs.SetString(map.to, temp);
                }
                ObscuredPrefs.DeleteKey(map.from);
            }
        }
        // One save after the loop commits all the copies and deletions together.
        ObscuredPrefs.Save();
    }
    
    /// <summary>
    /// Logs the value stored at each destination key, using the getter that matches its type, so a
    /// mapping list can be checked by hand; it writes nothing.
    /// </summary>
    public void VerifyMigration(List<KeyMapping> maps)
    {
        foreach(var map in maps)
        {
            if (string.Equals(map.type, "bool"))
            {
                var temp = PlayerPrefs.GetInt(map.to);
                Debug.Log("VERIFY BOOL " + map.to + ": " + temp);
            }
            else if (string.Equals(map.type, "float"))
            {
                var temp = PlayerPrefs.GetFloat(map.to);
                Debug.Log("VERIFY FLOAT " + map.to + ": " + temp);
            }
            else if (string.Equals(map.type, "int"))
            {
                var temp = PlayerPrefs.GetInt(map.to);
                Debug.Log("VERIFY INT " + map.to + ": " + temp);
            }
            else if (string.Equals(map.type, "string"))
            {
                var temp = PlayerPrefs.GetString(map.to);
                Debug.Log("VERIFY STRING " + map.to + ": " + temp);
            }
        }
    }

    /// <summary>
    /// Describes one move: a source key, a destination key, and a type name of "bool", "float",
    /// "int" or "string" that picks the getter and setter.
    /// </summary>
    public class KeyMapping
    {
        public string from;
        public string to;
        public string type;
        public KeyMapping(string fromKey, string toKey, string aType)
        {
            from = fromKey;
            to = toKey;
            type = aType;
        }

    }
}

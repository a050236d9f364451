/*
 * Carries a login from stored legacy preferences into the current session during a migration.
 * Login picks a route from the stored uuid and the Facebook session. Each route falls back to the
 * next when it does not settle the user: Facebook falls back to uuid, uuid to guest, and guest to
 * new user. Every route ends by invoking completion, sometimes after an asynchronous login. The
 * routes read the stored values directly and go through the shared Session instance to change
 * state.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class SessionMigrator
{
    public SessionMigrator()
    {
    }

    public void Login(Action completion)
    {
        // The stored legacy uuid decides between account migration and guest migration.
        if (ObscuredPrefs.HasKey("LocalUser.UUIDPrefsKey"))
        {
            if (Session.Instance.FacebookSession.ShouldMigrate)
            {
                MigrateViaFacebook(completion);
            }
            else
            {
                MigrateViaUUID(completion);
            }
        }
        else
        {
            MigrateViaGuest(completion);
        }

        // Cleared synchronously right after dispatch, before any asynchronous route has called
        // completion.
        MigrationManager.Instance.MigrateLogin = false;
    }

    private void MigrateViaFacebook(Action completion)
    {
        Alert.Instance.Show(
            "Login with Facebook",
            "If you use Facebook to log into Domino! we need you to re-login for this update.",
            "Cancel",
            "Connect",
            (index) =>
        {
                // Index 1 is the Connect button. Cancel, and every unsuccessful Facebook outcome
                // below, fall back to the uuid route.
                if (index == 1/* Connect*/)
                {
                    Session.Instance.LoginToLanroRiaWithFacebook((response, wasCancelled, authStatus) =>
                    {
                        if (response.IsSuccess)
                        {
                            if (authStatus == FacebookAuthStatus.OK)
                            {
                                var uuid = ObscuredPrefs.GetString("LocalUser.UUIDPrefsKey");
                                // Facebook login finishes the migration only when it lands on the
                                // same account as the stored uuid; otherwise the uuid route runs
                                // next.
                                if (uuid == LocalUser.Instance.uuid)
                                    completion();
                                else
                                    MigrateViaUUID(completion);
                            }
                            else
                                MigrateViaUUID(completion);
                        }
                        else
                            MigrateViaUUID(completion);
                    });
                }
                else
                {
                    MigrateViaUUID(completion);
                }
            },
            false);
    }

    private void MigrateViaUUID(Action completion)
    {
        var uuid = ObscuredPrefs.GetString("LocalUser.UUIDPrefsKey");
        var hasPassword = ObscuredPrefs.GetInt("LocalUser.HasPasswordPrefsKey");
        
        // Only a stored flag of 1 logs in by uuid, and completion then runs whatever the response.
        if (hasPassword == 1)
        {
            Session.Instance.LoginToLanroRiaWithUUID(uuid, (response) =>
            {
                completion();
            });
        }
        else
            MigrateViaGuest(completion);
    }

    private void MigrateViaGuest(Action completion)
    {
        // Users whose declined flag is 1 become guests; all others go on to the new-user route.
        if (ObscuredPrefs.HasKey("LocalUser.LocalUserDeclinedAuthKey") && ObscuredPrefs.GetInt("LocalUser.LocalUserDeclinedAuthKey") == 1)
        {
            Session.Instance.LoginAsGuest();
            completion();
        }
        else
        {
            MigrateViaNewUser(completion);
        }
    }

    private void MigrateViaNewUser(Action completion)
    {
        // Leaves the status as Load set it.
        completion();
    }
}

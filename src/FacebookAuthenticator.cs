/*
 * Looks up an account by Facebook ID on a fresh local user object. Only when the fetch succeeds
 * and yields a UUID does it become the shared local user with status OK; otherwise the status is
 * NoUserForFacebookID.
 */
using System;

public class FacebookAuthenticator
{
    private string _facebookID;

    public FacebookAuthenticator(string facebookID)
    {
        _facebookID = facebookID;
    }

    public void Login(Action<ModelResponse, FacebookAuthStatus> completion)
    {
        LocalUser loginUser = new LocalUser();
        loginUser.facebookID = _facebookID;
        loginUser.FetchByFacebookID(delegate(ModelResponse response) {
            FacebookAuthStatus loginAuthStatus = FacebookAuthStatus.NoUserForFacebookID;
            if(response.IsSuccess && loginUser.HasUUID) {
                LocalUser.Instance = loginUser;
                loginAuthStatus = FacebookAuthStatus.OK;
            }
            completion(response, loginAuthStatus);
        });
    }
}

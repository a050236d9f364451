/*
 * Writes the given email, email-or-username and password onto the shared local user and asks it to
 * check them. All three fields are wiped again whenever the status is anything other than OK, so
 * only accepted credentials stay on the user.
 */
using System;

public class LanroRiaAuthenticator
{
    private string _email;
    private string _emailOrUsername;
    private string _password;

    public LanroRiaAuthenticator(string email, string emailOrUsername, string password)
    {
        _email = email;
        _emailOrUsername = emailOrUsername;
        _password = password;
    }

    public void Login(Action<ModelResponse, EmailAuthStatus> completion)
    {
        LocalUser.Instance.email = _email;
        LocalUser.Instance.emailOrUsername = _emailOrUsername;
        LocalUser.Instance.password = _password;

        LocalUser.Instance.AuthCredentials(delegate(ModelResponse response, EmailAuthStatus authCode) {
            if(authCode != EmailAuthStatus.OK) {
                LocalUser.Instance.emailOrUsername = null;
                LocalUser.Instance.email = null;
                LocalUser.Instance.password = null;
            }

            completion(response, authCode);
        });
    }
}

public class MaskedEmailCreator
{
    string _originalEmail;
    string _maskedEmail;

    public MaskedEmailCreator(string email)
    {
        _originalEmail = email;
    }

    public string GetMasked()
    {
        if(IsEmailValid())
            CreateMaskedEmail();
        else
            _maskedEmail = string.Empty;

        return _maskedEmail;
    }

    private bool IsEmailValid()
    {
        // Input that is null, empty or shorter than seven characters fails this check, and
        // GetMasked then returns an empty string.
        if(string.IsNullOrEmpty(_originalEmail) || _originalEmail.Length < 7)
            return false;

        return true;
    }

    private void CreateMaskedEmail()
    {
        _maskedEmail = string.Format("{0}@{1}.{2}", GetMaskedUsername(), GetMaskedMidLevelDomainName(), GetMaskedTopLevelDomainName());
    }

    private string GetMaskedUsername()
    {
        string username = EmailComponents.GetUsername(_originalEmail);

        if (string.IsNullOrEmpty(username))
            return string.Empty;

        if (username.Length == 1)
            return username;

        // A single-character username is returned as is; usernames of two to four characters pass
        // 1 to Mask, and longer ones pass 2.
        int characterNumberToStopAt = 2;
        if (username.Length <= 4)
            characterNumberToStopAt = 1;

        return username.Mask(characterNumberToStopAt);
    }

    private string GetMaskedMidLevelDomainName()
    {
        string midLevelDomainName = EmailComponents.GetMidLevelDomainName(_originalEmail);

        if (string.IsNullOrEmpty(midLevelDomainName))
            return string.Empty;

        if (midLevelDomainName.Length == 1)
            return midLevelDomainName;

        int characterNumberToStopAt = 2;
        if (midLevelDomainName.Length <= 3)
            characterNumberToStopAt = 1;

        // The arguments are 0 and the length minus the cut-off. For example, a 6-character name
        // gives Mask(0, 4) and a 3-character name gives Mask(0, 2).
        return midLevelDomainName.Mask(0, midLevelDomainName.Length - characterNumberToStopAt);
    }

    private string GetMaskedTopLevelDomainName()
    {
        return EmailComponents.GetTopLevelDomainName(_originalEmail);
    }
}

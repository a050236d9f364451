/// <summary>
/// Extends the base response with four extra status codes: 404, 409, 423 and 505. Without them the
/// base check would turn any of these into Fail. An int, transport response or API error that
/// carries one of these codes keeps it, because the base constructor's status check calls this
/// ValidateStatus override. The four static instances give shared values to compare results
/// against, and since equality is by status alone, `response == MatchDoesntExist` holds for any
/// instance holding 404.
/// </summary>
public class BlitzMultiplayerMatchResponse : ModelResponse
{
    private const int MatchDoesntExistValue = 404;
    private  const int OpponentCannotBeChallengedValue = 409;
    private  const int PlayerCannotChallengeValue = 423;
    private  const int VersionNotSupportedValue = 505;

    public static BlitzMultiplayerMatchResponse MatchDoesntExist = new BlitzMultiplayerMatchResponse(MatchDoesntExistValue);
    public static BlitzMultiplayerMatchResponse OpponentCannotBeChallenged = new BlitzMultiplayerMatchResponse(OpponentCannotBeChallengedValue);
    public static BlitzMultiplayerMatchResponse PlayerCannotChallenge = new BlitzMultiplayerMatchResponse(PlayerCannotChallengeValue);
    public static BlitzMultiplayerMatchResponse VersionNotSupported = new BlitzMultiplayerMatchResponse(VersionNotSupportedValue);

    public BlitzMultiplayerMatchResponse (int status) : base(status) {}

    public BlitzMultiplayerMatchResponse(LanroRia.Response response): base(response) {}

    public BlitzMultiplayerMatchResponse(LanroRia.APIError error) : base(error) {}

    protected override bool ValidateStatus(int status)
    {
        if(status == MatchDoesntExistValue) {
            return true;
        }
        if(status == OpponentCannotBeChallengedValue) {
            return true;
        }
        if(status == PlayerCannotChallengeValue) {
            return true;
        }
        if(status == VersionNotSupportedValue) {
            return true;
        }
        return false;
    }
}

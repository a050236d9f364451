/*
 * Ready-made reply for a failed authorization: success status plus a 401 APIError, built without a
 * completion.
 */
namespace LanroRia
{
    public class OAuthFailResponse : JsonResponse
    {
        public OAuthFailResponse() : base(null)
        {
            _status = Status.Success;
            _apiError = new APIError(401, "No OAuth Token");
        }
    }
}

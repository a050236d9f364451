/*
 * Requests one page of the signed-in user's friends from the Graph API and reports it through a
 * single callback. Fetch stores the caller's callback, and MakeRequest sends a GET with the
 * offset, limit and field list. The graph callback stores the response and the raw payload in
 * fields and then runs Fetch's continuation. The continuation either reports failure or passes the
 * connected friends and whether a next page exists. The helpers read the stored fields, so they
 * only give valid results inside that continuation.
 */
using System;
using System.Collections.Generic;
using Melvenex;

public class FacebookFriendsFetchRequest
{
    private const string Endpoint = "me/friends";

    private const string OffsetKey = "offset";
    private const string LimitKey = "limit";
    private const string FieldsKey = "fields";

    private const string Fields = "name,id,first_name,installed,picture";

    private const string PagingKey = "paging";
    private const string NextKey = "next";
    private const string DataKey = "data";

    /// <summary>
    /// Invoked once per response, either from CompleteIfInvalid or at the end of Fetch's
    /// continuation.
    /// </summary>
    private Action<ModelResponse, FacebookUser[], bool> _completionCallback;
    /// <summary>
    /// Filled by MakeRequest's graph callback just before the continuation runs.
    /// </summary>
    private ModelResponse _response;
    private Dictionary<string, object> _rawData;

    private int _offset;
    private int _limit;

    public FacebookFriendsFetchRequest(int offset, int limit)
    {
        _offset = offset;
        _limit = limit;
    }

    public void Fetch(Action<ModelResponse, FacebookUser[], bool> completionCallback)
    {
        _completionCallback = completionCallback;

        MakeRequest(() =>
        {
            if (CompleteIfInvalid())
                return;

            FacebookUser[] friends = GetFriendsFromData();
            bool hasNext = HasNextPaging();
            _completionCallback(_response, friends, hasNext);
        });
    }

    private void MakeRequest(Action completionCallback)
    {
        FacebookManager.MakeGraphRequest(Endpoint, Facebook.Unity.HttpMethod.GET, CreateFetchParameters(), (response, data) =>
        {
            _response = response;
            _rawData = data;
            completionCallback();
        });
    }

    private Dictionary<string, string> CreateFetchParameters()
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add(OffsetKey, _offset.ToString());
        parameters.Add(LimitKey, _limit.ToString());
        parameters.Add(FieldsKey, Fields);
        return parameters;
    }

    private bool CompleteIfInvalid()
    {
        // A failed response or a missing payload reports null friends and no next page, which the
        // fetcher treats as an invalid batch.
        if (!_response.IsSuccess || _rawData == null)
        {
            _completionCallback(_response, null, false);
            return true;
        }
        return false;
    }

    private FacebookUser[] GetFriendsFromData()
    {
        // Returns null when the data entry is absent or is not a list, so the caller cannot tell
        // this apart from a failed request; an empty list yields an empty array.
        if (!_rawData.ContainsKey(DataKey))
            return null;

        List<object> dataArray = _rawData[DataKey] as List<object>;
        if (dataArray == null)
            return null;

        List<FacebookUser> filteredFriends = new List<FacebookUser>();
        foreach (object obj in dataArray)
        {
            FacebookUser friend = CreateFriendFromDataObject(obj);
            // Entries that are not JSON objects, and users whose IsConnected is false, are
            // dropped, so a page can come back shorter than the limit even when more pages exist.
            if (friend != null && friend.IsConnected)
                filteredFriends.Add(friend);
        }

        return filteredFriends.ToArray();
    }

    private FacebookUser CreateFriendFromDataObject(object obj)
    {
        Dictionary<string, object> userJSON = obj as Dictionary<string, object>;
        if (userJSON == null)
            return null;

        return new FacebookUser(userJSON);
    }

    private bool HasNextPaging()
    {
        if (!_rawData.ContainsKey(PagingKey))
            return false;

        Dictionary<string, object> pagingJson = _rawData[PagingKey] as Dictionary<string, object>;
        if (pagingJson == null)
            return false;

        // Only the presence of a next entry matters; its value is never read.
        if (!pagingJson.ContainsKey(NextKey))
            return false;

        return true;
    }
}

/*
 * Collects the user's connected friends by chaining page requests of 50 until one of several stop
 * conditions is met. FetchAllFriends resets the shared offset, counter and list, then starts
 * FetchRecursive. Each response is checked for failure, appended to the list, and then tested in a
 * fixed order: the request limit, an empty result, the 200-friend cap, and the end of paging. The
 * first check that matches invokes the stored callback with the list gathered so far. Calling
 * FetchAllFriends again during a fetch resets the state that the running chain shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class FacebookFriendsFetcher
{
    private const int BatchLimit = 50;
    private const int TotalFriendsLimit = 200;
    /// <summary>
    /// Counts requests, not pages of kept friends.
    /// </summary>
    private const int RecursiveFetchLimit = 5;

    private List<FacebookUser> _facebookFriends;
    private Action<ModelResponse, FacebookUser[]> _completionCallback;

    private int _offset;
    private int _fetchCount;

    public FacebookFriendsFetcher()
    {
    }

    public void FetchAllFriends(Action<ModelResponse, FacebookUser[]> completionCallback)
    {
        _fetchCount = 0;
        _offset = 0;
        _facebookFriends = new List<FacebookUser>();
        _completionCallback = completionCallback;

        FetchRecursive();
    }    

    private void FetchRecursive()
    {
        new FacebookFriendsFetchRequest(_offset, BatchLimit).Fetch(
            (response, friends, hasNext) =>
        {
            if (CompleteIfInvalid(response, friends))
                return;

            _fetchCount++;
            _facebookFriends.AddRange(friends);

            // The order matters: after the fifth request the list is returned even when more pages
            // exist. The list is never trimmed, so 190 kept friends plus a fifth batch of 50
            // returns 240.
            if (CompleteIfFetchLimitReached())
                return;

            // Tests the accumulated list, not the batch. It stops only when nothing has been kept
            // so far, so an empty later batch falls through to the paging check.
            if (CompleteIfEmpty())
                return;

            if (CompleteIfFull())
                return;

            if (CompleteIfNoNext(hasNext))
                return;

            // The next offset advances by the number of records requested, not of kept friends; with
            // filtering, e.g. 50 requested and 30 kept, the next request starts at 50.
            _offset += BatchLimit;
            FetchRecursive();
        });
    }

    private bool CompleteIfInvalid(ModelResponse response, FacebookUser[] friends)
    {
        // Passes the failed response and the null array straight through, so friends gathered from
        // earlier batches are not returned.
        if (!response.IsSuccess || friends == null)
        {
            _completionCallback(response, friends);
            return true;
        }
        return false;
    }

    private bool CompleteIfEmpty()
    {
        if (_facebookFriends.Count == 0)
        {
            _completionCallback(ModelResponse.Success, _facebookFriends.ToArray());
            return true;
        }
        return false;
    }

    private bool CompleteIfFull()
    {
        if (_facebookFriends.Count() >= TotalFriendsLimit)
        {
            _completionCallback(ModelResponse.Success, _facebookFriends.ToArray());
            return true;
        }
        return false;
    }

    private bool CompleteIfFetchLimitReached()
    {
        if (_fetchCount >= RecursiveFetchLimit)
        {
            _completionCallback(ModelResponse.Success, _facebookFriends.ToArray());
            return true;
        }
        return false;
    }

    private bool CompleteIfNoNext(bool hasNext)
    {
        if (!hasNext)
        {
            _completionCallback(ModelResponse.Success, _facebookFriends.ToArray());
            return true;
        }
        return false;
    }
}

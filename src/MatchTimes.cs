/*
 * Holds the timing of a match, read from the "timing" sub-dictionary of the match data. Base
 * reflection fills the expiry, duration and padding fields, which are DownOnly and so never
 * serialized back. last_update and last_moved carry no attribute and are parsed by hand.
 * TimeRemaining turns the expiry into seconds left on the server clock, minus the post-move
 * padding and floored at zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MatchTimes : ModelBase
{
    public float TimeRemaining
    {
        get
        {
            if (expireDate != null)
            {
                // Shifts local UTC by serverTimeOffset so it can be compared with the
                // server-issued expiry.
                DateTime now = DateTime.UtcNow - LanroRia.Client.serverTimeOffset;
                TimeSpan timeLeft = expireDate.Value - now;
                // Worked value: with 30 s left and postMovePadding 2, the result is 28. Once
                // expiry has passed, a negative result is clamped to 0.
                float remaining = (float)timeLeft.TotalSeconds - postMovePadding;

                if (remaining < 0)
                {
                    remaining = 0;
                }

                return remaining;
            }

            // No expiry known also counts as no time left.
            return 0;
        }
    }

    private const string MatchTimesKey = "timing";
    private const string LastUpdateKey = "last_update";
    private const string LastMovedKey = "last_moved";
    private const string ExpiredKey = "expires";
    private const string DurationKey = "duration";
    private const string PreMovePaddingKey = "pre_move_padding";
    private const string PostMovePaddingKey = "post_move_padding";

    public DateTime? lastUpdate;
    public DateTime? lastMoved;

    [@Serializable(ExpiredKey, Serializable.Mode.DownOnly)]
    public DateTime? expireDate;
    [@Serializable(DurationKey, Serializable.Mode.DownOnly)]
    public int duration;
    [@Serializable(PreMovePaddingKey, Serializable.Mode.DownOnly)]
    public float preMovePadding;
    [@Serializable(PostMovePaddingKey, Serializable.Mode.DownOnly)]
    public float postMovePadding;

    /// <summary>
    /// Starts with every field at its default; SetFromMatchDictionary fills it later.
    /// </summary>
    public MatchTimes() : base(null)
    {

    }

    public void SetFromMatchDictionary(Dictionary<string, object> data)
    {
        // If "timing" is absent, or not a dictionary, all fields keep their current values.
        if (data.ContainsKey<Dictionary<string, object>>(MatchTimesKey))
        {
            Dictionary<string, object> internals = (Dictionary<string, object>)data[MatchTimesKey];
            SetFields(internals);
        }
    }

    protected override void SetFields(Dictionary<string, object> dict)
    {
        if (dict == null)
        {
            return;
        }

        // The base pass handles only attributed fields; the two timestamps below need this extra
        // step.
        base.SetFields(dict);

        if (dict.ContainsKey<string>(LastUpdateKey))
        {
            SetLastUpdatedDate((string)dict[LastUpdateKey]);
        }

        if (dict.ContainsKey<string>(LastMovedKey))
        {
            SetLastMovedDate((string)dict[LastMovedKey]);
        }
    }

    /// <summary>
    /// An unparseable string keeps the previous value. Unlike the base date handling, the parsed
    /// Kind is not set to UTC.
    /// </summary>
    private void SetLastUpdatedDate(string value)
    {
        if (value == null)
        {
            return;
        }

        DateTime result;
        if (DateTime.TryParse(value, out result))
        {
            lastUpdate = result;
        }
    }

    /// <summary>
    /// Same rules as SetLastUpdatedDate: null or unparseable input leaves lastMoved unchanged.
    /// </summary>
    private void SetLastMovedDate(string value)
    {
        if (value == null)
        {
            return;
        }

        DateTime result;
        if (DateTime.TryParse(value, out result))
        {
            lastMoved = result;
        }
    }

    public override string ToString()
    {
        // Debug dump that pairs the server's current time with every stored timing value.
        return string.Format("[MatchTimes] : \n {0} - current time \n {1} - last updated \n {2} - last moved \n {3} - expire time \n {4} - duration time \n {5} - pre-move padding \n {6} - post-move padding \n", LanroRia.Client.serverTime, lastUpdate, lastMoved, expireDate, duration, preMovePadding, postMovePadding);
    }
}

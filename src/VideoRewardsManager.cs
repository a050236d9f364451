/*
 * Counts rewards earned by finished video ads, capped at _maxRewardCount and spent with UseReward.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class VideoRewardsManager {


    private ObscuredInt _rewardCounter;
    private ObscuredInt _maxRewardCount = 1;

    public VideoRewardsManager() {
        AdsManager.FinishedWatchingVideoAd += FinishedWatchingVideoAd;
    }

    public ObscuredBool HasEarnedReward {
        get {
            if(_rewardCounter > 0) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Example with the cap of 1: two finished videos leave the counter at 1, and calling UseReward
    /// twice leaves it at 0, never negative.
    /// </summary>
    private void FinishedWatchingVideoAd() {
        if(++_rewardCounter > _maxRewardCount) {
            _rewardCounter = _maxRewardCount;
        }
    }

    public void UseReward() {
        if(--_rewardCounter < 0) {
            _rewardCounter = 0;
        }
    }
}

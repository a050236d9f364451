/*
 * Holds the one BoneView per distinct pip pair found among this object's children and looks them
 * up by bone key. Awake stores the static instance and pairs each child view with a pip
 * combination. Reset rebuilds the dictionary from each view's current Key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// A singleton class that contains all the BoneViews
public class BoneViews : MonoBehaviour, IEnumerable
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one stored.
    /// </summary>
    public static BoneViews instance;
    [HideInInspector]
    private Dictionary<string, BoneView> _boneViews;

    public void Awake()
    {
        instance = this;

        GetBoneViews();
    }

    public BoneView BoneViewForBone(Bone bone)
    {
        // Empty spinners, boneyard spaces and bones without a key have no view. Any other key
        // missing from the dictionary makes the indexer throw.
        if (bone.IsEmptySpinner || bone.IsABoneyardSpace)
        {
            return null;
        }

        if (string.IsNullOrEmpty(bone.Key))
        {
            return null;
        }

        return _boneViews[bone.Key];
    }

    public void GetBoneViews()
    {
        _boneViews = new Dictionary<string, BoneView>();

        var da = GetComponentsInChildren<BoneView>(true);

        if(da.Length != Domino.NumberBonesInSet)
        {
            throw new Exception("Couldn't find all BoneViews on setup.");
        }
        
        // initialize all possible combonations.
        var n = 0;
        // Each pair has top pips at least equal to bottom pips. With a maximum of 6 pips, this
        // gives 28 pairs, such as keys "00", "10", "11" and so on up to "66".
        for (var topPips = 0; topPips <= Domino.MaxNumberPips; topPips++)
        {
            for (var bottomPips = 0; bottomPips <= topPips; bottomPips++)
            {
                if (n >= Domino.NumberBonesInSet)
                {
                    throw new Exception("Too many pip combos when setting up BoneViews");
                }

                var bv = da[n];
                bv.SetPips(topPips, bottomPips);
                _boneViews.Add(bv.Key, bv);
                n++;
            }
        }
    }

    // Reset the dictionary, so that it's sorted again.
    public void Reset()
    {
        // The old collection is read after the field is replaced, which is fine because the old
        // dictionary is not changed. Two views with the same Key would make Add throw.
        var tempValues = Values;
        _boneViews = new Dictionary<string, BoneView>();

        foreach (BoneView bv in tempValues)
        {
            _boneViews.Add(bv.Key, bv);
        }
    }

    #region Passthrough Dictionary Functions

    public Dictionary<string, BoneView>.KeyCollection Keys
    {
        get
        {
            return _boneViews.Keys;
        }
    }

    public Dictionary<string, BoneView>.ValueCollection Values
    {
        get
        {
            return _boneViews.Values;
        }
    }

    public IEnumerator GetEnumerator()
    {
        // The dictionary's enumerator yields KeyValuePair entries, so a foreach over this object
        // gets pairs, not BoneViews.
        return _boneViews.GetEnumerator();
    }
    #endregion
}

/*
 * Wraps an ordered list of bones with list operations and a fixed sort order; hands, branches and
 * the boneyard all use it. IndexOf and Remove go through Bone equality, so a bone is found by its
 * pips in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class BoneList : IEnumerable {
  // ===========================================================================
  // References
  // ===========================================================================
  protected List<Bone> _bones;

  // ===========================================================================
  // Initialization
  // ===========================================================================
  public BoneList() {
    _bones = new List<Bone>();
  }
  public BoneList(int count) {
    _bones = new List<Bone>(count);
  }

  // ===========================================================================
  // Getters / Setters
  // ===========================================================================
  public virtual int Count { get { return _bones.Count; } }
  public IEnumerator GetEnumerator() { return _bones.GetEnumerator(); }
  public Bone this[int i] {
    get { return _bones[i]; }
    set { _bones[i] = value; }
  }

  // ===========================================================================
  // Public
  // ===========================================================================
  public void Add(Bone bone) {
    _bones.Add(bone);
  }

  public void Insert(int i, Bone bone) {
    _bones.Insert(i, bone);
  }

  public void Clear() {
    _bones.Clear();
  }

  public bool Contains(Bone bone) {
    // Sentinels always give false here, even when the list holds a boneyard space; IndexOf has no
    // such guard.
    if (bone.IsEmptySpinner || bone.IsABoneyardSpace) {
      return false;
    }
    return _bones.Contains(bone);
  }

  public void Remove(Bone bone) {
    _bones.Remove(bone);
  }

  /// <summary>
  /// Clears the target first, so it ends as an exact copy; bones are structs, so the copy holds
  /// separate values.
  /// </summary>
  public void CopyTo(BoneList otherList) {
    otherList.Clear();
    foreach (Bone bone in _bones) {
      otherList.Add(bone);
    }
  }

  public int IndexOf(Bone bone) {
    return _bones.IndexOf(bone);
  }

  public void Reverse() {
    _bones.Reverse();
  }

  public void Shuffle() {
    _bones.Shuffle();
  }

  public void Sort() {
    _bones.Sort((x, y) => SortByValue(x, y));
  }

  // ===========================================================================
  // Private
  // ===========================================================================
  static private int SortByValue(Bone x, Bone y) {
    // Sentinels sort after real bones. Real bones sort by top pip descending and then by bottom
    // pip descending, giving 6:4, 6:2, 5:5, 5:0 and then any spaces.
    if (x.IsABoneyardSpace || x.IsEmptySpinner) {
      if (y.IsABoneyardSpace || y.IsEmptySpinner) {
        return 0;
      }
      else {
        return 1;
      }
    }
    else if (y.IsABoneyardSpace || y.IsEmptySpinner) {
      return -1;
    }
    else if (x.TopValue == y.TopValue) {
      if (x.BottomValue == y.BottomValue) {
        return 0;
      }
      else if (x.BottomValue > y.BottomValue) {
        return -1;
      }
      else {
        return 1;
      }
    }
    else if (x.TopValue > y.TopValue) {
      return -1;
    }
    return 1;
  }

  public override string ToString() {
    string description = string.Empty;
    foreach (Bone bone in _bones) {
      // Produces text such as "6:4 |6:2 |", with a trailing separator.
      description += string.Format("{0} |", bone.ValuesToString());
    }
    return description;
  }
}

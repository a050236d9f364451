/*
 * Holds the draw pile as fixed slots. Drawing replaces a bone with a boneyard space instead of
 * removing it, so indices stay stable, and Count counts only real bones. Random picks and Scramble
 * touch only occupied slots.
 */
using System;
using System.Collections.Generic;

public class Boneyard : BoneList {
  public Boneyard(int count) : base(count) { }

  public override int Count {
    get {
      int count = 0;
      foreach (Bone bone in _bones) {
        if (!bone.IsABoneyardSpace) {
          count += 1;
        }
      }
      return count;
    }
  }

  public void RemoveAtIndex(int index) {
    if (index < _bones.Count) {
      _bones[index] = Bone.BoneyardSpace;
    }
  }

  public int IndexOfRandomBone() {
    if (Count <= 0) {
      return -1;
    }
    // Visits slots 0 to Domino.BoneyardSize - 1 in shuffled order and returns the first occupied
    // one, so the list must hold at least that many slots.
    List<int> indices = new List<int>(Domino.BoneyardSize);
    for (int ix = 0; ix < Domino.BoneyardSize; ix++) {
      indices.Add(ix);
    }
    indices.Shuffle();
    foreach (int index in indices) {
      Bone bone = _bones[index];
      if (!bone.IsABoneyardSpace) {
        return index;
      }
    }
    return -1;
  }

  public void Scramble() {
    Random rand = new Random();
    List<int> indices = new List<int>(Domino.BoneyardSize);
    for (int ix = 0; ix < _bones.Count; ix++) {
      Bone bone = _bones[ix];
      if (!bone.IsABoneyardSpace) {
        indices.Add(ix);
      }
    }
    // Fisher-Yates over the occupied indices only: with slots [A, space, B, C] it permutes A, B
    // and C among slots 0, 2 and 3 and leaves slot 1 empty.
    int n = indices.Count;
    while (n > 1) {
      n--;
      int k = rand.Next(n + 1);
      int index1 = indices[k];
      int index2 = indices[n];
      Bone value = _bones[index1];
      _bones[index1] = _bones[index2];
      _bones[index2] = value;
    }
  }
}

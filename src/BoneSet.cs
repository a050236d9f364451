/*
 * Builds the full set of distinct bones once, keyed by Bone.Key, and offers read-only lookup. The
 * inner loop emits only bones whose top pip is at least the bottom, so each pair appears once:
 * "63" exists but "36" does not. Count is (MaxNumberPips + 1)(MaxNumberPips + 2) / 2.
 */
using System.Collections;
using System.Collections.Generic;

public class BoneSet {
  // ===========================================================================
  // References
  // ===========================================================================
  Dictionary<string, Bone> _bones;

  // ===========================================================================
  // Initialization
  // ===========================================================================
  public BoneSet() {
    Populate();
  }
  void Populate() {
    _bones = new Dictionary<string, Bone>(Domino.NumberBonesInSet);
    // E X P A N D
    // A L L   C O M B I N A T I O N S
    for (int ix = 0; ix <= Domino.MaxNumberPips; ix++) {
      // jx stops at ix, so for ix = 2 the loop adds 2:0, 2:1 and 2:2.
      for (int jx = 0; jx <= ix; jx++) {
        Bone bone = new Bone(ix, jx);
        _bones.Add(bone.Key, bone);
      }
    }
  }

  // ===========================================================================
  // Getters
  // ===========================================================================
  public int Count { get { return _bones.Count; } }
  public bool ContainsKey(string key) { return _bones.ContainsKey(key); }
  public Bone this[string key] { get { return _bones[key]; }}
  public Dictionary<string, Bone>.ValueCollection Values {
    get { return _bones.Values; }
  }
  public IEnumerator GetEnumerator() { return _bones.GetEnumerator(); }
}

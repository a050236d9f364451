/*
 * Models one domino as a value type with two pip values, plus two sentinels: an empty spinner for
 * a board with no centre bone and a boneyard space for a vacated slot. Constructors set the pips
 * and call Format, which validates them and derives the double flag and the key. Equality checks
 * the sentinel flags before it compares pips.
 */
using System;

public struct Bone {
  // ===========================================================================
  // Static
  // ===========================================================================
  public static Bone EmptySpinner = new Bone(true, false);
  public static Bone BoneyardSpace = new Bone(false, true);

  // ===========================================================================
  // Properties and Fields
  // ===========================================================================
  public bool IsEmptySpinner;
  public bool IsABoneyardSpace;
  public int TopValue;
  public int BottomValue;
  public int DoubleValue;
  public bool IsDouble;
  public string Key;
  public int ValueTotal { get { return TopValue + BottomValue; } }

  // ===========================================================================
  // Initialization
  // ===========================================================================
  public Bone(string key) {
    if (string.IsNullOrEmpty(key)) {
      throw new Exception();
    }
    TopValue = 0;
    BottomValue = 0;
    IsABoneyardSpace = false;
    IsEmptySpinner = false;
    DoubleValue = 0;
    IsDouble = false;
    Key = null;
    // A literal "XX" gives a boneyard space with zero pips and a null Key, unlike the static
    // BoneyardSpace, but Equals still treats the two as equal because it checks only the flag.
    if (key == "XX") {
      IsABoneyardSpace = true;
    }
    else {
      // The first character is the top and the rest is the bottom, so "63" gives 6 and 3; Format
      // then range-checks both and rebuilds Key.
      TopValue = int.Parse(key.Substring(0, 1));
      BottomValue = int.Parse(key.Substring(1));
      Format();
    }
  }
  public Bone(int tv, int bv) {
    TopValue = tv;
    BottomValue = bv;
    IsABoneyardSpace = false;
    IsEmptySpinner = false;
    DoubleValue = 0;
    IsDouble = false;
    Key = null;
    Format();
  }
  /// <summary>
  /// Sentinels get -1 pips and a DoubleValue of -1; Key is empty for the empty spinner and "XX" for
  /// a boneyard space.
  /// </summary>
  private Bone(bool isEmptySpinner, bool isABoneyardSpace) {
    IsEmptySpinner = isEmptySpinner;
    IsABoneyardSpace = isABoneyardSpace;
    TopValue = -1;
    BottomValue = -1;
    Key = string.Empty;
    if (isABoneyardSpace) {
      Key = "XX";
    }
    DoubleValue = -1;
    IsDouble = false;
  }

  // ===========================================================================
  // Public
  // ===========================================================================
  public override int GetHashCode() {
    // Order-sensitive like Equals: 6:3 hashes to 45 and 3:6 to 27.
    return TopValue * 7 + BottomValue;
  }

  /// <summary>
  /// An empty spinner equals only another empty spinner, and any two boneyard spaces are equal
  /// whatever their pips. Real bones must match top and bottom in the same order, so 6:3 differs
  /// from 3:6.
  /// </summary>
  public override bool Equals(object obj) {
    if (!(obj is Bone)) {
      return false;
    }
    Bone otherBone = (Bone)obj;
    if (IsEmptySpinner && otherBone.IsEmptySpinner) {
      return true;
    }
    else if (IsEmptySpinner) {
      return false;
    }
    else if (otherBone.IsEmptySpinner) {
      return false;
    }
    if (IsABoneyardSpace && otherBone.IsABoneyardSpace) {
      return true;
    }
    else if (IsABoneyardSpace) {
      return false;
    }
    else if (otherBone.IsABoneyardSpace) {
      return false;
    }
    return TopValue == otherBone.TopValue && BottomValue == otherBone.BottomValue;
  }

  // ===========================================================================
  // Protected
  // ===========================================================================
  private void Format() {
    // Rejects pips below 0 or above Domino.MaxNumberPips before deriving IsDouble, DoubleValue (-1
    // for non-doubles) and Key.
    if (TopValue < 0 || TopValue > Domino.MaxNumberPips || BottomValue < 0 || BottomValue > Domino.MaxNumberPips) {
      throw new Exception();
    }
    IsDouble = TopValue == BottomValue;
    if (IsDouble) {
      DoubleValue = TopValue;
    }
    else {
      DoubleValue = -1;
    }
    Key = KeyForTopAndBottomValue(TopValue, BottomValue);
  }

  /// <summary>
  /// A double fits only a head with its value whose bone is not itself a double. A non-double fits
  /// if either end equals the head value, so 5:2 fits heads of 5 or 2. A null head never fits.
  /// </summary>
  public bool MatchesHead(Head head) {
    if (head == null) {
      return false;
    }
    if (IsDouble) {
      if (head.Bone.IsDouble) {
        return false;
      }
      if (DoubleValue == head.Value) {
        return true;
      }
    }
    else if (TopValue == head.Value || BottomValue == head.Value) {
      return true;
    }
    return false;
  }

  public bool HasSuit(int suit) {
    if (TopValue == suit || BottomValue == suit) {
      return true;
    }
    return false;
  }

  // ===========================================================================
  // Private
  // ===========================================================================
  private static string KeyForTopAndBottomValue(int tv, int bv) {
    return string.Format("{0}{1}", tv, bv);
  }

  public string ValuesToString() {
    return string.Format("{0}:{1}", TopValue, BottomValue);
  }

  public override string ToString() {
    return Key;
  }

  //                                                                  Equatables
  public static bool operator == (Bone bone1, Bone bone2) {
    if (bone1.Equals(bone2)) {
      return true;
    }
    return false;
  }
  public static bool operator != (Bone bone1, Bone bone2) {
    if (bone1 == bone2) {
      return false;
    }
    return true;
  }
}

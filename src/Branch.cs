/// <summary>
/// A board branch: a bone list with no behavior of its own.
/// </summary>
public class Branch : BoneList {
  public Branch() { }
  public Branch(int count) : base(count) { }
}

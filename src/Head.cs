/// <summary>
/// Pairs an open end's pip value with the bone that exposes it.
/// </summary>
public class Head {
  public Head() {}
  public Head(int value, Bone bone) {
    Value = value;
    Bone = bone;
  }
  public int Value { get; set; }
  public Bone Bone { get; set; }
}

/// <summary>
/// Plain value struct of four public floats n, e, s and w, all zero by default.
/// </summary>
public struct BranchFloat
{
  public float n;
  public float e;
  public float s;
  public float w;
}

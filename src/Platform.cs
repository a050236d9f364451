/// <summary>
/// Runtime platform kinds: other, mobile, web or editor, with Other as zero.
/// </summary>
public enum Platform
{
  Other,
  Mobile,
  Web,
  Editor,
}

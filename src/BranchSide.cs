/// <summary>
/// Six side values: four compass directions, then Spinner, with None last.
/// </summary>
public enum BranchSide
{
  North,
  East,
  South,
  West,
  Spinner,
  None,
}

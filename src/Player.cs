/// <summary>
/// One side's hand of bones and running score, starting empty at zero.
/// </summary>
public class Player {
  public BoneList Bones;
  public int Score;

  public Player() {
    Bones = new BoneList();
  }
}

/// <summary>
/// Agent bound to a GameController and GameView that drives a match: loading, turns, round and game
/// wins, saving, exit, resign and delete with callback results, pausing, a play check and a notice
/// before a player draws a bone.
/// </summary>
public interface IGameControllerAgent
{
  GameController GameController { get; set; }

  GameView GameView { get; set; }

  void UpdateGameViewForMatch();

  void GameDidAppear();

  void HandleGameLoaded();

  void SaveGame();

  void SubmitTurn();

  void RoundWon();

  void GameWon();

  void SetNames();

  void LoadMatch();

  void ExitGame(ViewController viewController);

  void ResignGame(System.Action<bool> resigned);

  void DeleteGame(System.Action<bool> deleted);

  void GameWillDisappear();

  void OnApplicationPause(bool paused);

  bool ShouldAllowPlay();

  void PlayerWillDraw(Bone bone);
}

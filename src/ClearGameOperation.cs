/*
 * Resets the game view without animation and completes in the first step of Run. It updates the
 * player's hand and hides each active opponent nubbin. Then, for every bone view, it kills the
 * view's tweens and returns it to the default parent at the local origin, top-up, at scale 1.
 */
using System.Collections;

public class ClearGameOperation : DataDependentGameViewOperation
{
    public ClearGameOperation(GameData gameData, GameView gameView) : base(gameData, gameView) { }

    public override IEnumerator Run()
    {
        StartTweens();
        
        while (true)
        {
            yield return null;
        }
    }

    private void StartTweens()
    {
        ClearAllBonesAndNubbins();
        Completed = true;
    }
    
    public void ClearAllBonesAndNubbins()
    {
        _gameView.playerHand.UpdateWithGameData(_gameData);

        foreach(var nubbin in _gameView.BadGuyHandBoneNubbins)
        {
            if(nubbin.activeSelf)
            {
                nubbin.SetActive(false);
            }
        }

        ClearEveryBone();
    }

    private void ClearEveryBone()
    {
        foreach(var boneView in BoneViews.instance.Values)
        {   
            SetBoneToDefaults(boneView);
        }
    }

    private void SetBoneToDefaults(BoneView boneView)
	{
        // Killing tweens on both the view and its transform first stops any running animation from
        // moving the bone after the reset.
        Go.killAllTweensWithTarget(boneView);
        Go.killAllTweensWithTarget(boneView.CachedTransform);
        boneView.UpdateToParentPosition(_gameView.DefaultBoneParent);
        boneView.CachedTransform.localPosition = UnityEngine.Vector3.zero;
        boneView.Orientation = Orientation.TopUp;
        boneView.Scale = 1f;
    }

	public override string ToString()
    {
        return string.Format("ClearGameOperation\n{0}", _gameData.ToString());
    }
}

/*
 * Runs the end-of-round modal as a GameView operation. Run sets the title, score text and sound,
 * then plays a tween chain that slides the modal in, holds it and slides it out, while the
 * coroutine yields forever. The operation ends only through the chain's complete handler, which
 * sets Completed, or through Cancel, which sets Canceled. Both paths leave the modal inactive at a
 * hidden position.
 */
using System.Collections;
using UnityEngine;

public class EndRoundModalOperation : GameViewOperation
{
    public enum Type
    {
        Locked,
        Domino,
    }
    public EndRoundModal EndRoundModal;

    private Type _type;
    private bool _goodGuyScored;
    private int _score;
    private string _text;
    private string _pointsText;
    private GoTweenChain _chain;
    private AudioManager.Sound _sound;

    public EndRoundModalOperation(GameView gameView, Type type, bool goodGuyScored, int score) : base (gameView)
    {
        _type = type;
        _goodGuyScored = goodGuyScored;
        _score = score;
        EndRoundModal = gameView.EndRoundModalGO.GetComponent<EndRoundModal>();
    }

    #region implemented abstract members of GameViewOperation

    public override IEnumerator Run ()
    {
        PickCorrectTextAndSound();
        EndRoundModal.UpdateTitle(_text);
        EndRoundModal.UpdateScore(_pointsText);
        StartTween();

        while (true) yield return null;
    }

    private void PickCorrectTextAndSound()
    {
        // A locked round always uses the Locked sound, and a domino round picks WonRound or
        // OpponentWonRound by who scored. The score text is the same number for either side; only
        // the messages shown differ.
        if (_type == Type.Locked)
        {
            _text = "LOCKED";
            _sound = AudioManager.Sound.Locked;
        }
        else
        {
            _text = "DOMINO!";
            _sound = AudioManager.Sound.OpponentWonRound;
            if (_goodGuyScored)
            {
                _sound = AudioManager.Sound.WonRound;
            }
        }

        if (_goodGuyScored)
        {
            _pointsText = "" + _score;
            SetCorrectMessage();
        }
        else
        {
            _pointsText = "" + _score;
            SetCorrectMessage();
        }
    }

    private void SetCorrectMessage()
    {
        // The player objects end up active exactly when the good guy scored, and the opponent
        // objects exactly when he did not. SetActive is called only when the current state
        // differs.
        if (EndRoundModal.PlayerScoredTextGO.activeSelf != _goodGuyScored)
            EndRoundModal.PlayerScoredTextGO.SetActive(_goodGuyScored);
        if (EndRoundModal.PlayerMessageGO.activeSelf != _goodGuyScored)
            EndRoundModal.PlayerMessageGO.SetActive(_goodGuyScored);

        if (EndRoundModal.OpponentScoredTextGO.activeSelf == _goodGuyScored)
            EndRoundModal.OpponentScoredTextGO.SetActive(!_goodGuyScored);
        if (EndRoundModal.OpponentMessageGO.activeSelf == _goodGuyScored)
            EndRoundModal.OpponentMessageGO.SetActive(!_goodGuyScored);
    }

    private void StartTween()
    {
        Vector3 curPos = GameLayout.GameOverModalHiddenPos;
        var visiblePos = GameLayout.GameOverModalVisiblePos;
        // The exit position mirrors the hidden x, so the modal leaves on the side opposite its
        // hidden position: a hidden x of -800 gives an exit x of 800. The modal's current z is
        // kept.
        var hiddenPos = new Vector3(-curPos.x, curPos.y, EndRoundModal.CachedTransform.localPosition.z);
        var effectSlideIn = new GoTweenConfig()
            .localPosition(visiblePos)
            .setEaseType(GoEaseType.CubicOut);
        var effectSlideOut = new GoTweenConfig()
            .localPosition(hiddenPos)
            .setEaseType(GoEaseType.CubicIn);
        var tweenSlideIn = new GoTween(EndRoundModal.CachedTransform, 0.4f, effectSlideIn);
        var tweenSlideOut = new GoTween(EndRoundModal.CachedTransform, 0.4f, effectSlideOut);

        _chain = new GoTweenChain();
        // The timeline is a 0.4 s slide in, a 1 s hold and a 0.4 s slide out, 1.8 s in all.
        _chain.append(tweenSlideIn).appendDelay(1).append(tweenSlideOut);
        _chain.setOnStartHandler( s =>
            {
                _chain.autoRemoveOnComplete = true;
                EndRoundModal.CachedGameObject.SetActive(true);
                AudioManager.Instance.PlaySound(_sound);
            });
        _chain.setOnCompleteHandler( c =>
            {
                // Moving back to the original hidden position sets the modal up for the next
                // slide-in.
                EndRoundModal.GoToDefaultPosition(curPos);
                EndRoundModal.CachedGameObject.SetActive(false);
                Completed = true;
            });
        _chain.play();
    }

    #endregion

    public override void Cancel ()
    {
        // The chain is null if Run has not started the tween yet; the modal is reset and hidden in
        // either case.
        if (_chain != null)
        {
            _chain.complete();
            _chain.destroy();
        }
        EndRoundModal.GoToDefaultPosition(GameLayout.GameOverModalHiddenPos);
        EndRoundModal.CachedGameObject.SetActive(false);
        Canceled = true;
    }
}

/*
 * Base for tween-driven view operations. Run waits out the optional start delay and then calls
 * Setup and Animate, which subclasses override, and keeps yielding so that the end is reported
 * through Completed. Cancel pauses and destroys whichever chain and flow a subclass has stored,
 * then marks Canceled.
 */
using System.Collections;
using UnityEngine;

public class AnimationOperation : DataDependentGameViewOperation
{
	protected GoTweenChain _chain;
    protected GoTweenFlow _flow;
	protected bool _animated;
    private float _delayBeforeStart;

    public AnimationOperation(GameData gameData, GameView gameView, bool animated, float delayBeforeStart = 0f) : base(gameData, gameView)
    {
        _animated = animated;
        _delayBeforeStart = delayBeforeStart;
    }

    public override IEnumerator Run()
    {
        // Missing game data forces the unanimated path for any subclass that reads _animated.
        if(_gameData == null)
        {
            _animated = false;
        }

        if (_delayBeforeStart > 0f)
        {
            yield return new WaitForSeconds(_delayBeforeStart);
        }

        Setup ();
		Animate ();

        while (true)
        {
            yield return null;
        }
    }

	protected virtual void Setup()
	{
	}

	protected virtual void Animate()
	{
	}

    protected virtual void DoWithoutAnimations()
    {
    }

    public override void Cancel()
    {
		if(_chain != null)
		{
            _chain.pause();
            _chain.destroy();
            _chain = null;
        }
        if (_flow != null)
        {
            _flow.pause();
            _flow.destroy();
            _flow = null;
        }
		Canceled = true;           
    }

    public override string ToString()
    {
		return string.Format("AnimationOperation\n{0}", _gameData.ToString());
    }
}

/*
 * Keeps a stack of live ViewController instances, each cloned from a prefab and parented under
 * viewParent, with the topmost one shown. Push, Back and ResetTo change the stack first. They then
 * either switch screens at once or hand the outgoing and incoming controllers to
 * TransitionToViewController, which slides both by the screen width with Go tweens. An outgoing
 * controller that is no longer on the stack is destroyed once hidden, and each destruction asks
 * UnloadUnusedAssets for a delayed, debounced Resources unload. Back, Push and ResetTo return
 * without effect while _isTransitioning is set; only animated transitions set it, and it clears
 * when the incoming slide completes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class NavigationController : BehaviourBase
{
	public NavBar NavBar;

	public Transform viewParent;

	/// <summary>
	/// The top entry is the controller on screen. Lower entries stay alive but disabled, so Back
	/// can return to them.
	/// </summary>
	private Stack<ViewController> _stack = new Stack<ViewController>();

	private bool _isTransitioning;

	public int StackCount
	{
		get
		{
			return _stack.Count;
		}
	}

	public ViewController CurrentViewController
	{
		get
		{
			if (_stack.Count > 0)
			{
				return _stack.Peek();
			}
			return null;
		}
	}

    public ViewController PreviousViewController
    {
        get
        {
            // Pops the top to peek at the one below, then pushes it straight back, so the stack is
            // unchanged afterwards. With fewer than two entries the result is null.
            if (_stack.Count > 1)
            {
                var currentViewController = _stack.Pop();
                var previousViewController = _stack.Peek();
                _stack.Push(currentViewController);               
                return previousViewController;
            }
            
            return null;
        }
    }

	public void Awake()
	{
		if (viewParent == null)
		{
			// Without an assigned parent, controllers are placed under this object.
			viewParent = this.CachedTransform;
		}
	}

	public void Back()
	{
		if (_isTransitioning == true)
		{
			return;
		}

		// Needs a controller beneath the top, and the top can veto leaving through ShouldGoBack.
		// Arguments run left to right, so Pop happens before Peek. The popped controller is
		// therefore off the stack and is destroyed after it slides out.
		if (_stack.Count > 1 && CurrentViewController.ShouldGoBack() == true)
		{
			TransitionToViewController(_stack.Pop(), _stack.Peek(), ViewController.TransitionStyle.SlideFromLeft, true);
		}
	}

	public void Back(int amount)
	{
		if (_isTransitioning == true)
		{
			return;
		}

		// At least one screen must remain. For example, with 5 screens and amount 3, the top
		// slides out, the two beneath it are destroyed at once, and 2 remain.
		if (_stack.Count > amount && CurrentViewController.ShouldGoBack() == true)
		{
			ViewController top = _stack.Pop();
			for (int i = 0; i < amount-1; i++)
			{
				ViewController old = _stack.Pop();
				// Intermediate screens are never shown, so they are destroyed directly instead of
				// animated.
				GameObject.Destroy(old.CachedGameObject);
                UnloadUnusedAssets();
			}
            TransitionToViewController(top, _stack.Peek(), ViewController.TransitionStyle.SlideFromLeft, true);
		}
	}

	public void Push(ViewController newViewControllerOnPrefab, bool animated = true)
	{
        this.Push(newViewControllerOnPrefab, animated, null);
	}

    public void Push(ViewController newViewControllerOnPrefab, bool animated, System.Action<ViewController> onStart = null)
    {
        if (_isTransitioning == true)
        {
            return;
        }

        // A controller whose runtime type matches the current one is ignored, even if it comes
        // from a different prefab.
        if (IsViewControllersSameAsCurrent(newViewControllerOnPrefab))
        {
            return;
        }

        ViewController newViewController = InstantiateViewControllerFromPrefab(newViewControllerOnPrefab);
        ViewController oldViewController = this.CurrentViewController;

        // onStart sees the new instance before it is on the stack or visible, so it can configure
        // it ahead of ViewDidAppear.
        if (onStart != null)
        {
            onStart(newViewController);
        }

        _stack.Push(newViewController);

        if (animated == true)
        {
            // The old controller stays on the stack, so the transition only disables it and keeps
            // it for Back.
            TransitionToViewController(oldViewController, newViewController, ViewController.TransitionStyle.SlideFromRight, false);
        }
        else
        {
            // Without animation the old controller is hidden at once and the new one is shown
            // immediately with ViewDidAppear(false).
            if (oldViewController != null)
            {
                oldViewController.ViewWillDisappear();
                oldViewController.Enabled = false;

                if (!_stack.Contains(oldViewController))
                {
                    GameObject.Destroy(oldViewController.CachedGameObject);
                    UnloadUnusedAssets();
                }
            }

            newViewController.Enabled = true;
            newViewController.ViewDidAppear(false);
        }
    }

	public void ResetTo(ViewController newViewControllerOnPrefab, bool animated)
	{
		// Overloads without a style default to SlideFromLeft, and every ResetTo overload ends in
		// the list form.
		this.ResetTo(newViewControllerOnPrefab, animated, ViewController.TransitionStyle.SlideFromLeft, null);
	}

	public void ResetTo(ViewController newViewControllerOnPrefab, bool animated, System.Action<ViewController> onStart)
	{
		this.ResetTo(newViewControllerOnPrefab, animated, ViewController.TransitionStyle.SlideFromLeft, onStart);
	}

    public void ResetTo(ViewController newViewControllerOnPrefab, bool animated, ViewController.TransitionStyle style)
    {
        this.ResetTo(newViewControllerOnPrefab, animated, style, null);
    }

    public void ResetTo(ViewController newViewControllerOnPrefab, bool animated, ViewController.TransitionStyle style, System.Action<ViewController> onStart)
    {
        List<ViewController> viewCtrlList = new List<ViewController>();
        viewCtrlList.Add(newViewControllerOnPrefab);
        this.ResetTo(viewCtrlList, animated, style, onStart);
    }

    public void ResetTo(List<ViewController> newViewControllerOnPrefabList, bool animated, ViewController.TransitionStyle style, System.Action<ViewController> onStart)
	{
		if (_isTransitioning == true)
		{
			return;
		}

        // A null or empty list leaves the stack untouched.
        if (newViewControllerOnPrefabList == null || newViewControllerOnPrefabList.Count == 0)
        {
            return;
        }

        // The last list entry becomes the visible top, and earlier entries sit beneath it in
        // order. So [A, B, C] shows C, with B and then A behind it.
        ViewController newTopmostController = newViewControllerOnPrefabList[newViewControllerOnPrefabList.Count - 1];
        // If the current screen already has the target type, it is kept and no transition runs;
        // only the controllers beneath it are rebuilt. With a single controller on the stack,
        // nothing changes.
        if (IsViewControllersSameAsCurrent(newTopmostController))
        {
            if (_stack.Count > 1)
            {
                this.ReplaceStackExceptTop(newViewControllerOnPrefabList);
            }

            return;
        }

		// Pop out the last view controller
		bool firstRun = (_stack.Count == 0);
        ViewController oldViewController = null;
		if (!firstRun)
		{
			// The outgoing top is popped before the rest is cleared, so it survives long enough to
			// slide out; everything below it is destroyed at once.
			oldViewController = _stack.Pop();
			this.ClearStack();
		}

        // push each view controller on stack
        for (int i = 0; i < newViewControllerOnPrefabList.Count; i++)
        {            
            ViewController newViewController = InstantiateViewControllerFromPrefab(newViewControllerOnPrefabList[i]);            
            _stack.Push(newViewController);            
        }

        // get last view controller on stack to be shown
        ViewController newTopViewController = _stack.Peek();

        // set top view controller intro
        if (onStart != null)
        {
            onStart(newTopViewController);
        }

        // animate transition or not
        if (animated == true)
        {
            // oldViewController is off the stack, so the transition destroys it after it slides
            // away. On first run it is null, and only the new controller slides in.
            TransitionToViewController(oldViewController, newTopViewController, style, false);
        }
        else
        {
            // Without animation the outgoing controller is destroyed immediately.
            if (oldViewController != null)
            {
                oldViewController.ViewWillDisappear();
                oldViewController.Enabled = false;
                GameObject.Destroy(oldViewController.CachedGameObject);
                UnloadUnusedAssets();
            }
            newTopViewController.Enabled = true;
            newTopViewController.ViewDidAppear(false);
        }
	}

	public void Clear()
	{
        ClearStack();
	}

	private bool IsViewControllersSameAsCurrent(ViewController viewController)
	{
		if (CurrentViewController == null)
		{
			return false;
		}

		// Sameness is judged by runtime type, not by instance or prefab.
		return (viewController.GetType() == CurrentViewController.GetType());
	}

	private void ClearStack()
	{
		// Every popped controller is destroyed, then a single unload is requested for the whole
		// batch.
		while (_stack.Count > 0)
		{
			ViewController old = _stack.Pop();
			GameObject.Destroy(old.CachedGameObject);
		}
		UnloadUnusedAssets();
	}

	private void ReplaceStackExceptTop(List<ViewController> viewControllerList = null)
	{
		// The live top instance is set aside and pushed back last, so the visible screen is
		// untouched while everything below it is rebuilt.
		ViewController topMost = _stack.Pop();		
		ClearStack ();
        
        // re-populate
        for (int i = 0; i < viewControllerList.Count - 1; i++)
        {
            ViewController newViewController = InstantiateViewControllerFromPrefab(viewControllerList[i]);
            _stack.Push(newViewController);     
        }

		_stack.Push(topMost);
	}

    private float _lastUnloadRequestTime = 0.0f;
	private void UnloadUnusedAssets()
	{
        // Each request stamps the time, and the callback passed to DelayedLambda with a 1.1 second
        // argument only unloads if no newer request came in the last second. A lone request at t =
        // 0 whose callback runs at 1.1 sees 1.1 > 1.0 and unloads. A second request at 0.5 resets
        // the stamp, so that callback sees 0.6 and skips.
        _lastUnloadRequestTime = Time.time;
		this.DelayedLambda(1.1f, delegate()
		{
            if ((Time.time - _lastUnloadRequestTime) > 1.0f)
            {
                Resources.UnloadUnusedAssets();
            }
            _lastUnloadRequestTime = Time.time;
		});
	}

    private ViewController InstantiateViewControllerFromPrefab(ViewController viewControllerOnPrefab)
    {        
        // The prefab's ViewController must sit on its root object, because GetComponent only
        // searches that object. localPosition is set after parenting, so the clone lands at the
        // parent's origin, one unit toward negative z.
        var newObj = (GameObject)GameObject.Instantiate(viewControllerOnPrefab.gameObject, Vector3.zero, Quaternion.identity);
        var newViewController = newObj.GetComponent<ViewController>();
        newViewController.CachedTransform.parent = viewParent;
        newViewController.CachedTransform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
        newViewController.NavigationController = this;
        return newViewController;
    }

	private void TransitionToViewController(ViewController oldViewController, ViewController newViewController, ViewController.TransitionStyle style, bool fromBackButton)
	{		
		Successometer.Instance.Hide();

		// Set here and cleared only when the incoming slide finishes; this is what blocks
		// overlapping navigation calls.
		_isTransitioning = true;
        float screenWidth = ScreenManager.instance.screenSize.x;

		if (oldViewController != null)
		{
            // The start position is saved and restored after the slide, so the controller is back
            // in place if Back shows it again.
            Vector3 originalPosition = oldViewController.CachedTransform.localPosition;
			var oldViewControllerTargetPosition = Vector3.zero;
			oldViewController.ViewWillDisappear();
			// SlideFromRight pushes the old screen left by the screen width and brings the new one
			// in from the right; SlideFromLeft mirrors this. With a width of 640 and both screens
			// at x = 0, SlideFromRight moves the old one to -640 and starts the new one at 640.
			switch (style)
			{
			case ViewController.TransitionStyle.SlideFromRight:
				oldViewControllerTargetPosition = new Vector3(oldViewController.CachedTransform.localPosition.x - screenWidth, oldViewController.CachedTransform.localPosition.y, oldViewController.CachedTransform.localPosition.z);
				break;
			case ViewController.TransitionStyle.SlideFromLeft:
				oldViewControllerTargetPosition = new Vector3(oldViewController.CachedTransform.localPosition.x + screenWidth, oldViewController.CachedTransform.localPosition.y, oldViewController.CachedTransform.localPosition.z);
				break;
			}

			Go.to(oldViewController.CachedTransform, ViewController.TransitionAnimationDuration, new GoTweenConfig().localPosition(oldViewControllerTargetPosition).setEaseType(GoEaseType.QuartOut).onComplete(t =>
			{
				oldViewController.Enabled = false;
				oldViewController.CachedTransform.localPosition = originalPosition;

				// Controllers still on the stack, as after Push, are only disabled; popped ones
				// are destroyed.
				if (!_stack.Contains(oldViewController))
                {
                    GameObject.Destroy(oldViewController.CachedGameObject);
                    UnloadUnusedAssets();
			    }
			}));
		}

        // The new controller's current position is the slide's end point, captured before it is
        // shifted off screen.
        Vector3 targetPos = newViewController.transform.localPosition;

		switch (style)
		{
		case ViewController.TransitionStyle.SlideFromRight:
			newViewController.transform.localPosition = new Vector3( 
                newViewController.transform.localPosition.x + screenWidth, 
                newViewController.transform.localPosition.y, 
                newViewController.transform.localPosition.z);
			break;
		case ViewController.TransitionStyle.SlideFromLeft:
			newViewController.transform.localPosition = new Vector3( 
                newViewController.transform.localPosition.x - screenWidth, 
                newViewController.transform.localPosition.y, 
                newViewController.transform.localPosition.z);
			break;
		}

		// Enabled before the slide so it is visible while moving in; ViewDidAppear waits until the
		// tween finishes.
		newViewController.Enabled = true;

		Go.to(newViewController.transform, ViewController.TransitionAnimationDuration, new GoTweenConfig().localPosition(targetPos).setEaseType(GoEaseType.QuartOut).onComplete(t =>
		{
			_isTransitioning = false;
			newViewController.ViewDidAppear(fromBackButton);
		}));
	}
}

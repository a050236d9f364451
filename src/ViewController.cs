using System;
using UnityEngine;

/// <summary>
/// One screen managed by NavigationController, with appear and disappear events and nav bar setup.
/// </summary>
public class ViewController : BehaviourBase
{
	public enum TransitionStyle
	{
		SlideFromRight,
		SlideFromLeft
	}
	public static float TransitionAnimationDuration = 0.4f;
	
	public event Action WillAppear;
	public event Action DidAppear;
	public event Action WillDisappear;
	public event Action DidDisappear;

	[HideInInspector]
	public NavBar.LeftButtonModeType LeftButtonMode;
	public NavBar.RightButtonModeType RightButtonMode;

	private bool _hasBeenDestroyed;
	
	public NavBar OverrideNavBar;

	[HideInInspector]
	public NavigationController NavigationController;

	/// <summary>
	/// OverrideNavBar wins over the controller's bar; null when neither exists.
	/// </summary>
	public NavBar NavBar
	{
		get
		{
			if (OverrideNavBar != null)
			{
				return OverrideNavBar;
			}
		
			if (NavigationController != null)
			{
				return NavigationController.NavBar;
			}

			return null;
		}
	}

	public bool Enabled
	{
		get
		{
			if (_hasBeenDestroyed)
			{
				return false;
			}
			else
			{
				return CachedGameObject.activeInHierarchy;
			}
		}
		// Showing runs only the will-appear step and hiding only the did-disappear step; the other
		// two steps run from NavigationController.
		set
		{
			CachedGameObject.SetActive(value);
			
			if (value)
			{
				ViewWillAppear();
			}
			else
			{
				ViewDidDisappear();
			}
		}
	}

	public void OnDestroy()
	{
		_hasBeenDestroyed = true;
	}

	public virtual void ViewWillAppear()
	{
		SetNavBarButtons();

		if (WillAppear != null)
		{
			WillAppear();
		}
	}

	public virtual void ViewDidAppear(bool fromBackButton)
	{
		if (NavBar != null)
		{
			// Nav bar buttons stay disabled from ViewWillDisappear until the next view finishes
			// appearing, so taps during a transition are blocked.
			NavBar.ButtonsEnabled = true;
		}

		if (DidAppear != null)
		{
			DidAppear();
		}
	}

	public virtual void ViewDidDisappear()
	{
		if (DidDisappear != null)
		{
			DidDisappear();
		}
	}

	public virtual void ViewWillDisappear()
	{
		if (NavBar != null)
		{
			NavBar.ButtonsEnabled = false;
		}

		if (WillDisappear != null)
		{
			WillDisappear();
		}
	}

	public virtual void SetNavBarButtons()
	{
		if (NavBar != null)
		{
			if (NavigationController != null)
			{
				// The root screen gets the burger button and deeper screens get Back; the
				// LeftButtonMode field applies only without a controller.
				if (NavigationController.StackCount == 1)
				{
					NavBar.LeftButtonMode = NavBar.LeftButtonModeType.Burger;
				}
				else
				{
					NavBar.LeftButtonMode = NavBar.LeftButtonModeType.Back;
				}
			}
			else
			{
				NavBar.LeftButtonMode = LeftButtonMode;
			}
			
			NavBar.RightButtonMode = RightButtonMode;
		}
	}
	
	public void SetLeftNavBarButtonAction(Action action)
	{
		if (NavBar != null)
		{
			NavBar.SetLeftButtonAction(action);
		}
	}

	public void SetRightNavBarButtonAction(Action action)
	{
		if (NavBar != null)
		{
			NavBar.SetRightButtonAction(action);
		}
	}
	
	/// <summary>
	/// The same action serves both the enabled and disabled right context button.
	/// </summary>
	public void SetRightContextNavBarButtonAction(Action action)
	{
		if (NavBar != null)
		{
			NavBar.SetRightContextButtonAction(action);
		}
		if (NavBar != null)
		{
			NavBar.SetRightContextButtonDisabledAction(action);
		}
	}
	
	public virtual bool ShouldGoBack()
	{
		return true;
	}
	
	public void Back()
	{
		if (NavigationController != null)
		{
			NavigationController.Back();
		}
	}

	public void Back(int amount)
	{
		if (NavigationController != null)
		{
			NavigationController.Back(amount);
		}
	}

	public void Push(ViewController newViewController)
	{
		if (NavigationController != null)
		{
			NavigationController.Push(newViewController, true);
		}
	}
	
	public void Push(ViewController newViewController, Action<ViewController> onStart)
	{
		if (NavigationController != null)
		{
			NavigationController.Push(newViewController, true, onStart);
		}
	}
	
	public void ResetTo(ViewController newViewController, bool animated)
	{
		if (NavigationController != null)
		{
			NavigationController.ResetTo(newViewController, animated);
		}
	}
	
	public void ResetTo(ViewController newViewController, bool animated, Action<ViewController> onStart)
	{
		if (NavigationController != null)
		{
			NavigationController.ResetTo(newViewController, animated, onStart);
		}
	}

	public void ResetTo(ViewController newViewController, bool animated, TransitionStyle style)
	{
		if (NavigationController != null)
		{
			NavigationController.ResetTo(newViewController, animated, style);
		}
	}
	
	public void ResetTo(ViewController newViewController, bool animated, TransitionStyle style, Action<ViewController> onStart)
	{
		if (NavigationController != null)
		{
			NavigationController.ResetTo(newViewController, animated, style, onStart);
		}
	}

	/// <summary>
	/// Gets the previous ViewController in the NavigationController stack.
	/// </summary>
	/// <returns>The previous view controller.</returns>
	public ViewController GetPreviousView()
	{
		if (NavigationController == null)
		{
			return null;
		}
		return NavigationController.PreviousViewController;
	}
}

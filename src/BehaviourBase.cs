/*
 * Base MonoBehaviour that looks up its GameObject, Transform and common components once, on first
 * read, and keeps them for later reads. It can also run a callback later through a coroutine,
 * either after a delay or at the end of the frame. Subclasses read the Cached properties instead
 * of repeating the lookups.
 */
using UnityEngine;
using System.Collections;

public class BehaviourBase : MonoBehaviour
{
	private GameObject _cachedGameObject;
    public GameObject CachedGameObject
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed object as null, so a stale
            // reference is fetched again on the next read.
            if (_cachedGameObject == null)
            {
                _cachedGameObject = this.gameObject;
            }
            return _cachedGameObject;
        }
    }

    private Transform _cachedTransform;
    public Transform CachedTransform
    {
        get
        {
            if (_cachedTransform == null)
            {
                _cachedTransform = this.transform;
            }
            return _cachedTransform;
        }
    }

    private Renderer _cachedRenderer;
    public Renderer CachedRenderer
    {
        get
        {
            if (_cachedRenderer == null)
            {
                _cachedRenderer = this.GetComponent<Renderer>();
            }
            return _cachedRenderer;
        }
    }

    private Collider2D _cachedCollider;
    public Collider2D CachedCollider
    {
        get
        {
            if (_cachedCollider == null)
            {
                _cachedCollider = this.GetComponent<Collider2D>();
            }
            return _cachedCollider;
        }
    }
    private BoxCollider2D _cachedBoxCollider;
    public BoxCollider2D CachedBoxCollider
    {
        get
        {
            // The exact type test leaves this null for any other collider shape, and the check
            // then repeats on every read.
            if (_cachedBoxCollider == null && CachedCollider != null && CachedCollider.GetType() == typeof(BoxCollider2D)) {
                _cachedBoxCollider = (BoxCollider2D) CachedCollider;
            }
            return _cachedBoxCollider;
        }
    }

    private Rigidbody _cachedRigidbody;
    public Rigidbody CachedRigidbody
    {
        get
        {
            if (_cachedRigidbody == null)
            {
                _cachedRigidbody = this.GetComponent<Rigidbody>();
            }
            return _cachedRigidbody;
        }
    }

    private Animation _cachedAnimation;
    public Animation CachedAnimation
    {
        get
        {
            if (_cachedAnimation == null)
            {
                _cachedAnimation = this.GetComponent<Animation>();
            }
            return _cachedAnimation;
        }
    }

	public void DelayedLambda(float delay, System.Action lambda)
	{
		// Coroutines cannot start on an inactive GameObject, so when the object is missing or
		// inactive the lambda is dropped and never runs.
		if (CachedGameObject == null)
		{
			return;
		}
		if (!CachedGameObject.activeInHierarchy)
		{
			return;
		}
        StartCoroutine(DelayedLambdaEnumerator(delay, lambda));
	}
	/// <summary>
	/// Waits the given seconds of scaled game time, then calls the lambda once. If the object is
	/// deactivated or destroyed first, the coroutine stops and the lambda never runs.
	/// </summary>
	public IEnumerator DelayedLambdaEnumerator(float delay, System.Action lambda)
	{
		yield return new WaitForSeconds(delay);
		lambda();
	}
	
	/// <summary>
	/// Has the same guards as DelayedLambda, but the lambda runs once rendering of the current
	/// frame has finished.
	/// </summary>
	public void WaitForEndOfFrameLambda(System.Action lambda)
	{
		if (CachedGameObject == null)
		{
			return;
		}
		if (!CachedGameObject.activeInHierarchy)
		{
			return;
		}
		StartCoroutine(WaitForEndOfFrameLambdaEnumerator(lambda));
	}
	private IEnumerator WaitForEndOfFrameLambdaEnumerator(System.Action lambda)
	{
		yield return new WaitForEndOfFrame();
		lambda();
	}

}

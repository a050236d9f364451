/*
 * Plays a splash sequence while the main scene loads. It raises AnimationFinished once three
 * conditions hold: at least three seconds have passed, the bone animation has completed, and the
 * LoadingView has reported the scene loaded. The sequence is chained through tween callbacks. The
 * background fades in, then the domino, logos and glow, then three bones slide in. A screen shake
 * follows, then fading "Loading" text with cycling dots. Start puts every element in its hidden
 * starting state before the first tween.
 */
using System;
using System.Collections;
using UnityEngine;

public class LoadingAnimation : BehaviourBase {
	public LoadingView loadingView;
	public AlphaGroup bg;
	public Transform centerBone;
	public Transform rightBone;
	public Transform leftBone;
	public Transform domino;
	public Transform logo;
	public Transform cameraTransform;
	public AlphaGroup glowAlpha;
	public Label loadingText;
	public tk2dSprite logoSprite;
	public tk2dSprite melvenexSprite;
	public AudioSource audioSource;
	public AudioClip soundClip;

	public event Action AnimationFinished;

	public float bonesAnimationDuration = 0.5f;
	public float bonesAnimationDelay = 0.3f;
	public float logosAnimationDuration = 0.5f;
	public float logosAnimationDelay = 0.3f;
	public float screenShakeDuration = 0.2f;
	public float loadingTextAnimationDuration = 0.3f;
	public float animatingLoadingDotsSpeed = 0.2f;
	public float soundDelay = 1.7f;

	private tk2dSprite _centerBoneSprite;
	private tk2dSprite _dominoSprite;
	private Vector3 _rightBoneDestination;
	private Vector3 _leftBoneDestination;

	private float _minTimeForLoadingScene = 3f;

	private bool _loadingAnimationsFinished = false;
	private bool _loadingMainSceneFinished = false;
	private bool _reachedMinTimeForLoadingScene = false;

	private bool _firstTimeAnimating = true;

	public void Awake() {
		_centerBoneSprite = centerBone.GetComponent<tk2dSprite>();
		_dominoSprite = domino.GetComponent<tk2dSprite>();
		// Bone destinations are read from the scene layout before Start moves the bones offscreen;
		// the tweens later slide them back to these positions.
		_rightBoneDestination = rightBone.localPosition;
		_leftBoneDestination = leftBone.localPosition;

		if (audioSource == null) {
			audioSource = GetComponent<AudioSource>();
		}
	}

	public void Start () {
		loadingView.FinishedLoadingScene += FinishedLoadingSceneEventHandler;
		
		// Applies the saved volume, or full volume if none is saved, before any sound plays.
		float _initialVolume = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetFloat("VolumePrefsKey", 1f);
		AudioListener.volume = _initialVolume;

		bg.Alpha = 0;

		_centerBoneSprite.alpha = 0;
		// The center bone starts eight times larger and turned 180 degrees, then tweens to scale 1
		// with no rotation.
		centerBone.localScale = new Vector3(8, 8, 1);
		centerBone.localEulerAngles = new Vector3(0, 0, 180);

		// The side bones start 400 units out on either side and keep their Y.
		rightBone.localPosition = new Vector3(400, rightBone.localPosition.y, 0);
		leftBone.localPosition = new Vector3(-400, leftBone.localPosition.y, 0);
		
		_dominoSprite.alpha = 0;
		
		logoSprite.alpha = 0;
		melvenexSprite.alpha = 0;

		loadingText.Alpha = 0;

		glowAlpha.Alpha = 0;

		FadeInBG();
	}

	public void Update() {
		// The minimum-time countdown starts on the first frame.
		if (_firstTimeAnimating) {
			StartCoroutine(StartCountdownForMinTime());
			_firstTimeAnimating = false;
		}

		if (_reachedMinTimeForLoadingScene && _loadingAnimationsFinished && _loadingMainSceneFinished) {
			if (AnimationFinished != null) {
				AnimationFinished();
			}
			// Clearing this flag makes the event fire only once.
			_loadingAnimationsFinished = false;
		}
	}
	
	IEnumerator StartCountdownForMinTime() {
		yield return new WaitForSeconds(_minTimeForLoadingScene);
		_reachedMinTimeForLoadingScene = true;
	}

	private void FinishedLoadingSceneEventHandler() {
		_loadingMainSceneFinished = true;
	}

	void FadeInBG() {
		Go.to(bg, 0.6f, new GoTweenConfig()
			.floatProp("Alpha", 1, false)
			.setDelay(logosAnimationDelay)
			.setEaseType(GoEaseType.Linear)
			.onComplete((s) => {
				AnimateDomino();
				AnimateLogo();
				AnimateGlow();
			}));
	}

	void PlaySound() {
		audioSource.PlayOneShot(soundClip);
	}

	void AnimateBones() {
		AnimateCenterBone();
		AnimateRightBone();
		AnimateLeftBone();

		// The sound is timed from when the bones start, separately from their tweens. By default
		// that is 1.7s, against a 0.3s delay plus a 0.5s tween.
		DelayedLambda(soundDelay, () => {
			PlaySound();
		});
	}

	/// <summary>
	/// Marks the animation part as done. The loading text then fades in after a delay equal to the
	/// shake length, so it appears once the camera has stopped shaking.
	/// </summary>
	void FinishedAnimationStartLoadingAnimation() {
		_loadingAnimationsFinished = true;
		AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(screenShakeDuration, () => {
			AnimateLoadingText();
		});
	}

	void AnimateCenterBone() {
		Go.to(centerBone, bonesAnimationDuration, new GoTweenConfig()
			.scale(1.0f, false)
			.localEulerAngles(Vector3.zero, false)
			.setDelay(bonesAnimationDelay)
			.setEaseType(GoEaseType.BackOut)
			.onComplete((s) => { 
				ScreenShake();
				FinishedAnimationStartLoadingAnimation();
			})
		);

		Go.to(_centerBoneSprite, bonesAnimationDuration,  new GoTweenConfig()
			.floatProp("alpha", 1, false)
			.setEaseType(GoEaseType.BackOut)
			.setDelay(bonesAnimationDelay)
		);
	}

	void AnimateRightBone() {
		Go.to(rightBone, bonesAnimationDuration, new GoTweenConfig()
			.localPosition(_rightBoneDestination, false)
			.setDelay(bonesAnimationDelay)
			.setEaseType(GoEaseType.BackOut)
		);
	}

	void AnimateLeftBone() {
		Go.to(leftBone, bonesAnimationDuration, new GoTweenConfig()
			.localPosition(_leftBoneDestination, false)
			.setDelay(bonesAnimationDelay)
			.setEaseType(GoEaseType.BackOut)
		);
	}

	void AnimateDomino() {
		Go.to(_dominoSprite, 0.6f, new GoTweenConfig()
			.floatProp("alpha", 1, false)
			.setDelay(logosAnimationDelay)
			.setEaseType(GoEaseType.Linear)
			.onComplete((s) => {
				AnimateBones();
			})
		);
	}

	void AnimateGlow() {
		Go.to(glowAlpha, 0.6f, new GoTweenConfig()
			.floatProp("Alpha", 1, false)
			.setDelay(logosAnimationDelay)
			.setEaseType(GoEaseType.Linear)
		);
	}

	void AnimateLogo() {
		Go.to(logoSprite, 0.6f, new GoTweenConfig()
			.floatProp("alpha", 1, false)
			.setDelay(logosAnimationDelay)
			.setEaseType(GoEaseType.Linear)
		);
		Go.to(melvenexSprite, 0.6f, new GoTweenConfig()
			.floatProp("alpha", 1, false)
			.setDelay(logosAnimationDelay)
			.setEaseType(GoEaseType.Linear)
		);
	}

	/// <summary>
	/// countdown runs 0, 1, 2, 3 and wraps to 0, so the text cycles from "Loading" to "Loading..."
	/// every animatingLoadingDotsSpeed seconds. The loop never ends by itself.
	/// </summary>
	IEnumerator AnimateLoadingDots() {
		int countdown = 0;
		
		while(true) {
			loadingText.text = string.Format("{0}{1}", "Loading", GetCorrectNumberOfDots(countdown));
			yield return new WaitForSeconds(animatingLoadingDotsSpeed);
			if (++countdown % 4 == 0) {
				countdown = 0;
			}
		}
	}

	string GetCorrectNumberOfDots(int quantity) {
		string dots = string.Empty;
		
		for(int i = 0; i < quantity; i++) {
			dots += ".";
		}
		return dots;
	}

	void AnimateLoadingText() {
		Go.to(loadingText, loadingTextAnimationDuration, new GoTweenConfig()
			.floatProp("Alpha", 1, false)
			.setDelay(logosAnimationDelay)
			.setEaseType(GoEaseType.Linear)
			.onComplete((c) => {
				StartCoroutine(AnimateLoadingDots());
			})
		);
	}

	/// <summary>
	/// Shakes the camera up to 6 units in X and Y, then resets its position and rotation to the
	/// origin.
	/// </summary>
	void ScreenShake() {
		Go.to(cameraTransform, screenShakeDuration, new GoTweenConfig()
			.shake(new Vector3(6, 6, 0), GoShakeType.LocalPosition)
			.onComplete((c) => {
				cameraTransform.localPosition = Vector3.zero;
				cameraTransform.localRotation = Quaternion.identity;
			})
		);
	}
}

/*
 * Loads scene build index 1 in the background while a loading animation plays, and holds back
 * activation until that animation raises AnimationFinished.
 */
using System;
using System.Collections;
using UnityEngine;

public class LoadingView : MonoBehaviour
{
    #region Public properties

    public Camera sceneCamera;
    public LoadingAnimation loadingAnimation;

    #endregion

    #region Public methods

    public event Action FinishedLoadingScene;

    public void Awake()
    {
        _viewFrame = GetComponent<ViewFrame>();
    }

    public void Start()
    {
        loadingAnimation.AnimationFinished += SwitchToScene;

        _viewFrame.Size = ScreenManager.instance.screenSize;
        StartCoroutine(LoadMain());
    }

    #endregion

    #region Private methods

    private IEnumerator LoadMain()
    {
        _async = Application.LoadLevelAsync(1);
        // With allowSceneActivation false, Unity stops progress at 0.9 until activation is
        // allowed, so the scene switch waits for SwitchToScene.
        _async.allowSceneActivation = false;

        yield return _async;
    }

    private void SwitchToScene()
    {
        _async.allowSceneActivation = true;
    }

    public void Update()
    {
        // Past 0.8 the load is done apart from activation. The event is raised on every frame from
        // then on, not just once.
        if (_async != null && _async.progress > 0.8f && FinishedLoadingScene != null)
            FinishedLoadingScene();
    }

    public void Delete()
    {
        Destroy(sceneCamera.gameObject);
        Destroy(gameObject);
    }

    #endregion

    #region Private properties

    ViewFrame _viewFrame;
    private AsyncOperation _async;

    #endregion
}

// The scenes, as the Unity player would load them: each scene index creates its root objects and
// sets the references that must be one object in two places. The blank fill gives the rest.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene(0, LoadingScene);
        Engine.RegisterScene(1, MainScene);
    }

    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var g = new GameObject(name, components);
        if (parent != null) g.transform.SetParent(parent, false);
        return g;
    }

    static Camera MakeCamera()
    {
        GameObject g = Make("Main Camera", null, typeof(Camera), typeof(ScreenManager), typeof(tk2dUICamera));
        g.tag = "MainCamera";
        g.transform.localPosition = new Vector3(0, 0, -10);
        return g.GetComponent<Camera>();
    }

    /// <summary>Scene 0: the loading screen.</summary>
    static IEnumerable<GameObject> LoadingScene()
    {
        Camera camera = MakeCamera();
        GameObject view = Make("LoadingView", null, typeof(ViewFrame), typeof(LoadingView), typeof(LoadingAnimation));
        var loading = view.GetComponent<LoadingView>();
        var animation = view.GetComponent<LoadingAnimation>();
        loading.sceneCamera = camera;
        loading.loadingAnimation = animation;
        animation.loadingView = loading;
        animation.cameraTransform = camera.transform;
        animation.centerBone = Make("centerBone", view.transform, typeof(tk2dSprite)).transform;
        animation.domino = Make("domino", view.transform, typeof(tk2dSprite)).transform;
        return new[] { camera.gameObject, view };
    }

    /// <summary>Scene 1: the main scene's root objects.</summary>
    static IEnumerable<GameObject> MainScene()
    {
        var roots = new List<GameObject>();
        Camera camera = MakeCamera();
        roots.Add(camera.gameObject);
        roots.Add(Make("tk2dUIManager", null, typeof(tk2dUIManager)));
        roots.Add(Make("AppController", null, typeof(AppController)));

        GameObject rootObject = Make("RootView", null, typeof(ViewFrame), typeof(RootView));
        var rootView = rootObject.GetComponent<RootView>();
        rootView.MainView = Make("MainView", rootObject.transform, typeof(tk2dUIItem), typeof(BoxCollider2D), typeof(MainView)).GetComponent<MainView>();
        rootView.AppNavController = Make("AppNavController", rootObject.transform, typeof(AppNavController)).GetComponent<AppNavController>();
        rootView.AppNavController.NavBar = Make("NavBar", rootView.AppNavController.transform, typeof(AppNavBar)).GetComponent<AppNavBar>();
        foreach (var field in typeof(NavBar).GetFields())
            if (field.FieldType == typeof(Button))
            {
                GameObject button = Make(field.Name, rootView.AppNavController.NavBar.transform, typeof(Button));
                button.SetActive(false);
                field.SetValue(rootView.AppNavController.NavBar, button.GetComponent<Button>());
            }
        rootView.BurgerMenuMobile = Make("BurgerMenuMobile", rootObject.transform, typeof(DraggableView), typeof(BurgerMenu)).GetComponent<BurgerMenu>();
        rootView.BurgerMenuWeb = Make("BurgerMenuWeb", rootObject.transform, typeof(DraggableView), typeof(BurgerMenu)).GetComponent<BurgerMenu>();
        rootView.GameMenuMobile = Make("GameMenuMobile", rootObject.transform, typeof(GameMenu)).GetComponent<GameMenu>();
        rootView.GameMenuWeb = Make("GameMenuWeb", rootObject.transform, typeof(GameMenu)).GetComponent<GameMenu>();
        rootView.BurgerMenuWeb.gameObject.SetActive(false);
        rootView.GameMenuWeb.gameObject.SetActive(false);
        rootView.GameViewController = Make("GameViewController", rootObject.transform, typeof(GameViewController)).GetComponent<GameViewController>();
        roots.Add(rootObject);

        GameObject gameObject = Make("GameController", null, typeof(GameController), typeof(OperationQueue));
        var game = gameObject.GetComponent<GameController>();
        game.gameViewController = rootView.GameViewController;
        game.gameMenuMobile = rootView.GameMenuMobile;
        game.gameMenuWeb = rootView.GameMenuWeb;
        game.gameView = Make("GameView", rootView.GameViewController.transform, typeof(GameView)).GetComponent<GameView>();
        game.gameView.boardFrame = Make("boardFrame", game.gameView.transform, typeof(tk2dSlicedSprite));
        game.animationQueue = gameObject.GetComponent<OperationQueue>();
        roots.Add(gameObject);

        GameObject successometer = Make("Successometer", null, typeof(Successometer));
        Make("ColliderBlocker", successometer.transform, typeof(BoxCollider2D));
        roots.Add(successometer);
        foreach (Type single in new[] { typeof(Alert), typeof(AudioManager), typeof(DynamicAtlas),
            typeof(FacebookAtlas), typeof(PushNotificationReceiptHandler), typeof(Toast), typeof(ToastTip),
            typeof(InGameNetworkActivityIndicator), typeof(BranchIOHandler), typeof(StartAppAdWrapper) })
            roots.Add(Make(single.Name, null, single));
        roots.Add(Make(AppLovinAdManager.ListenerObjectName, null, typeof(AppLovinEventListener)));

        GameObject bones = Make("BoneViews", null, typeof(BoneViews));
        for (int i = 0; i < 28; i++) Make("BoneView-" + i, bones.transform, typeof(tk2dUIItem), typeof(Draggable), typeof(BoneView));
        roots.Add(bones);
        for (int i = 1; i < 22; i++) roots.Add(Make("OpponentBone-" + i, null));
        roots.Add(Make("PlayerReveal", null));
        roots.Add(Make("OpponentReveal", null));
        return roots;
    }
}

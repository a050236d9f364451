// The scenes, as the Unity player would load them: each scene index creates its root objects and
// sets the references that must be one object in two places. The blank fill gives the rest.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each scene index maps to a builder that makes the scene's objects and returns only its root
/// objects; objects made under a parent are not listed and come along with their root.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Must run before Engine.LoadScene, since Program.Main loads index 0 right after; index 0 is
    /// the loading scene and index 1 the main scene.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene(0, LoadingScene);
        Engine.RegisterScene(1, MainScene);
    }

    /// <summary>
    /// Passing false to SetParent keeps the child's local position, rotation and scale as they are
    /// instead of keeping its world placement, so positions set afterwards are relative to the
    /// parent; with a null parent the object stays a root.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var g = new GameObject(name, components);
        if (parent != null) g.transform.SetParent(parent, false);
        return g;
    }

    /// <summary>
    /// Both scenes make their own camera; the MainCamera tag is what Camera.main looks for, and z =
    /// -10 puts it behind objects at z = 0 along its default forward axis.
    /// </summary>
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
        // One object carries the frame, the view and its animation, so the references set below
        // point at components of the same GameObject, and the view and animation each point at the
        // other.
        GameObject view = Make("LoadingView", null, typeof(ViewFrame), typeof(LoadingView), typeof(LoadingAnimation));
        var loading = view.GetComponent<LoadingView>();
        var animation = view.GetComponent<LoadingAnimation>();
        loading.sceneCamera = camera;
        loading.loadingAnimation = animation;
        animation.loadingView = loading;
        animation.cameraTransform = camera.transform;
        // The two sprites are children of the view, so only the camera and the view are returned
        // as roots.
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
        // Each reference is given the component of a child made on the spot, so the field and the
        // hierarchy name the same object; later lines reach the child through the field, as the
        // next line does.
        rootView.MainView = Make("MainView", rootObject.transform, typeof(tk2dUIItem), typeof(BoxCollider2D), typeof(MainView)).GetComponent<MainView>();
        rootView.MainView.houseVideoAdView = Make("houseVideoAdView", rootView.MainView.transform, typeof(Animator), typeof(HouseVideoAdView)).GetComponent<HouseVideoAdView>();
        rootView.AppNavController = Make("AppNavController", rootObject.transform, typeof(AppNavController)).GetComponent<AppNavController>();
        rootView.AppNavController.NavBar = Make("NavBar", rootView.AppNavController.transform, typeof(AppNavBar)).GetComponent<AppNavBar>();
        // Every public field of NavBar whose declared type is exactly Button gets an inactive
        // child named after the field, and the field is set to that child's Button.
        // FieldInfo.SetValue throws unless the target is a NavBar or derives from it. Adding a
        // Button field to NavBar adds a child here with no other change.
        foreach (var field in typeof(NavBar).GetFields())
            if (field.FieldType == typeof(Button))
            {
                GameObject button = Make(field.Name, rootView.AppNavController.NavBar.transform, typeof(Button));
                button.SetActive(false);
                field.SetValue(rootView.AppNavController.NavBar, button.GetComponent<Button>());
            }
        // The nav bar's sort toggle of the previous-opponents screen (its button's name follows the sort), hidden until that screen.
        Make("previousOpponentsToggle", rootView.AppNavController.NavBar.transform, typeof(Toggle), typeof(ButtonNameChange)).SetActive(false);
        // Mobile and web menus are both built; the two web ones are switched off just below, so
        // the mobile pair is the one active at start.
        rootView.BurgerMenuMobile = Make("BurgerMenuMobile", rootObject.transform, typeof(DraggableView), typeof(BurgerMenu)).GetComponent<BurgerMenu>();
        rootView.BurgerMenuWeb = Make("BurgerMenuWeb", rootObject.transform, typeof(DraggableView), typeof(BurgerMenu)).GetComponent<BurgerMenu>();
        rootView.GameMenuMobile = Make("GameMenuMobile", rootObject.transform, typeof(GameMenu)).GetComponent<GameMenu>();
        rootView.GameMenuWeb = Make("GameMenuWeb", rootObject.transform, typeof(GameMenu)).GetComponent<GameMenu>();
        rootView.BurgerMenuWeb.gameObject.SetActive(false);
        rootView.GameMenuWeb.gameObject.SetActive(false);
        rootView.GameViewController = Make("GameViewController", rootObject.transform, typeof(GameViewController)).GetComponent<GameViewController>();
        rootView.bannerBackground = Make("bannerBackground", rootObject.transform, typeof(ViewFrame)).GetComponent<ViewFrame>();
        rootView.houseAdsViewFrame = Make("houseAdsViewFrame", rootObject.transform, typeof(ViewFrame)).GetComponent<ViewFrame>();
        roots.Add(rootObject);

        // The controller and its operation queue share one GameObject; animationQueue is set to
        // that queue further down, before the object joins the roots.
        GameObject gameObject = Make("GameController", null, typeof(GameController), typeof(OperationQueue));
        var game = gameObject.GetComponent<GameController>();
        // The game controller gets the same GameViewController and game menus that the RootView
        // holds, so both see one object.
        game.gameViewController = rootView.GameViewController;
        game.gameMenuMobile = rootView.GameMenuMobile;
        game.gameMenuWeb = rootView.GameMenuWeb;
        game.gameView = Make("GameView", rootView.GameViewController.transform, typeof(GameView)).GetComponent<GameView>();
        game.gameView.boardFrame = Make("boardFrame", game.gameView.transform, typeof(tk2dSlicedSprite));
        // Everything below hangs under the GameView, and later lookups such as view.Find depend on
        // these exact names.
        Transform view = game.gameView.transform;
        game.gameView.RegularTextFont = new Font();
        game.gameView.BoldTextFont = new Font();
        // The names and scores at the top; the bullet marks whose turn it is.
        Transform scores = Make("scoresTrans", view).transform;
        // Positions are local to the scores object at y = 250: names at x = -60, scores at x = 40,
        // the player's row at y = 10 and the opponent's at y = -10; the bullet at x = -120, y = 0
        // sits between the rows.
        scores.localPosition = new Vector3(0, 250, 0);
        Make("PlayerNameText", scores).transform.localPosition = new Vector3(-60, 10, 0);
        Make("PlayerScoreText", scores).transform.localPosition = new Vector3(40, 10, 0);
        Make("OpponentNameText", scores).transform.localPosition = new Vector3(-60, -10, 0);
        Make("OpponentScoreText", scores).transform.localPosition = new Vector3(40, -10, 0);
        Make("BulletPoint", scores, typeof(tk2dSprite)).GetComponent<tk2dSprite>().spriteName = "bullet";
        scores.Find("BulletPoint").localPosition = new Vector3(-120, 0, 0);
        GameObject hand = Make("playerHand", view, typeof(tk2dUIItem), typeof(BoxCollider2D), typeof(PlayerHand));
        hand.transform.localPosition = new Vector3(0, -244, 0);
        // The hand's item also takes presses on its children, so a press on one of its tiles
        // registers on the hand.
        hand.GetComponent<tk2dUIItem>().registerPressFromChildren = true;
        GameObject cta = Make("ctaViewManager", view, typeof(CTAViewManager));
        cta.GetComponent<CTAViewManager>().playerHand = hand.GetComponent<PlayerHand>();
        // The next-game ad comes from its prefab, which holds its five rating stars.
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/NextGameAdView"), cta.transform).name = "nextGameAdView";
        Make("closeCollider", cta.transform, typeof(tk2dUIItem), typeof(BoxCollider2D));
        Make("revealCTAView", cta.transform, typeof(Button), typeof(RevealCTAView));
        foreach (string hidden in new[] { "nextGameCTAView", "challengeGameCTAView" }) Make(hidden, cta.transform, typeof(Button)).SetActive(false);
        var matchType = Make("matchTypeView", view, typeof(ViewFrame), typeof(MatchTypeView)).GetComponent<MatchTypeView>();
        // The blitz timers keep the match type view made just above, so that view must exist
        // first.
        Make("blitzTimersViewController", view, typeof(BlitzTimers)).GetComponent<BlitzTimers>().matchTypeView = matchType;
        Make("juiceBox", view, typeof(AlphaGroup), typeof(BoxCollider2D), typeof(JuiceBox)).SetActive(false);
        // Each modal is a hidden child of the game view with an AlphaGroup; casualGameOverModal
        // must be made here before the rematch rows look it up by name.
        foreach (string modal in new[] { "dominoModal", "lockedRoundModal", "aiGameOverModal", "casualGameOverModal", "blitzGameOverModal", "tutorialGameOverModal" })
            Make(modal, view, typeof(AlphaGroup)).SetActive(false);
        // The blitz countdown ("alice" "vs" "bob", then "GO!"): labels that fade as groups, hidden until it runs.
        GameObject countdown = Make("countdown", view, typeof(Countdown));
        foreach (string label in new[] { "playerNameDoubleLabel", "vsDoubleLabel", "opponentNameDoubleLabel" }) Make(label, countdown.transform, typeof(AlphaGroup), typeof(DoubleLabel));
        // The labels were made while the countdown was active and stay active themselves;
        // switching off the parent hides all three at once.
        countdown.SetActive(false);
        Make("blitzGoDoubleLabel", view, typeof(AlphaGroup), typeof(DoubleLabel)).SetActive(false);
        // The casual game-over modal's rematch rows: ask for a rematch, or answer the one the other player asked for.
        string[][] rematchRows = { new[] { "createRematchGameObject", "createRematchButton", "Rematch", "dontCreateRematchButton", "No Thanks" },
            new[] { "rematchedGameObject", "acceptRematchButton", "Accept Rematch", "declineRematchButton", "Decline Rematch" } };
        // Each row holds the row object's name, then pairs of button name and label text. With b =
        // 1 and b = 3 the first row gives createRematchButton labelled Rematch and
        // dontCreateRematchButton labelled No Thanks. Transform.Find, unlike GameObject.Find, also
        // reaches the inactive modal.
        foreach (string[] row in rematchRows)
        {
            Transform rowObject = Make(row[0], view.Find("casualGameOverModal"), typeof(AlphaGroup), typeof(AnimateRematchButtons)).transform;
            for (int b = 1; b < 5; b += 2) Make("Label", Make(row[b], rowObject, typeof(Button)).transform, typeof(Label)).GetComponent<Label>().text = row[b + 1];
        }
        // The first-play arrow is placed in the hand's coordinates, above a tile of the hand.
        Transform overHand = Make("overHand", view).transform;
        // Both objects are children of the game view, so copying the local position puts
        // overHand's origin on the hand's, at (0, -244, 0).
        overHand.localPosition = hand.transform.localPosition;
        Make("ArrowGO", overHand, typeof(tk2dSprite)).GetComponent<tk2dSprite>().spriteName = "arrow";
        overHand.Find("ArrowGO").gameObject.SetActive(false);
        // The inner call makes the parent under the game view and the outer one puts the text
        // object inside it.
        Make("boneyardCountText", Make("boneyardStatus", view).transform);
        Make("boardCountText", Make("boardCount", view).transform);
        Make("GlowGO", view, typeof(tk2dSprite)).GetComponent<tk2dSprite>().spriteName = "glow";
        view.Find("GlowGO").gameObject.SetActive(false);
        // The game view controller gets its own nav bar as OverrideNavBar. The same reflection
        // loop used for the app nav bar fills its Button fields, so GameNavBar must be a NavBar or
        // derive from it.
        var gameNavBar = Make("GameNavBar", rootView.GameViewController.transform, typeof(GameNavBar)).GetComponent<GameNavBar>();
        rootView.GameViewController.OverrideNavBar = gameNavBar;
        Engine.KeepNull(rootView.GameViewController, "NavigationController");
        foreach (var field in typeof(NavBar).GetFields())
            if (field.FieldType == typeof(Button))
            {
                GameObject button = Make(field.Name, gameNavBar.transform, typeof(Button));
                button.SetActive(false);
                field.SetValue(gameNavBar, button.GetComponent<Button>());
            }
        // The game's nav bar: its chat button (with the unread badge inside) and its game-menu button.
        game.gameView.navBarChatButtonGO = gameNavBar.RightChatButton.gameObject;
        game.gameView.navBarChatBadge = Make("navBarChatBadge", gameNavBar.RightChatButton.transform, typeof(NumberedBadge)).GetComponent<NumberedBadge>();
        game.gameView.gameMenuButtonGO = gameNavBar.RightBurgerButton.gameObject;
        rootView.GameViewController.RightButtonMode = NavBar.RightButtonModeType.Burger;
        // BoneParent is the content that both the zoom and the drag move; the drag stays within
        // 320 by 360 and scrolls on both axes.
        GameObject board = Make("BoardView", view, typeof(tk2dUIItem), typeof(BoxCollider2D), typeof(DraggableView), typeof(Zoomable), typeof(BoardView));
        board.transform.localPosition = new Vector3(0, 20, 0);
        GameObject boneParent = Make("BoneParent", board.transform, typeof(ViewFrame));
        board.GetComponent<Zoomable>().ContentTransform = boneParent.transform;
        var boardDrag = board.GetComponent<DraggableView>();
        boardDrag.contentView = boneParent.GetComponent<ViewFrame>();
        boardDrag.constraintSize = new Vector2(320, 360);
        boardDrag.scrollHorizontal = boardDrag.scrollVertical = true;
        game.animationQueue = gameObject.GetComponent<OperationQueue>();
        roots.Add(gameObject);

        GameObject successometer = Make("Successometer", null, typeof(Successometer));
        Make("ColliderBlocker", successometer.transform, typeof(BoxCollider2D));
        roots.Add(successometer);
        // Each type gets a root object that holds just that component and is named after the type;
        // the Alert and ToastTip roots are found by these names below.
        foreach (Type single in new[] { typeof(Alert), typeof(AudioManager), typeof(DynamicAtlas),
            typeof(FacebookAtlas), typeof(PushNotificationReceiptHandler), typeof(Toast), typeof(ToastTip),
            typeof(InGameNetworkActivityIndicator), typeof(BranchIOHandler), typeof(InviteSchemeHandler), typeof(RatePromptView), typeof(StartAppAdWrapper) })
            roots.Add(Make(single.Name, null, single));
        // The alert's one-, two- and three-button views; each button's label shows its text.
        Transform alert = roots.Find(r => r.name == "Alert").transform;
        Type[] alertViews = { typeof(AlertView), typeof(TwoButtonsAlertView), typeof(ChallengeAlertView) };
        string[] alertNames = { "_oneButtonAlert", "_twoButtonAlert", "_challengeAlert" }, buttonNames = { "_button", "_secondButton", "_muteButton" };
        // For view i the inner loop makes buttons 0 through i: _oneButtonAlert gets _button,
        // _twoButtonAlert adds _secondButton, and _challengeAlert has all three, _muteButton
        // included. Each button holds a NormalGameObject child with a Label inside.
        for (int i = 0; i < 3; i++)
        {
            Transform alertView = Make(alertNames[i], alert, alertViews[i]).transform;
            for (int b = 0; b <= i; b++)
                Make("Label", Make("NormalGameObject", Make(buttonNames[b], alertView, typeof(StandardButton)).transform).transform, typeof(Label));
        }
        Make("highlightPrefab", roots.Find(r => r.name == "ToastTip").transform, typeof(tk2dSlicedSprite));
        // The listener object is named by the same constant that AppLovinAdManager.Init passes to
        // the SDK, so the two names stay equal.
        roots.Add(Make(AppLovinAdManager.ListenerObjectName, null, typeof(AppLovinEventListener)));

        GameObject bones = Make("BoneViews", null, typeof(BoneViews));
        bones.transform.localPosition = new Vector3(320, 0, 0); // off to the right until dealt
        // One BoneView per bone of a double-six set, 28 in all, named BoneView-0 to BoneView-27
        // under BoneViews; each item is marked as a child of another UI item, and its three
        // highlights start hidden.
        for (int i = 0; i < 28; i++)
        {
            GameObject bone = Make("BoneView-" + i, bones.transform, typeof(tk2dUIItem), typeof(BoxCollider2D), typeof(Draggable), typeof(BoneView));
            bone.GetComponent<tk2dUIItem>().isChildOfAnotherUIItem = true;
            Engine.KeepNull(bone.GetComponent<Draggable>(), "TransformToDrag");
            foreach (string highlight in new[] { "topHighlight", "bottomHighlight", "doubleHighlight" }) Make(highlight, bone.transform, typeof(BoneHighlight)).SetActive(false);
        }
        roots.Add(bones);
        // Makes 21 plain roots, OpponentBone-1 through OpponentBone-21, each with only its
        // Transform.
        for (int i = 1; i < 22; i++) roots.Add(Make("OpponentBone-" + i, null));
        roots.Add(Make("PlayerReveal", null));
        roots.Add(Make("OpponentReveal", null));
        return roots;
    }
}

/*
 * Draws one domino tile from its pip values, orientation, facing and shadow mode by choosing tk2d
 * sprite names and rotating the pip, background and shadow transforms. Property setters only mark
 * the layout dirty, and Update rebuilds it at most once per frame. Update also watches the
 * transform's z angle and maps any change to the nearest orientation. A coroutine moves the bone's
 * position, depth and scale together. Highlights for one half or for a double are run through
 * BoneHighlight.
 */
using System;
using UnityEngine;
using System.Collections;

public class BoneView : BehaviourBase
{
    /// <summary>
    /// Sprite and angle in degrees for the shadow in AboveBoard mode. Layout and Update use them to
    /// offset the shadow.
    /// </summary>
    public const string AboveBoardShadowSpriteName = "shadow-hover";
    public const float AboveBoardShadowAngle = -60f;

    // Setup
    public string Key; // The unique key that identifies the bone (for example "32")
    /// <summary>
    /// TopValue and BottomValue are set only through SetPips, which also rebuilds Key from them.
    /// </summary>
    [HideInInspector]
    public int TopValue;

    [HideInInspector]
    public int BottomValue;
    [HideInInspector]

    // Used to position the Test BoneView when preparing the lists. Used to check positions within the unity editor.
    public Vector2 LayoutTestPosition; 
    [HideInInspector]

    public Orientation LayoutTestOrientation; 
    [HideInInspector]

    public Draggable Draggable;
    [HideInInspector]

    public tk2dUIItem UIItem;

    // What does this bone "look" like when laying down.
    public enum FacingMode
    {
        FaceUp,
        FaceDown
    };

    // In general the bones should have a drop shadow when lifted off the board to give it an elevated look.
    public enum ShadowMode
    {
        None,
        OnBoard,
        AboveBoard
    };

    // The Z position of various bone states.
    public struct DepthOrder
    {
        /// <summary>
        /// These are static fields, not constants, so they can be changed at run time. SelectedBone
        /// has the most negative value of the set.
        /// </summary>
        public static float BoardBone = -1f;
        public static float OpponentBone = -1f;
        public static float PlayerBone = -10.0f;
        public static float BoneyardBone = -1f;
        public static float SelectedBone = -100.0f;

        public static float ClearGame = -30.0f;
    }

    
    public static bool ColoredPips = false; // Used when determining what sprites to pick for the bones.
    
    /// <summary>
    /// Adds "C" to pip sprite names when ColoredPips is on, so 4 pips becomes "pip4C".
    /// </summary>
    public static string ColorSuffix()
    {
        if (ColoredPips)
        {
            return "C";
        }
        else
        {
            return string.Empty;
        }
    }

    public BoneView(int tv, int bv)
    {
        SetPips(tv, bv);
    }

    private FacingMode _facing;
    public FacingMode Facing
    {
        get
        {
            return _facing;
        }
        set
        {
            // An unchanged value does not mark the layout dirty. A changed value is redrawn on the
            // next Update, not immediately.
            if (_facing == value) return;

            _facing = value;
            _needsLayout = true;
        }
    }

    private ShadowMode _shadow;
    public ShadowMode Shadow
    {
        get
        {
            return _shadow;
        }
        set
        {
            if (_shadow == value) return;

            _shadow = value;
            _needsLayout = true;
        }
    }

    // Sprite name and resource stuff
    private bool _symetricalPip;
    /// <summary>
    /// Compared with the transform's z angle each Update so that rotation done elsewhere, such as
    /// by tweens, updates the orientation.
    /// </summary>
    private float _cachedRotation; // Keeps track of the rotation so that when it changes, we can update the layout
    public tk2dSprite BackgroundSprite;
    public tk2dSprite TopPipsSprite;
    public tk2dSprite BottomPipsSprite;
    public tk2dSprite ShadowSprite;
    private Transform _backgroundTransform; // Cached transforms:
    private Transform _topPipsTransform;
    private Transform _bottomPipsTransform;
    private Transform _shadowTransform;
    private GameObject _shadowGameObject;
    private bool _needsLayout;
    /// <summary>
    /// Layout resets this to 10 whenever it draws an AboveBoard shadow, so a value set earlier
    /// lasts only until the next layout.
    /// </summary>
    private float _aboveBoardShadowOffset = 10.0f;

    // Where does this bone live in relation to the current play board.
    private Orientation _orientation;
   
    public Transform topHighlight, bottomHighlight, doubleHighlight;

    public AlphaGroup AlphaGroup;

    public bool IsSendingDragEvents
    {
        get
        {
            // Draggable is found in Awake, so these pass-through properties can only be used after
            // Awake has run.
            return Draggable.SendEvents;
        }
        set
        {
            Draggable.SendEvents = value;
        }
    }

    public bool IsDraggable
    {
        get
        {
            return Draggable.ShouldDrag;
        }
        set
        {
            if (Draggable.ShouldDrag != value)
            {
                Draggable.ShouldDrag = value;
            }
        }
    }
    
    public void OnDisable()
    {
        if (topHighlight != null)
        {
            // Hides any highlight objects, so they start hidden when the bone is enabled again.
            topHighlight.gameObject.SetActive(false);
        }

        if (bottomHighlight != null)
        {
            bottomHighlight.gameObject.SetActive(false);
        }

        if (doubleHighlight != null)
        {
            doubleHighlight.gameObject.SetActive(false);
        }
    }

    public void Awake()
    {
        // All four sprite fields must be assigned in the inspector, because Awake reads their
        // transforms unconditionally.
        _backgroundTransform = BackgroundSprite.transform;
        _topPipsTransform = TopPipsSprite.transform;
        _bottomPipsTransform = BottomPipsSprite.transform;
        _shadowTransform = ShadowSprite.transform;
        _shadowGameObject = ShadowSprite.gameObject;

        Draggable = GetComponent<Draggable>();
        UIItem = GetComponent<tk2dUIItem>();

    }

    public void Start()
    {
        // Taking the starting angle here keeps the first Update from treating the initial rotation
        // as a change.
        _cachedRotation = CachedTransform.eulerAngles.z;

        // No default dragging stuff.
        IsDraggable = false;
        IsSendingDragEvents = false;

        Layout();
    }

    public void SetPips(int tv, int bv)
    {
        TopValue = tv;
        BottomValue = bv;
        // For example, top 3 and bottom 2 give "32", which BoneViews uses as the dictionary key.
        Key = "" + TopValue + BottomValue;

        // We need to reset the layout to be sure this is set wright
        Orientation = Orientation.TopUp;

        _needsLayout = true;
    }

    // Default Update loop That runs each frame
    public void Update()
    {
        // If we have a change in the rotation, we need to update remember this rotation for later comparison.
        if (_cachedRotation != CachedTransform.eulerAngles.z)
        {
            // Only the orientation is updated from the angle. The Orientation setter would snap
            // the transform to a multiple of 90 degrees.
            SetOrientationAndLayoutWithoutRotation();

            _cachedRotation = CachedTransform.eulerAngles.z;
        }

        // Update the layout if there's a change in layout/display settings
        if (_needsLayout) Layout();


        // Some special math to put the shadow above the bone if necessary.
        if (Shadow == ShadowMode.AboveBoard)
        {
            // The constant converts degrees to radians. With Rotation 0 the angle is 300 degrees,
            // which puts the shadow at about (5, -8.66) for an offset of 10. With Rotation 90 it
            // is 210 degrees, so the offset turns opposite to the bone.
            var angle = 0.0174532922222222f * (360f - Rotation + AboveBoardShadowAngle);
            var shadowOffsetVector = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
            _shadowTransform.localPosition = AboveBoardShadowOffset * shadowOffsetVector;
        }
    }

    public Rect RectForPositionOnBoard(Vector3 pos)
    {
        // Uses LayoutTestOrientation, not Orientation. With a BoneViewWidth of 50 and a vertical
        // orientation at (100, 0), the rect starts at (75, -50) and is 50 wide and 100 tall,
        // centered on the position.
        if (LayoutTestOrientation == Orientation.TopUp || LayoutTestOrientation == Orientation.TopDown)
        {
            return new Rect(pos.x - GameLayout.BoneViewWidth / 2, pos.y - GameLayout.BoneViewWidth, GameLayout.BoneViewWidth, GameLayout.BoneViewWidth * 2);
        }
        else
        {
            return new Rect(pos.x - GameLayout.BoneViewWidth, pos.y - GameLayout.BoneViewWidth / 2, GameLayout.BoneViewWidth * 2, GameLayout.BoneViewWidth);
        }
    }

    // Stuff for the orientation and rotation flags
    public Orientation Orientation
    {
        get
        {
            return _orientation;
        }
        set
        {
            _orientation = value;
            // This writes world eulerAngles, while Rotation reads and writes the local rotation.
            CachedTransform.eulerAngles = EulerAnglesForOrientation(_orientation);
            _needsLayout = true;
        }
    }

    private void SetOrientationAndLayoutWithoutRotation()
    {
        var orientation = OrientationForRotation(CachedTransform.eulerAngles.z);

        if (orientation != Orientation)
        {
            _orientation = orientation;
            _needsLayout = true;
        }
    }

    public static Orientation OrientationForRotation(float rotation)
    {
        // Expects angles in the 0 to 360 range that eulerAngles returns. 225 through 315 is
        // TopRight, 135 up to 225 is TopDown and 45 up to 135 is TopLeft. Everything else is
        // TopUp, including 315.5, 20 and any negative value. For example, 300 maps to TopRight.
        var threshold1 = 45f;
        var threshold2 = 135f;
        var threshold3 = 225f;
        var threshold4 = 315f;

        if (rotation >= threshold3 && rotation <= threshold4)
        {
            return Orientation.TopRight;
        }
        else if (rotation >= threshold2 && rotation < threshold3)
        {
            return Orientation.TopDown;
        }
        else if (rotation >= threshold1 && rotation < threshold2)
        {
            return Orientation.TopLeft;
        }
        else {
            return Orientation.TopUp;
        }
    }

    public static float RotationForOrientation(Orientation orientation)
    {
        // An enum value not listed here falls through and gives 0 degrees.
        var rotation = 0f;

        switch (orientation)
        {
            case Orientation.TopUp:
                rotation = 0.0f;
                break;
            case Orientation.TopLeft:
                rotation = 90.0f;
                break;
            case Orientation.TopDown:
                rotation = 180.0f;
                break;
            case Orientation.TopRight:
                rotation = 270.0f;
                break;
        }

        return rotation;
    }

    private static Vector3 EulerAnglesForRotation(float rotation)
    {
        return new Vector3(0.0f, 0.0f, rotation);
    }

    private static Vector3 EulerAnglesForOrientation(Orientation orientation)
    {
        var rotation = RotationForOrientation(orientation);
        return EulerAnglesForRotation(rotation);
    }

    // Animatation Layout stuff. This updatest the sprite name that show on the bone, based on the orientation (upward, leftward, downward, rightward) and facing mode (face up, face down).
    public void SetNeedsLayout()
    {
        _needsLayout = true;
    }

    private void Layout()
    {
        // The flag is cleared first, so a setter called while drawing marks the layout dirty again
        // for the next frame.
        _needsLayout = false;

        if (Facing == FacingMode.FaceDown)
        {
            // Each RotatePips call must follow its own PipSpriteName call, because PipSpriteName
            // sets _symetricalPip, which RotatePips reads.
            TopPipsSprite.SetSprite(PipSpriteName(0));
            RotatePips(_topPipsTransform);

            BottomPipsSprite.SetSprite(PipSpriteName(0));
            RotatePips(_bottomPipsTransform);
        }
        else
        {
            TopPipsSprite.SetSprite(PipSpriteName(TopValue));
            RotatePips(_topPipsTransform);

            BottomPipsSprite.SetSprite(PipSpriteName(BottomValue));
            RotatePips(_bottomPipsTransform);
        }

        BackgroundSprite.SetSprite(BackgroundSpriteName());
        RotateBackgroundOrShadow(_backgroundTransform);

        if (Shadow == ShadowMode.None)
        {
            _shadowGameObject.SetActive(false);
        }
        else {
            _shadowGameObject.SetActive(true);
            RotateBackgroundOrShadow(_shadowTransform);

            if (Shadow == ShadowMode.OnBoard)
            {
                ShadowSprite.SetSprite(ShadowSpriteName());
                _shadowTransform.localPosition = Vector3.zero;
            }
            else {
                ShadowSprite.SetSprite(AboveBoardShadowSpriteName);
                AboveBoardShadowOffset = 10;
                _shadowTransform.localPosition = new Vector3(Mathf.Cos(-1.0471976f), Mathf.Sin(-1.0471976f), 0) * AboveBoardShadowOffset; // -60f is cos/sin returns for -60 degrees 
            }
        }
    }

    public void ResetAlphaAndTint()
    {
        Alpha = 1;
        PipsColor = 1;
    }

    private void RotatePips(Transform tr)
    {
        // Starts from no rotation. TopUp stays unrotated and TopDown turns 180 degrees. For
        // TopLeft, symmetric pips turn -90 degrees and others stay unrotated. For TopRight,
        // symmetric pips turn 90 degrees and others turn 180 degrees. Asymmetric pips already use
        // "ew" sprites for both sideways orientations.
        tr.localRotation = Quaternion.Euler(Vector3.zero);

        if (Orientation == Orientation.TopLeft)
        {
            if (_symetricalPip)
            {
                tr.localRotation = Quaternion.Euler(0.0f, 0.0f, -90.0f);
            }
        }
        else if (Orientation == Orientation.TopDown)
        {
            tr.localRotation = Quaternion.Euler(0.0f, 0.0f, 180.0f);
        }
        else if (Orientation == Orientation.TopRight)
        {
            if (_symetricalPip)
            {
                tr.localRotation = Quaternion.Euler(0.0f, 0.0f, 90.0f);
            }
            else {
                tr.localRotation = Quaternion.Euler(0.0f, 0.0f, 180.0f);
            }
        }
    }

    private void RotateBackgroundOrShadow(Transform tr)
    {
        // Background and shadow sprites are picked as "NS" or "EW" by name, so only a 180-degree
        // flip is left for TopDown and TopRight.
        if (Orientation == Orientation.TopLeft || Orientation == Orientation.TopUp)
        {
            tr.localRotation = Quaternion.Euler(Vector3.zero);
        }
        else {
            tr.localRotation = Quaternion.Euler(0, 0, 180.0f);
        }
    }

    private string PipSpriteName(int pipValue)
    {
        // Values 2, 3 and 6 get the orientation suffix. For example, 3 on a TopLeft bone with
        // colored pips gives "pip3ewC". Values outside 0 to 6 fall back to "blank".
        switch (pipValue)
        {
            case 0:
                _symetricalPip = true;
                return "blank";
            case 1:
                _symetricalPip = true;
                return "pip1" + ColorSuffix();
            case 2:
                _symetricalPip = false;
                return "pip2" + OrientationSuffix() + ColorSuffix();
            case 3:
                _symetricalPip = false;
                return "pip3" + OrientationSuffix() + ColorSuffix();
            case 4:
                _symetricalPip = true;
                return "pip4" + ColorSuffix();
            case 5:
                _symetricalPip = true;
                return "pip5" + ColorSuffix();
            case 6:
                _symetricalPip = false;
                return "pip6" + OrientationSuffix() + ColorSuffix();
            default:
                _symetricalPip = true;
                return "blank";
        }
    }

    private string BackgroundSpriteName()
    {
        var faceName = string.Empty;

        if (Facing == FacingMode.FaceDown)
        {
            faceName = "Back";
        }

        // For example, a face-down TopDown bone gives "dominoBackNS" and a face-up TopLeft bone
        // gives "dominoEW".
        return "domino" + faceName + OrientationSuffix().ToUpper();
    }

    private string ShadowSpriteName()
    {
        return "shadow" + OrientationSuffix().ToUpper();
    }

    // Other random stuff
    public string OrientationSuffix()
    {
        // Sideways orientations use "ew" and all others use "ns". Background, shadow and
        // asymmetric pip names depend on this suffix.
        if (Orientation == Orientation.TopLeft || Orientation == Orientation.TopRight)
        {
            return "ew";
        }
        return "ns";
    }

    public struct PlacementInfo
    {
        public Vector2 position;
        public float depth;
        public float scale;
    };

    /// <summary>
    /// Must be run as a coroutine. For a duration of 0.5, the bone is halfway after 0.25 seconds.
    /// The final call snaps to the exact destination, because t stays below 1 inside the loop. With
    /// a zero or negative duration, the loop is skipped and the bone jumps straight to the
    /// destination.
    /// </summary>
    public IEnumerator Animate(PlacementInfo destinationPlacement, float duration)
    {
        var time = 0.0f;
        var startPlacement = CurrentPlacement();

        while (time < duration)
        {
            var t = time / duration;
            Position = Vector2.Lerp(startPlacement.position, destinationPlacement.position, t);
            Depth = Mathf.Lerp(startPlacement.depth, destinationPlacement.depth, t);
            Scale = Mathf.Lerp(startPlacement.scale, destinationPlacement.scale, t);

            time += Time.deltaTime;
            yield return null;
        }

        UpdateWithPlacement(destinationPlacement);
    }

    public PlacementInfo CurrentPlacement()
    {
        return new PlacementInfo()
        {
            position = Position,
            depth = CachedTransform.localPosition.z,
            scale = Scale
        };
    }

    public void UpdateWithPlacement(PlacementInfo placement)
    {
        Position = placement.position;
        Depth = placement.depth;
        Scale = placement.scale;
    }

    public Vector2 Position
    {
        get
        {
            return CachedTransform.localPosition.ToVector2();
        }
        set
        {
            CachedTransform.localPosition = new Vector3(value.x, value.y, CachedTransform.localPosition.z);
        }
    }

    public float Rotation
    {
        get
        {
            return CachedTransform.localRotation.eulerAngles.z;
        }
        set
        {
            // Sets only the z angle. Update then notices the change and updates the orientation on
            // the next frame.
            CachedTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, value));
        }
    }

    public float Depth
    {
        get
        {
            return CachedTransform.localPosition.z;
        }
        set
        {
            CachedTransform.localPosition = new Vector3(CachedTransform.localPosition.x, CachedTransform.localPosition.y, value);
        }
    }

    public float Scale
    {
        get
        {
            // Reads the background sprite's x scale as the scale for the whole bone.
            return BackgroundSprite.scale.x;
        }
        set
        {
            BackgroundSprite.scale = new Vector3(value, value, 1f);

            TopPipsSprite.scale = new Vector3(value, value, 1f);
            // The pip halves sit above and below the center in proportion to the scale. With a
            // value of 2, the top half is at (1, 51) and the bottom half at (1, -49).
            _topPipsTransform.localPosition = new Vector3(0.5f * value, 25.5f * value, _topPipsTransform.localPosition.z);

            BottomPipsSprite.scale = new Vector3(value, value, 1f);
            _bottomPipsTransform.localPosition = new Vector3(0.5f * value, -24.5f * value, _bottomPipsTransform.localPosition.z);

            ShadowSprite.scale = new Vector3(value, value, 1);

            // The box collider.
            var bounds = BackgroundSprite.GetBounds();

            if (CachedBoxCollider != null)
            {
                bounds.size = new Vector2(bounds.size.x, bounds.size.y);
                bounds.center = new Vector2(bounds.center.x, bounds.center.y);

                CachedBoxCollider.size = bounds.size;
                CachedBoxCollider.offset = bounds.center;
            }

            // The highlights sit 0.001 units in front of each pip half in z. All three highlight
            // transforms must be assigned, because they are used without null checks.
            topHighlight.localPosition = _topPipsTransform.localPosition + new Vector3(0, 0, -0.001f);
            topHighlight.localScale = new Vector3(value, value, 1);

            bottomHighlight.localPosition = _bottomPipsTransform.localPosition + new Vector3(0, 0, -0.001f);
            bottomHighlight.localScale = new Vector3(value, value, 1);

            doubleHighlight.localScale = new Vector3(value, value, 1);
        }
    }

    public float Alpha
    {
        get
        {
            return AlphaGroup.Alpha;
        }
        set
        {
            AlphaGroup.Alpha = value;
        }
    }

    public float PipsColor
    {
        get
        {
            return TopPipsSprite.color.r;
        }
        set
        {
            // The three-argument Color keeps alpha at 1, so only brightness changes. The getter
            // reads back the top sprite's red channel.
            var pipsColor = new Color(value, value, value);
            TopPipsSprite.color = pipsColor;
            BottomPipsSprite.color = pipsColor;
        }
    }

    public float AboveBoardShadowOffset
    {
        get
        {
            return _aboveBoardShadowOffset;
        }
        set
        {
            _aboveBoardShadowOffset = value;
        }
    }

    public void UpdateToParentPosition(Transform parent)
    {
        if (CachedTransform.parent == parent) return;

        // The current parent must not be null. For example, with an old parent x scale of 0.5 and
        // a Scale of 2, the new Scale is 1. This keeps the same visible size after the transform
        // scale is reset to one.
        var oldParentWidth = CachedTransform.parent.localScale.x;

        CachedTransform.parent = parent;
        CachedTransform.localScale = Vector3.one;

        Scale *= oldParentWidth;
    }

    public void HighlightValue(int value, bool animateDouble, Action completion)
    {
        // A double whose value matches, or a forced animateDouble, uses the double highlight.
        // Otherwise the top half is used if it matches and the bottom half in every other case,
        // even if neither value matches.
        if ((TopValue == BottomValue && value == TopValue) || animateDouble)
        {
            AnimateHighlight(doubleHighlight, completion);
        }
        else if (value == TopValue)
        {
            AnimateHighlight(topHighlight, completion);
        }
        else
        {
            AnimateHighlight(bottomHighlight, completion);
        }
    }

    public void AnimateHighlight(Transform highlight, Action completion)
    {
        // The highlight object must carry a BoneHighlight, and the bone's current scale is copied
        // to it before the animation plays.
        var boneHighlight = highlight.gameObject.GetComponent<BoneHighlight>();
        boneHighlight.Scale = Scale;
        boneHighlight.Animate(completion);
    }
}

// Stand-in for 2D Toolkit's UI input (tk2dUIItem, tk2dUIManager, tk2dUICamera): the device stand-in presses and releases items.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct tk2dUITouch
{
    public TouchPhase phase;
    public int fingerId;
    public Vector2 position;
    public Vector2 deltaPosition;
    public float deltaTime;
    public tk2dUITouch(TouchPhase phase, int fingerId, Vector2 position, Vector2 deltaPosition, float deltaTime)
    {
        this.phase = phase; this.fingerId = fingerId; this.position = position; this.deltaPosition = deltaPosition; this.deltaTime = deltaTime;
    }
}

/// <summary>A touchable item: raises OnDown when pressed, then OnUp, OnClick and OnRelease when let go over it.</summary>
public class tk2dUIItem : MonoBehaviour
{
    public event Action OnDown, OnUp, OnClick, OnRelease;
    public event Action<tk2dUIItem> OnDownUIItem, OnUpUIItem, OnClickUIItem, OnReleaseUIItem;
    public bool isChildOfAnotherUIItem;
    public bool registerPressFromChildren;
    tk2dUIItem parentUIItem;

    public tk2dUITouch Touch { get; private set; }
    public bool IsPressed { get; private set; }

    void Awake() { UpdateParent(); }

    public void UpdateParent()
    {
        parentUIItem = null;
        if (!isChildOfAnotherUIItem) return;
        for (Transform t = transform.parent; t != null; t = t.parent)
        {
            var item = t.GetComponent<tk2dUIItem>();
            if (item != null) { parentUIItem = item; return; }
        }
    }
    public void RemoveParent() { parentUIItem = null; }
    public bool InternalGetIsChildOfAnotherUIItem() { return parentUIItem != null; }

    /// <summary>The touch lands on this item (device stand-in).</summary>
    public void Press(tk2dUITouch touch)
    {
        Touch = touch;
        IsPressed = true;
        if (OnDown != null) OnDown();
        if (OnDownUIItem != null) OnDownUIItem(this);
        if (parentUIItem != null && parentUIItem.registerPressFromChildren) parentUIItem.Press(touch);
    }

    /// <summary>The held touch moves (device stand-in).</summary>
    public void UpdateTouch(tk2dUITouch touch)
    {
        Touch = touch;
        if (parentUIItem != null && parentUIItem.IsPressed) parentUIItem.UpdateTouch(touch);
    }

    /// <summary>The touch lifts; over the item it is a click (device stand-in).</summary>
    public void Release(bool over)
    {
        if (!IsPressed) return;
        IsPressed = false;
        if (over)
        {
            if (OnUp != null) OnUp();
            if (OnUpUIItem != null) OnUpUIItem(this);
            if (OnClick != null) OnClick();
            if (OnClickUIItem != null) OnClickUIItem(this);
        }
        if (OnRelease != null) OnRelease();
        if (OnReleaseUIItem != null) OnReleaseUIItem(this);
        if (parentUIItem != null) parentUIItem.Release(false);
    }
}

public class tk2dUICamera : MonoBehaviour
{
    public enum tk2dRaycastType { Physics3D, Physics2D }
    public tk2dRaycastType raycastType = tk2dRaycastType.Physics2D;
    public tk2dRaycastType RaycastType { get { return raycastType; } }
    /// <summary>
    /// This stub always returns -1, so every layer passes; in 2D Toolkit the mask is the camera's
    /// raycast layers combined with its culling mask.
    /// </summary>
    public int FilteredMask { get { return -1; } }
    public Camera HostCamera { get { return GetComponent<Camera>(); } }
    void OnEnable() { if (!tk2dUIManager.allCameras.Contains(this)) tk2dUIManager.allCameras.Add(this); }
    void OnDisable() { tk2dUIManager.allCameras.Remove(this); }
}

/// <summary>Holds the pressed item and tells listeners of every press and input update.</summary>
public class tk2dUIManager : MonoBehaviour
{
    public static readonly List<tk2dUICamera> allCameras = new List<tk2dUICamera>();
    static tk2dUIManager instance;
    public event Action OnAnyPress;
    public event Action OnInputUpdate;
    public tk2dUIItem PressedUIItem { get; private set; }

    public static tk2dUIManager Instance
    {
        get
        {
            if (instance == null) instance = FindObjectOfType<tk2dUIManager>() ?? new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
            return instance;
        }
    }
    public static tk2dUIManager Instance__NoCreate { get { return instance; } }

    void Awake() { if (instance == null) instance = this; }
    void OnDestroy() { if (instance == this) instance = null; }
    void Update() { if (OnInputUpdate != null) OnInputUpdate(); }

    /// <summary>The device stand-in's touch begins on an item (or on nothing).</summary>
    public void Pressed(tk2dUIItem item, tk2dUITouch touch)
    {
        PressedUIItem = item;
        if (OnAnyPress != null) OnAnyPress();
        if (item != null) item.Press(touch);
    }
    public void Released(tk2dUIItem item, bool over)
    {
        if (item != null) item.Release(over);
        PressedUIItem = null;
    }
}

public class tk2dUIBaseItemControl : MonoBehaviour
{
    public static void ChangeGameObjectActiveState(GameObject go, bool isActive) { go.SetActive(isActive); }
    public static void ChangeGameObjectActiveStateWithNullCheck(GameObject go, bool isActive) { if (go != null) go.SetActive(isActive); }
}

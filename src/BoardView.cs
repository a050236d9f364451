/*
 * Turns dragging of this board off while its own zoom is in progress, then turns it back on when
 * the zoom ends. Both handlers compare the notification's userInfo with this object, so zooms on
 * other objects have no effect. The listeners added in Awake are removed in OnDestroy.
 */
using UnityEngine;

public class BoardView : BehaviourBase
{
    [HideInInspector]
    public Vector2 Center;

    [HideInInspector]
    public Vector2 Anchor;

    [HideInInspector]
    public Zoomable Zoomable;

    [HideInInspector]
    public DraggableView DraggableView;

    public Transform BoneParent;

    public void Awake()
    {
        Zoomable = GetComponent<Zoomable>();
        DraggableView = GetComponent<DraggableView>();

        NotificationCenter.Instance.AddListener(ZoomStarted, NotificationType.ZoomableObjectStartedZoom);
        NotificationCenter.Instance.AddListener(ZoomStopped, NotificationType.ZoomableObjectStoppedZoom);
    }

    public void OnDestroy()
    {
        NotificationCenter.Instance.RemoveListener(ZoomStarted, NotificationType.ZoomableObjectStartedZoom);
        NotificationCenter.Instance.RemoveListener(ZoomStopped, NotificationType.ZoomableObjectStoppedZoom);
    }

    private void ZoomStarted(Notification note)
    {
        if (note.userInfo == CachedGameObject)
        {
            // DraggableView comes from GetComponent in Awake and must exist on the same object.
            DraggableView.enabled = false;
        }
    }

    private void ZoomStopped(Notification note)
    {
        if (note.userInfo == CachedGameObject)
        {
            DraggableView.enabled = true;
        }
    }
}

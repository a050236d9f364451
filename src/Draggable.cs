/*
 * While its tk2dUIItem is pressed, tracks the touch in world space and converts the screen
 * position each frame. Optionally it posts start, dragging and stop notifications that carry
 * itself, and it can move a target transform to follow the touch.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dUIItem))]
public class Draggable : BehaviourBase
{
    public Transform TransformToDrag;
    public bool SendEvents;
    public bool ShouldDrag;
    /// <summary>
    /// The world-space point of the latest touch, refreshed on press and on every frame while
    /// dragging.
    /// </summary>
    public Vector3 TouchPosition;

    private Camera _camera;
    private bool _isDragging;
    private tk2dUIItem _uiItem;

    /// <summary>
    /// Falls back to "N/A" when the object has no BoneView.
    /// </summary>
    private string Key {
        get {
            var boneView = GetComponent<BoneView>();
            if (boneView != null) {
                return boneView.Key;
            } else {
                return "N/A";
            }
        }
    }

    public void Awake()
    {
        _uiItem = GetComponent<tk2dUIItem>();
        _uiItem.OnRelease += OnRelease;
        _uiItem.OnDown += OnDown;

        // With no target set, the object drags its own transform.
        if (TransformToDrag == null) {
            TransformToDrag = transform;
        }

        // With no main camera, the first camera from Camera.allCameras is used.
        if (_camera == null) {
            _camera = Camera.main;
            if (_camera == null) {
                _camera = Camera.allCameras[0]as Camera;
            }
        }
    }

    public void OnDown()
    {
        _isDragging = true;
        TouchPosition = _camera.ScreenToWorldPoint(_uiItem.Touch.position);

        if (SendEvents) {
            NotificationCenter.Instance.PostNotification(NotificationType.DraggableObjectStartedDrag, this);
        }
    }

    public void OnRelease()
    {
        _isDragging = false;

        if (SendEvents) {
            NotificationCenter.Instance.PostNotification(NotificationType.DraggableObjectStoppedDrag, this);
        }
    }

    public void Update()
    {
        if (!_isDragging) {
            return;
        }

        TouchPosition = _camera.ScreenToWorldPoint(_uiItem.Touch.position);

        if (SendEvents) {
            NotificationCenter.Instance.PostNotification(NotificationType.DraggableObjectIsDragging, this);
        }

        if (ShouldDrag) {
            // The target's z is kept, so only x and y follow the touch and the depth order stays
            // the same.
            TouchPosition.z = TransformToDrag.position.z;
            TransformToDrag.position = TouchPosition;
        }
    }
}

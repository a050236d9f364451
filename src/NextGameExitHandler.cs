/*
 * Turns a screen-sized collider into a tap target that hides the NextGameView. The UI item and the
 * collider are taken from the object's own GameObject when they are not assigned.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class NextGameExitHandler : BehaviourBase
{

    public BoxCollider ExitCollider;
    public NextGameView NextGameView;
    public tk2dUIItem UIItem;

    public void Start()
    {
        if (UIItem == null)
        {
            UIItem = GetComponent<tk2dUIItem>();
        }
        UIItem.OnClick += OnClick;

        if (ExitCollider == null)
        {
            ExitCollider = GetComponent<BoxCollider>();
        }

        // The collider covers the whole screen in x and y and keeps its own depth. The object is
        // then moved to the world origin and given a local z of 1.
        ExitCollider.size = new Vector3(ScreenManager.instance.screenSize.x, ScreenManager.instance.screenSize.y, ExitCollider.size.z);
        CachedTransform.position = Vector3.zero;
        CachedTransform.localPosition = new Vector3(CachedTransform.localPosition.x, CachedTransform.localPosition.y, 1f);

    }
    public void OnClick()
    {
        if (enabled)
        {
            NextGameView.Hide(true, false);
        }
    }
}

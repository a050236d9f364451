/*
 * Base class for table rows: forwards button taps to CellPressed and carries the IsBeingUsed and
 * ReuseId values that TableController uses to pool and recycle cells.
 */
using UnityEngine;

public class TableCell : BehaviourBase {
	
	[HideInInspector]
	public bool IsBeingUsed;
	[HideInInspector]
	public int ReuseId;
	
	public System.Action CellPressed;
	
	private Button _button;
	
	public virtual void Awake()
	{
		_button = GetComponent<Button>();
	}
	
	public virtual void Start()
	{
		if(_button != null)
		{
			_button.IgnoreTapWhenMoving = true;
			_button.OnTap += CellTapped;
		}
	}
	
	public void CellTapped(Button button)
	{
		if(CellPressed != null)
		{
			CellPressed();
		}
	}
	
	public void ActivateCell()
	{
		if(_button != null)
		{
			_button.State = Button.StateType.Normal;
		}
	}
}

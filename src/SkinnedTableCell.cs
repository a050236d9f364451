/*
 * Base for table cells whose normal and pressed background sprites depend on the row's place in a
 * list. Setting Mode stores the value and at once calls the subclass Layout to re-skin both
 * sprites.
 */
using UnityEngine;

public abstract class SkinnedTableCell : TableCell
{
	
	public tk2dBaseSprite BGSprite;
    public tk2dBaseSprite PressedBGSprite;
	
	public enum ModeType
	{
		Top = 0, 
		Mid = 1,
		Bottom = 2,
		Single = 3
	}
	
	protected abstract void Layout();
	
	
	private ModeType		_mode;
	public ModeType Mode
	{
		get
		{
			return _mode;
		}
		set
		{
			_mode = value;
			Layout();
		}
	}

	/// <summary>
	/// For rowCount 3, rows 0, 1 and 2 give Top, Mid and Bottom; a rowCount of 1 gives Single for
	/// any row.
	/// </summary>
	public static ModeType ModeForRow(int row, int rowCount)
    {
        if (rowCount == 1)
            return ModeType.Single;

        if (row == 0)
            return ModeType.Top;
        if (row == rowCount - 1)
            return ModeType.Bottom;

        return ModeType.Mid;
    }

	public virtual void SetModeForRow(int row, int rowCount)
    {
        Mode = ModeForRow(row, rowCount);
    }
}

/*
 * Lays out a vertically scrolling table of sections, rows, headers and footers inside a
 * DraggableView, with subclasses supplying counts, heights, prefabs and configuration through the
 * virtual hooks. ReloadData runs the whole pipeline in order: decide whether to recycle cells,
 * compute every row's Y position top-down, create one GameObject per section, instantiate headers
 * and footers, mark which rows are near the viewport, activate or deactivate cells to match, and
 * size the scroll content. Cells are pooled in _cells and handed out by ReuseId. While recycling
 * is on, Update repeats the visibility pass whenever the content has scrolled farther than the
 * shortest visible row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class TableController : BehaviourBase {
	#region Public structs
	
	public struct TableIndex {
		public int Section;
		public int Row;
		
		public TableIndex(int section, int row)
		{
			this.Section = section;
			this.Row = row;
		}
	}
	
	#endregion
	
	#region Private structs
	
	/// <summary>
	/// YPosition is the row's centre in content space; Cell is null whenever no cell object is
	/// assigned to the row.
	/// </summary>
	private class CellInfo
	{
		public bool IsVisible;
		public float YPosition;
		public float Height;
		public TableCell Cell;
		
		public override string ToString ()
		{
			return YPosition.ToString();
		}
	}
	
	private class SectionInfo
	{
		public List<CellInfo> CellInfos;
		public float HeaderYPosition;
		public float FooterYPosition;

		public Section Section;
		
		public override string ToString ()
		{
			string returnString = string.Format("H:{0} F:{1} C:(",
			                                    HeaderYPosition, FooterYPosition);
			
			foreach (var subItem in CellInfos)
			{
				returnString += string.Format("{0}, ", subItem.ToString());
			}
			returnString += ") ";
			return returnString;
		}
	}
	
	/// <summary>
	/// Container GameObject parented under the scroll content, with an identity local transform;
	/// headers, footers and cells of one section are its children.
	/// </summary>
	private class Section {
		public GameObject GameObject;
		public Transform Transform;
		
		public Section(GameObject parent)
		{
			GameObject = new GameObject();
			var transform = GameObject.transform;
			transform.parent = parent.transform;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
			GameObject.name = "Table Section";
			
			this.Transform = GameObject.transform;
			this.Transform.localScale = Vector3.one;
		}
	}
	
	#endregion
	
	#region Public Properties
	
	[HideInInspector]
	public DraggableView DraggableView;
	
	private bool _shouldQueueCells;
	/// <summary>
	/// Tables with fewer rows than this in total keep every cell alive instead of recycling.
	/// </summary>
	private int _numberCellsToQueue = 30;
	
	private List<SectionInfo> _sectionInfos;
	private List<TableCell>	_cells;

	private Bounds _contentBounds;
	
	private float _lastRecalcYPosition;
	/// <summary>
	/// Scroll distance that triggers the next visibility pass; it is the shortest visible row
	/// height, or -1 when no row was visible.
	/// </summary>
	private float _recalcDistance;
	
	#endregion

	#region Virtual functions

	protected virtual int NumberOfSections()
	{
		return 0;
	}

	protected virtual Vector2 TableOffset() {
		return Vector2.zero;
	}

	protected virtual int NumberOfRowsInSection(int section)
	{
		return 0;
	}
	
	protected virtual float HeightForTableHeader()
	{
		return 0;
	}
	
	protected virtual float HeightForTableFooter()
	{
		return 0;
	}
	
	protected virtual float HeightForHeader(int section)
	{
		return 0;
	}
	
	protected virtual float HeightForFooter(int section)
	{
		return 0;
	}
	
	protected virtual float HeightForCell(TableIndex index)
	{
		return 0;
	}
	
	protected virtual GameObject Header(int section)
	{
		return null;
	}
	
	protected virtual void ConfigureHeader(GameObject header, int section)
	{
	}
	
	protected virtual GameObject Footer(int section)
	{
		return null;
	}
	
	protected virtual void ConfigureFooter(GameObject footer, int section)
	{
	}
	
	protected virtual TableCell CellPrefabForReuseId(int reuseId)
	{
		return null;
	}
	
	protected virtual int CellReuseIdForIndex(TableIndex index)
	{
		return 0;
	}
	
	/// <summary>
	/// Counts all rows across sections: three sections of 10 rows give 30, which meets the
	/// threshold and turns recycling on.
	/// </summary>
	protected virtual bool ShouldReuseCells()
	{
		//override to assign whether or not we can recycle the cells for this table view
		int numberOfCells = 0;
		
		for (int i = 0; i < NumberOfSections(); i++)
			numberOfCells += NumberOfRowsInSection(i);
		
		if (numberOfCells < _numberCellsToQueue)
			return false;
		
		return true;
	}
	
	protected virtual void ConfigureCell(TableCell cell, TableIndex index)
	{
	}
	
	#endregion

	
	#region MonoBehavior callbacks
	
	public virtual void Awake()
	{
		this.DraggableView = GetComponent<DraggableView>();
		_cells = new List<TableCell>();
	}

	public virtual void Start()
	{
		
	}
	#endregion
	
	#region Public functions
	
	public void ReloadData()
	{
		if(this.DraggableView == null || this.DraggableView.contentView == null)
			return;
		
		// Must be decided before PopulateSectionInfos, which uses it to mark rows as visible up
		// front when recycling is off.
		_shouldQueueCells = ShouldReuseCells();

		PopulateSectionInfos();
		if (_sectionInfos == null)
		{
			Clear();
			return;
		}
		CreateSections();
		ReloadSections();
		CalculateVisibleCells();
		ReloadCells();
		UpdateDraggableContentBounds();
	}

	public void Clear()
	{
		if(_cells != null && _cells.Count > 0)
		{
			DestroySections();
		}

		_contentBounds = new Bounds(Vector2.zero, Vector2.zero);

		if(DraggableView != null)
		{
			UpdateDraggableContentBounds();
		}
	}

	/// <summary>
	/// Content is never smaller than the constraint. When it is larger, it is offset by minus half
	/// the overflow from the constraint centre: a 300x400 constraint with 300x1000 content gives an
	/// offset of (0,-300) plus the centre.
	/// </summary>
	private void UpdateDraggableContentBounds()
	{
		Vector2 contentSize = Vector2.Max(this.DraggableView.constraintSize, _contentBounds.size.ToVector2());
		
		this.DraggableView.contentView.Size = contentSize;
		
		Vector2 offset;
		if (contentSize.x > this.DraggableView.constraintSize.x || contentSize.y > this.DraggableView.constraintSize.y)
		{
			offset = (contentSize - this.DraggableView.constraintSize) / -2f + this.DraggableView.constraintCenter;
		}
		else
		{
			offset = this.DraggableView.constraintCenter;
		}
		
		this.DraggableView.contentView.Offset = offset;
	}
	
	#endregion
	
	#region Section Management
	
	private void PopulateSectionInfos()
	{
		// Old section objects are destroyed, and the new SectionInfo list starts with no Section,
		// so CreateSections builds fresh containers.
		if (_sectionInfos != null)
		{
			DestroySections();
		}
		
		int numberSections = NumberOfSections();
		if (numberSections < 1)
		{
			DestroySections();
			_sectionInfos = null;
			return;
		}

		_sectionInfos = new List<SectionInfo>();

		Rect constraintRect = this.DraggableView.ConstraintRect;
		// Layout walks downward from the top of the constraint. With yMax 200, no offset and a
		// table header of 20, it starts at 180. A section header of 10 puts the header at 175, and
		// a 50-high row then gets its centre at 145, leaving currentY at 120.
		float currentY = constraintRect.yMax - TableOffset().y - HeightForTableHeader();
		
		for (int s = 0; s < numberSections; s++)
		{
			PopulateSectionInfo(s, ref currentY);
		}
		
		currentY -= HeightForTableFooter();

		Vector2 max = new Vector2(constraintRect.xMax, constraintRect.yMax);
		Vector2 min = new Vector2(constraintRect.xMin, currentY);
		// Bounds span from the constraint's top down to the end of the layout, using the
		// constraint's full width.
		_contentBounds = new Bounds(Vector2.zero, Vector2.zero);
		_contentBounds.SetMinMax(min, max);
	}
	
	private void DestroySections() {
		// The pooled cells live under the section objects destroyed here, so the pool is emptied
		// with them.
		_cells.Clear();
		if (_sectionInfos == null) {
			return;
		}
		foreach (var sectionInfo in _sectionInfos) {
			if (sectionInfo.Section != null) {
				Destroy(sectionInfo.Section.GameObject);
			}
		}
	}
	
	private void PopulateSectionInfo(int s, ref float currentY)
	{
		SectionInfo section = new SectionInfo();
		_sectionInfos.Add(section);
		
		int numberCells = NumberOfRowsInSection(s);
		section.CellInfos = new List<CellInfo>();
		
		// Sections with no rows take up no height and get no header or footer position.
		if (numberCells > 0)
		{
			currentY -= (HeightForHeader(s) / 2f);
			section.HeaderYPosition = currentY;
			currentY -= (HeightForHeader(s) / 2f);
			
			for (int r = 0; r < numberCells; r++) 
			{
				PopulateCellInfo(s, r, section, ref currentY);
			}
			
			currentY -= (HeightForFooter(s) / 2f);
			section.FooterYPosition = currentY;
			currentY -= (HeightForFooter(s) / 2f);
		}
	}
	
	private void PopulateCellInfo(int s, int r, SectionInfo sectionInfo, ref float currentY)
	{
		CellInfo cell = new CellInfo();
		sectionInfo.CellInfos.Add(cell);
		
		// Without recycling, every row is visible from the start; with it, CalculateVisibleCells
		// decides later.
		cell.IsVisible = !_shouldQueueCells;
		
		float cellHeight = HeightForCell(new TableIndex(s, r));
		currentY -= cellHeight / 2f;
		cell.YPosition = currentY;
		cell.Height = cellHeight;
		currentY -= cellHeight / 2f;
	}

	private void CreateSections()
	{
		foreach (SectionInfo info in _sectionInfos)
		{
			if (info.Section == null)
			{
				info.Section = new Section(this.DraggableView.contentView.CachedGameObject);
			}
		}
	}

	#endregion

	#region Reloading methods

	private void ReloadSections()
	{
		for (int i = 0; i < _sectionInfos.Count; i++)
		{
			ReloadSection(i);
		}
	}
	
	private void ReloadSection(int s)
	{
		SectionInfo sectionInfo = _sectionInfos[s];
		// Clears any existing headers and footers before they are instantiated again.
		DestroySectionChildren(sectionInfo.Section);
		
		ReloadSectionHeader(s, sectionInfo);
		ReloadSectionFooter(s, sectionInfo);
	}
	
	private void DestroySectionChildren(Section section)
	{
		foreach (Transform child in section.Transform)
		{
			Destroy(child.gameObject);
		}
	}
	
	private void ReloadSectionHeader(int sectionIndex, SectionInfo sectionInfo)
	{
		if (sectionInfo.CellInfos == null || sectionInfo.CellInfos.Count == 0)
		{
			return;
		}
		
		GameObject header = Header(sectionIndex);
		if (header != null)
		{
			header = (GameObject)Instantiate(header, Vector3.zero, Quaternion.identity);
			header.transform.parent = sectionInfo.Section.Transform;
			header.transform.localPosition = new Vector3(0, sectionInfo.HeaderYPosition, header.transform.localPosition.z);
			ConfigureHeader(header, sectionIndex);
		}
	}

	private void ReloadSectionFooter(int sectionIndex, SectionInfo sectionInfo)
	{
		GameObject footer = Footer(sectionIndex);
		if (footer != null)
		{
			footer = (GameObject)Instantiate(footer, Vector3.zero, Quaternion.identity);
			footer.transform.parent = sectionInfo.Section.Transform;
			footer.transform.localPosition = new Vector3(0, sectionInfo.FooterYPosition, footer.transform.localPosition.z);
			ConfigureFooter(footer, sectionIndex);
		}
	}
	
	private void ReloadCells()
	{
		for (int s = 0; s < _sectionInfos.Count; s++)
		{
			ReloadCells(s);
		}
	}
	
	private void ReloadCells(int s)
	{
		SectionInfo sectionInfo = _sectionInfos[s];
		if (sectionInfo == null || sectionInfo.CellInfos == null || sectionInfo.CellInfos.Count == 0)
		{
			return;
		}
		
		for (int r = 0; r < sectionInfo.CellInfos.Count; r++) 
		{
			CellInfo cellInfo = sectionInfo.CellInfos[r];
			ReloadCell(s, r, cellInfo, sectionInfo);
		}
	}
	
	private void ReloadCell(int s, int r, CellInfo cellInfo, SectionInfo sectionInfo)
	{
		TableIndex index = new TableIndex(s, r);
		// A row gains a cell when it becomes visible and gives its cell back to the pool when it
		// stops being visible; rows already in the right state are left alone.
		if (cellInfo.IsVisible && cellInfo.Cell == null)
		{
			ActivateCell(index, cellInfo, sectionInfo);
		}
		
		if (!cellInfo.IsVisible && cellInfo.Cell != null)
		{
			DeactivateCell(cellInfo);
		}
	}
	
	private void ActivateCell(TableIndex index, CellInfo cellInfo, SectionInfo sectionInfo)
	{
		TableCell newCell = CreateOrReuseCell(sectionInfo.Section, index);
		if (newCell == null)
			return;
		cellInfo.Cell = newCell;
		SetCellUsed(cellInfo.Cell, true);
		
		Transform tfmCell = newCell.CachedTransform;
		tfmCell.localScale = Vector3.one;
		
		// Resets the button state before ConfigureCell, so a recycled cell does not carry its
		// previous pressed or toggled look.
		newCell.ActivateCell();
		
		ConfigureCell(newCell, index);
		
		// Position is applied last, at the table's X offset and the row's precomputed centre,
		// keeping the cell's own Z.
		newCell.CachedTransform.localPosition = new Vector3(TableOffset().x,
		                                                        cellInfo.YPosition,
		                                                        newCell.CachedTransform.localPosition.z);
	}
	
	private void DeactivateCell(CellInfo cellInfo)
	{
		// The cell is deactivated but stays parented to its section, ready for
		// GetExistingUnusedCell to hand it to another row.
		SetCellUsed(cellInfo.Cell, false);
		cellInfo.Cell = null;
	}
	#endregion
	
	#region Internal functions
	
	private void SetCellUsed(TableCell cell, bool isBeingUsed)
	{
		cell.IsBeingUsed = isBeingUsed;
		cell.CachedGameObject.SetActive(isBeingUsed);
	}
	
	private TableCell CreateOrReuseCell(Section parent, TableIndex index)
	{
		TableCell newCell = GetExistingUnusedCell(index);
		
		if (newCell != null)
		{
			// A pooled cell can come from a different section, so it is moved under the requesting
			// section.
			if (newCell.CachedTransform.parent != parent.Transform)
			{
				newCell.CachedTransform.parent = parent.Transform;
			}
			newCell.CachedGameObject.SetActive(true);
		}
		else
		{
			TableCell prefab = CellPrefabForIndex(index);
			var obj = (GameObject)Instantiate(prefab.CachedGameObject, Vector3.zero, Quaternion.identity);
			obj.transform.parent = parent.Transform;
			
			newCell = obj.GetComponent<TableCell>();
			newCell.ReuseId = CellReuseIdForIndex(index);
			if (newCell != null)
			{
				_cells.Add(newCell);
			}
		}
		
		return newCell;
	}
	
	private TableCell GetExistingUnusedCell(TableIndex index)
	{
		int reuseId = CellReuseIdForIndex(index);
		foreach (var cell in _cells)
		{
			// Returns the first idle cell whose ReuseId matches, so rows with different ids never
			// share a cell.
			if(!cell.IsBeingUsed && cell.ReuseId == reuseId)
				return cell;
		}
		
		return null;
	}

	private TableCell CellPrefabForIndex(TableIndex index)
	{
		return CellPrefabForReuseId(CellReuseIdForIndex(index));
	}
	
	#endregion
	
	#region Updates
	
	public virtual void Update ()
	{
		if(_sectionInfos != null &&
		   _cells != null)
		{
			
			if(_shouldQueueCells)
			{
				// Visibility is recomputed only after the content moves farther than the shortest
				// visible row; when _recalcDistance is -1, any movement triggers it.
				if(Math.Abs(this.DraggableView.contentView.CachedTransform.localPosition.y -_lastRecalcYPosition) > _recalcDistance)
				{
					CalculateVisibleCells();
					ReloadCells();
				}
			}
			
			// Keeps the content bounds' top pinned to the constraint's top: the centre is yMax
			// minus half the content height.
			float newCenterYPosition = -((_contentBounds.max.y - _contentBounds.min.y) / 2f) + this.DraggableView.ConstraintRect.yMax;
			_contentBounds.center = new Vector2(_contentBounds.center.x, newCenterYPosition);

			UpdateDraggableContentBounds();
		}
	}

	
	private void CalculateVisibleCells()
	{
		if(!_shouldQueueCells)
			return;
		
		if(_sectionInfos == null)
			return;
		
		float newContentYPos = this.DraggableView.contentView.CachedTransform.localPosition.y;
		
		// Negative when the content moved down since the last pass.
		float scrollDistance = newContentYPos - _lastRecalcYPosition;
		
		_lastRecalcYPosition = newContentYPos;
		
		_recalcDistance = -1;
		
		Rect constraintRect = this.DraggableView.ConstraintRect;
		float min = constraintRect.yMin;
		float max = constraintRect.yMax;
		
		// The window is stretched by the scroll distance in the direction of travel: a scroll of
		// -40 raises max by 40.
		if (scrollDistance < 0)
			max -= scrollDistance;
		else
			min -= scrollDistance;
		
		foreach (var sectionInfo in _sectionInfos)
		{
			foreach (var cellInfo in sectionInfo.CellInfos)
			{
				// A row stays visible while its on-screen centre lies within two of its own
				// heights of the window. With a window from -100 to 100 and the content at 0, a
				// 50-high row centred at 280 is hidden because 280 > 200.
				bool isAbove = (cellInfo.YPosition + newContentYPos > max + cellInfo.Height * 2f);
				bool isBelow = (cellInfo.YPosition + newContentYPos < min - cellInfo.Height * 2f);
				
				if (isAbove || isBelow)
				{
					cellInfo.IsVisible = false;
				}
				else
				{
					cellInfo.IsVisible = true;
					
					if ((_recalcDistance < 0) || (cellInfo.Height < _recalcDistance))
					{
						_recalcDistance = cellInfo.Height;
					}				
				}
			}
		}
	}

	#endregion
}

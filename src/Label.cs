/*
 * Drives a DynamicText on the same object from inspector-style fields. Each Update compares text,
 * size limits, line limit, overflow mode, effect and shadow settings against cached _previous
 * copies, and re-applies only what changed. Reformatting runs through Process. Process builds a
 * DynamicTextFormatter, widens or limits its frame by overflow mode and, for ShrinkToFit, lowers
 * the font size until the text wraps inside the frame. An optional drop shadow is a hidden child
 * carrying a field-by-field copy of the DynamicText, and it is kept in step with text, font, size
 * and colour. ExecuteInEditMode makes the same checks run while a scene is being edited.
 */
using UnityEngine;

[RequireComponent(typeof(DynamicText))]
[ExecuteInEditMode]
public class Label : BehaviourBase
{
	[Multiline]
	public string text;
	/// <summary>
	/// Lower bound for ShrinkToFit: the shrink loop only tries sizes above this value.
	/// </summary>
	public int minFontSize; // shrink to fit size
	public Vector2 maxSize;
	public int maxLines = 1; // max lines to be rendered before shrinking (if overflow is set to shrink)

	public DynamicTextFormatter.Overflow overflow;
	public Effect effect;
	Effect _previousEffect; // used for real time change

	public int fontSize {
		get { return System.Convert.ToInt32(DText.size); }
		set {
			DText.size = value;
			// The shadow copy is resized with the main text so both are laid out alike.
			if (_effectDText != null) _effectDText.size = value;
		}
	}
	public DynamicTextAnchor anchor { get { return DText.anchor; } }

	public Vector3 dropShadowOffset;
	Vector3 _previousDropShadowOffset;
	public Color dropShadowColor;
	Color _previousDropShadowColor;

	[SerializeField, HideInInspector] GameObject _effectGO;
	[SerializeField, HideInInspector] DynamicText _effectDText;

	/// <summary>
	/// The shadow alpha captured in Awake. Alpha scales this value rather than the current shadow
	/// alpha, so repeated fades do not compound.
	/// </summary>
	float dropShadowMaxAlpha;

	DynamicText _dtext;
	/// <summary>
	/// Fetched on first use, so the properties work even when called before Awake has set _dtext.
	/// </summary>
	DynamicText DText { get {
		if (_dtext == null) _dtext = GetComponent<DynamicText>();
		return _dtext;
	}}

	public float Alpha { get {
		return DText.color.a;
	} set {
		Color newC = new Color(DText.color.r, DText.color.g, DText.color.b, value);
		DText.color = newC;

		// The shadow fades relative to its original alpha: with an Awake-time shadow alpha of 0.5,
		// setting Alpha to 0.4 gives a shadow alpha of 0.2. Writing _previousDropShadowColor as
		// well stops Update from treating this as an inspector change.
		Color newDS = new Color(dropShadowColor.r, dropShadowColor.g, dropShadowColor.b, dropShadowMaxAlpha * value);
		if (_effectDText != null) _effectDText.color = newDS;
		dropShadowColor = _previousDropShadowColor = newDS;
	}}
	
	public Color Color { get {
		return DText.color;
	} set {
		DText.color = value;
	}}

	public Vector2 Size { get {
		return new Vector2(DText.bounds.size.x, DText.bounds.size.y);
	}}

	public Vector3 Center { get {
		return DText.bounds.center;
	}}

	public UnityEngine.Font Font {get {
		return DText.font;
	} set {
		DText.font = value;
		if (_effectDText != null) _effectDText.font = value;
	}}
	
	string _previousText; // to check changes in realtime
	Vector2 _previousMaxSize;
	int _previousMaxLines;
	int _startFontSize;
	DynamicTextFormatter.Overflow _previousOverflow;

	public enum Effect
	{
		None, DropShadow
	}

	/// <summary>
	/// Measures how text would print without showing it. Process may shrink fontSize as a side
	/// effect, so the live size is saved first and put back before returning.
	/// </summary>
	public Vector2 PredictSize(string text)
	{
		int _liveFontSize = fontSize;
		string _t = Process(text);
		DynamicTextFormatter formatter = new DynamicTextFormatter(this, DText);
		Vector2 size = formatter.CalculatePrintedSize(_t);
		if (fontSize != _liveFontSize) fontSize = _liveFontSize;
		return size;
	}

	public void Awake()
	{
		_dtext = GetComponent<DynamicText>();
		dropShadowMaxAlpha = dropShadowColor.a;
	}

	public void Start()
	{
		DText.pixelSnapTransformPos = false;

		if (DText.cam == null) DText.cam = Camera.main;

		// Formats the initial text once, so the label is correct before the first Update.
		UpdateText();
	}

	public void OnDestroy()
	{
		// Meshes referenced through sharedMesh are not released when their object is destroyed, so
		// both are destroyed here.
		if (_dtext != null) Destroy(_dtext.GetComponent<MeshFilter>().sharedMesh);
		if (_effectDText != null) Destroy(_effectDText.GetComponent<MeshFilter>().sharedMesh);
	}

	public void Update()
	{
		if (DText.GetText() != text) UpdateText();
		// Reformats only when a field that feeds Process differs from the copy UpdateText stored.
		if (_previousText != text || _previousMaxSize != maxSize || _previousMaxLines != maxLines || _previousOverflow != overflow) UpdateText();
		if (_previousEffect != effect) CreateEffect();

		if (_previousDropShadowOffset != dropShadowOffset ||
			_previousDropShadowColor != dropShadowColor) DrawDropShadow();
	}
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;

		float h = fontSize;
		// Box height below the first line. It is maxSize.y when set; otherwise it is maxLines
		// lines minus one font size, e.g. fontSize 20, lineSpacing 1.2 and maxLines 2 give 20 *
		// 1.2 * 2 - 20 = 28.
		float max = (maxSize.y > 0 ? maxSize.y : fontSize * DText.lineSpacing * maxLines - fontSize);

		// wire frame
		Vector3 v11 = _dtext.transform.position;
		// The top edge sits one font size above the transform and the bottom edge sits max below
		// it; the box is maxSize.x wide.
		Vector3 v12 = new Vector3(v11.x, v11.y + h, v11.z);
		Vector3 v13 = new Vector3(v12.x + maxSize.x, v12.y, v12.z);
		Vector3 v21 = new Vector3(v12.x, v11.y - max, v12.z);
		Vector3 v23 = new Vector3(v13.x, v21.y, v12.z);

		Gizmos.DrawLine(v12, v13);
		Gizmos.DrawLine(v13, v23);
		Gizmos.DrawLine(v23, v21);
		Gizmos.DrawLine(v21, v12);
	}

	void UpdateText()
	{
		// The compared values are stored before formatting, so a change is applied once.
		_previousText = text;
		_previousMaxSize = maxSize;
		_previousOverflow = overflow;
		_previousMaxLines = maxLines;
		
		string t = Process(text);
		
		DText.SetText(t);
		// The shadow receives the same processed string, so its line breaks match the main text.
		if (_effectDText != null) _effectDText.SetText(t);
	}

	string Process(string text)
	{
		// font revert to original size for shrink
		if (_startFontSize > 0) fontSize = _startFontSize;

		string res; 
		
		DynamicTextFormatter formatter = new DynamicTextFormatter(this, DText);
		if (overflow == DynamicTextFormatter.Overflow.FreeWidth || maxSize.x <= 0) formatter.rectWidth = 1000000; // a million pixels per text frame to not limit the text

		// unlimited lines if wrapping (no max lines limit can be set)
		if (overflow == DynamicTextFormatter.Overflow.FreeWidth || 
			overflow == DynamicTextFormatter.Overflow.Wrap || 
			maxSize.y <= 0)
		{
			formatter.maxLines = 1000000;
			formatter.rectHeight = 1000000; // a million pixels per text frame to not limit the text
		}

		// For Truncate and ShrinkToFit this replaces any unlimited height set above, even when
		// maxSize.y is 0 or less. With fontSize 20, lineSpacing 1.2 and maxLines 2 the frame is 20
		// * 1.2 * 2 + 20 = 68 tall.
		if (overflow == DynamicTextFormatter.Overflow.Truncate || 
			overflow == DynamicTextFormatter.Overflow.ShrinkToFit)
		{
			// set height of text frame limited by lines count, font size and line height
			formatter.rectHeight = System.Convert.ToInt32(fontSize * DText.lineSpacing * maxLines + fontSize);
		}

		// The return value is taken as whether the text fit the frame; the wrapped output arrives
		// in res.
		bool done = formatter.WrapText(text, out res);

		if (overflow == DynamicTextFormatter.Overflow.ShrinkToFit)
		{
			// The size before the first shrink is remembered, so each later Process call starts
			// again from it and the text can grow back when it gets shorter.
			if (_startFontSize == 0) _startFontSize = fontSize;

			int s;
			// Tries each size from the current one downward while it is above minFontSize,
			// stopping at the first that fits. If minFontSize is at or above fontSize, the loop
			// does not run and the size stays.
			for(s = fontSize; s > minFontSize; s--)
			{
				formatter.fontSize = s;
				done = formatter.WrapText(text, out res);
				if (done) break;
			}

			// The loop only changed the formatter's size. The chosen size is written back here,
			// and the fontSize setter passes it on to the shadow.
			if (fontSize != s) fontSize = s;
		}

		return res;
	}

	void CreateEffect()
	{
		// Recorded first, so Update does not call this again on the next frame.
		_previousEffect = effect;
		if (effect == Effect.DropShadow)
		{
			// When no shadow is referenced but the label has children, the first child is adopted
			// if it carries a DynamicText. Otherwise it is only logged, and a new shadow object is
			// created below.
			if (transform.childCount > 0 && _effectGO == null)
			{
				GameObject g = transform.GetChild(0).gameObject;
				DynamicText t = g.GetComponent<DynamicText>();
				if (t == null)
				{
					Debug.Log("NOT A DROPSHADOW: " + g.name);
				}
				else
				{
					_effectGO = g;
					_effectDText = t;
				}
			}

			// creates a clone of dtext with text color for drop shadow
			if (_effectGO == null)
			{
				_effectGO = new GameObject();
				// Hidden from the hierarchy window, and parented so it moves with the label.
				_effectGO.hideFlags = HideFlags.HideInHierarchy;
				_effectGO.transform.parent = this.transform;
				_effectGO.name = "dropshadow";
				
				_effectDText = CopyComponent(DText, _effectGO);
				// Places the copy at the shadow offset and recolours it in the shadow colour.
				DrawDropShadow();
			}
		}
		else
		{
			if (_effectDText != null)
			{
				_effectDText = null;
			}
			
			if (_effectGO != null)
			{
				// DestroyImmediate is used because Destroy is not allowed in edit mode, where this
				// component also runs.
				DestroyImmediate(_effectGO);
				_effectGO = null;
			}
		}
	}

	void DrawDropShadow()
	{
		// Does nothing until CreateEffect has made or adopted a shadow.
		if (_effectGO == null) return;
		if (_effectDText == null) return;

		// The extra 1 on z places the shadow one unit further along local z than the label, on top
		// of the configured offset.
		_effectGO.transform.localPosition = new Vector3(dropShadowOffset.x, dropShadowOffset.y, 1 + dropShadowOffset.z);
		_previousDropShadowOffset = dropShadowOffset;
		_effectDText.color = dropShadowColor;
		_previousDropShadowColor = dropShadowColor;
	}

	/// <summary>
	/// Adds a component of the original's type to the destination object and copies its public fields.
	/// </summary>
	T CopyComponent<T>(T original, GameObject destination) where T : Component
	{
		System.Type type = original.GetType();
		var dst = destination.AddComponent(type) as Component;
		// Type.GetFields without binding flags returns only public fields, so private and
		// serialized-private state is not copied.
		var fields = type.GetFields();
		foreach (var field in fields)
		{
			field.SetValue(dst, field.GetValue(original));
		}
		return dst as T;
	}
}

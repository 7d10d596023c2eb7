/*
 * Lays out a tree of rectangles built from nested GSLayoutV2 components by docking each child to
 * an edge of its parent's remaining space. layoutChilds first seeds every layout in the subtree
 * with its per-device editor size, or a measured text or layout size. _layoutChilds then packs
 * children depth-first, letting an oversized child grow its parent once. Finally _apply pushes
 * each computed cwidth and cheight into the attached sprites, touch boxes and text, and notifies
 * listeners. For right-to-left layouts, left and right anchors are swapped and horizontal anchor
 * points are mirrored.
 */
using System;
using System.Linq;
using UnityEngine;

public class GSLayoutV2 : MonoBehaviour {	
		[Serializable]
	public enum DeviceValueType {
		unknown = 0,
		PhonePortrait,
		PhoneLandscape,
		PadPortrait,
		PadLandscape,
		PadPro129Portrait,
		PadPro129Landscape,
		PadPro105Portrait,
		PadPro105Landscape
	};
	
	/// <summary>
	/// Per-device setting: extendedValuesTypes[i] names the device kind for extendedValues[i], the
	/// two arrays are paired by index, and only their common length is read.
	/// </summary>
	[Serializable]
	public class DeviceValue<T> {
		[SerializeField]
		public T[] extendedValues;
		[SerializeField]
		public DeviceValueType[] extendedValuesTypes;
		[SerializeField]
		public T defaultValue = default(T);
		
		public DeviceValue() {
		}
		
		/// <summary>
		/// Copies element by element into this instance's arrays, sized via GSUtils.arrayResize;
		/// the overrides are copied only when both source arrays exist, otherwise only defaultValue
		/// carries over.
		/// </summary>
		public DeviceValue (DeviceValue<T> src)
		{
			defaultValue = src.defaultValue;
			if (src.extendedValues != null && src.extendedValuesTypes != null)
			{
				GSUtils.arrayResize(ref extendedValues, src.extendedValues.Length);
				for (int i = 0; i < src.extendedValues.Length; i++)
				{
					extendedValues[i] = src.extendedValues[i];						
				}
				GSUtils.arrayResize(ref extendedValuesTypes, src.extendedValuesTypes.Length);
				for (int i = 0; i < src.extendedValuesTypes.Length; i++)
				{
					extendedValuesTypes[i] = src.extendedValuesTypes[i];
				}
			}
		}
		
		/// <summary>
		/// Returns the first override whose type equals GSUtils.deviceValueType(), e.g. types
		/// [PadPortrait, PhonePortrait] with device type PhonePortrait return extendedValues[1]; no
		/// match, or a missing array, yields defaultValue.
		/// </summary>
		public T getActual()
		{
			DeviceValueType devicetype = GSUtils.deviceValueType();
			if (extendedValues != null && extendedValuesTypes != null)
			{
				for (int i = 0; i < extendedValuesTypes.Length && i < extendedValues.Length; i++)
				{
					if (extendedValuesTypes[i] == devicetype)
					{
						return extendedValues[i];
					}
				}
			}						
			return defaultValue;									
		}
	}

	[Serializable]
	public class DeviceValueFloat : DeviceValue<float>
	{
		public DeviceValueFloat() : base() {			
		}
		
		public DeviceValueFloat (DeviceValueFloat src) : base (src)
		{
		}
		
		public DeviceValueFloat (DeviceValue<float> src) : base (src)
		{
		}
	}

	[Serializable]
	public class DeviceValueBool : DeviceValue<bool>
	{
		public DeviceValueBool() : base() {			
		}
		
		public DeviceValueBool (DeviceValueBool src) : base (src)
		{
		}
		
		public DeviceValueBool (DeviceValue<bool> src) : base (src)
		{
		}
	}

	[Serializable]
	public class DeviceValueVector2 : DeviceValue<Vector2>
	{
		public DeviceValueVector2() : base() {
		}
		
		public DeviceValueVector2 (DeviceValueVector2 src) : base (src)
		{
		}
		
		public DeviceValueVector2 (DeviceValue<Vector2> src) : base (src)
		{
		}
	}

	[Serializable]
	public class DeviceValue_enAnchor : DeviceValue<enAnchor>
	{
		public DeviceValue_enAnchor() : base() {
		}
		
		public DeviceValue_enAnchor (DeviceValue_enAnchor src) : base (src)
		{
		}
		
		public DeviceValue_enAnchor (DeviceValue<enAnchor> src) : base (src)
		{
		}
	}
		
	public enum enAnchor : int
	{
		except = -1,
		top = 0,
		left = 1,
		right = 2,
		bottom = 3,
		fill = 4,
		center = 5,
		fillOver = 6
	}
	
	//editor
	[SerializeField]	
	public DeviceValueFloat		dWidth = new DeviceValueFloat()
	{
		defaultValue = 0.0f
	};
	[SerializeField]	
	public DeviceValueFloat		dHeight = new DeviceValueFloat()
	{
		defaultValue = 0.0f
	};
	[SerializeField]	
	public DeviceValueBool 	dRetinaWidth = new DeviceValueBool()
	{
		defaultValue = false
	};
	[SerializeField]	
	public DeviceValueBool 	dRetinaHeight = new DeviceValueBool()
	{
		defaultValue = false
	};
	
	/// <summary>
	/// When set, a docked child consumes its height (top/bottom) or width (left/right) from the
	/// parent's free space, and an oversized child can make the parent grow; fill children can
	/// force growth either way.
	/// </summary>
	[SerializeField]	
	public bool changeRect = true;
	
	/// <summary>
	/// Pins this layout to its editor dWidth and dHeight after its children are packed, so overflow
	/// from children never enlarges it.
	/// </summary>
	[SerializeField]	
	public bool isStrongSize = false;
	
	[SerializeField]	
	public DeviceValue_enAnchor		dAnchor = new DeviceValue_enAnchor()
	{
		defaultValue = enAnchor.top
	};
	
	[SerializeField]	
	public DeviceValueVector2		dAnchorPoint = new DeviceValueVector2()
	{
		defaultValue = new Vector2 (0.5f, 0.5f)
	};
		
	/// <summary>
	/// An isBreak layout is neither seeded nor packed by its parent; the parent calls its
	/// parameterless layoutChilds instead.
	/// </summary>
	[SerializeField]
	public bool isBreak;
	
	[SerializeField]	
	public bool isRatio;
	
	[SerializeField]	
	public float cwRatio = 1.0f;

	/// <summary>
	/// The child is still sized, but its localPosition is left untouched.
	/// </summary>
	[SerializeField]	
	public bool isSkipPosition;
	
	[SerializeField]	
	public GSTouchPerformer touchPerformer;
		
	[SerializeField]	
	public GSColorMesh colorMesh;	
	
	[SerializeField]	
	public tk2dBaseSprite spriteScale;
	
	[SerializeField]	
	public tk2dSlicedSprite spriteSliced;
	
	[SerializeField]	
	public tk2dBaseSprite rtlSprite;
	
	[SerializeField]	
	public float rtlSpriteScale = 1.0f;
	
	[SerializeField]	
	public bool rtlSpriteScaleX = true;
	
	[SerializeField]	
	public GSSprite gsSprite;
	
	[SerializeField]	
	public GSUIText tTextLimit;
	
	[SerializeField]	
	public MonoBehaviour[] handlers;
	
	[SerializeField]	
	public GSUIText backText;
	
	[SerializeField]	
	public GSLayoutV2 backLayout;
	
	[SerializeField]	
	public bool backTextWidth;
	
	[SerializeField]	
	public bool backTextHeight;
	
	[NonSerialized]
	public bool editorExtraOpened = false;
	
	/// <summary>
	/// Margins around the space a child is given: the child's size includes them, and its position
	/// is shifted back by extraLeft and extraBottom.
	/// </summary>
	[SerializeField]
	public float extraLeft;
	
	[SerializeField]
	public float extraRight;
	
	[SerializeField]
	public float extraTop;

	[SerializeField]
	public float extraBottom;

	//real
	[NonSerialized]
	public float cwidth;
	
	[NonSerialized]
	public float cheight;

	/// <summary>
	/// The largest overflow any child needs beyond the space this layout offered; _layoutChilds
	/// adds it to its own size and repacks.
	/// </summary>
	float _dwidth = 0.0f;
	float _dheight = 0.0f;
	[NonSerialized]
	public IHandler handler;
	
	public interface IHandler
	{
		void layoutUpdated (GSLayoutV2 layout);
	}
	
	public event Action<GSLayoutV2> LayoutUpdatedEventHandler;
		
	float _retinaSize()
	{
		return GameUtils.isRetinaQuality ? 0.01f : 0.02f;
	}
	
	/// <summary>
	/// Mirrors a horizontal anchor fraction for right-to-left, e.g. 0.2 becomes 0.8, while 0.5 is
	/// unchanged.
	/// </summary>
	float rlanchor (float anchor_x)
	{
		return (GSUtils.rightToLeft ? 1 - (anchor_x) : anchor_x);
	}
	
	/// <summary>
	/// w and h become this layout's own size, and every other non-break layout in the subtree is
	/// seeded from its editor values. The three passes must run in this order, because _apply reads
	/// the sizes that packing leaves behind.
	/// </summary>
	public void layoutChilds (float w, float h)
	{
		//set desired size
		GSUtils.enumChilds(transform, delegate(Transform child) {
			GSLayoutV2 lc = child.GetComponent<GSLayoutV2>();
			if (lc != null)
			{
				// A nested isBreak layout returns false here and is laid out by its own
				// layoutChilds call, made from _layoutChilds.
				if (lc != this && lc.isBreak)
				{
					return false;
				}
				
				//set initial width/height from editor variables
				lc.cwidth = ((lc == this ? w : lc.dWidth.getActual ()) + (lc.dRetinaWidth.getActual () ? 1 : 0) * _retinaSize ());
				lc.cheight = ((lc == this ? h : lc.dHeight.getActual ()) + (lc.dRetinaHeight.getActual () ? 1 : 0) * _retinaSize ());
				
				// A measured text size replaces the editor size on the flagged axes; the same
				// flags then copy a backLayout's current size, which wins when both are set.
				if (lc.backText != null)
				{
					if (lc.backTextWidth)
					{
						lc.cwidth = lc.backText.textSize.x;
					}
					
					if (lc.backTextHeight)
					{
						lc.cheight = lc.backText.textSize.y;
					}
				}
				
				if (lc.backLayout != null)
				{
					if (lc.backTextWidth)
					{
						lc.cwidth = lc.backLayout.cwidth;
					}
					
					if (lc.backTextHeight)
					{
						lc.cheight = lc.backLayout.cheight;
					}
				}

				// Clears overflow left from an earlier run, so growth starts from zero.
				lc._dwidth = 0;
				lc._dheight = 0;

				return true;
			}
			return false;
		});
		
		_layoutChilds (true);
		
		//apply actions
		GSUtils.enumChilds(transform, delegate(Transform child) {
			GSLayoutV2 lc = child.GetComponent<GSLayoutV2>();
			if (lc != null)
			{
				if (lc != this && lc.isBreak)
				{
					return false;
				}
				
				lc._apply ();
				return true;
			}
			return false;
		});			
	}
	
	/// <summary>
	/// Uses this layout's own editor size plus retina padding; _layoutChilds calls this for isBreak
	/// children.
	/// </summary>
	public void layoutChilds ()
	{
		layoutChilds (dWidth.getActual () + (dRetinaWidth.getActual () ? 1 : 0) * _retinaSize (), dHeight.getActual () + (dRetinaHeight.getActual () ? 1 : 0) * _retinaSize ());
	}
	
	/// <summary>
	/// Fits lc into an offered x by y area on the axes flagged by isx and isy. If lc may change its
	/// rect and is already larger than the offer plus its extras plus the overflow recorded so far,
	/// the excess goes into this layout's _dwidth or _dheight instead of shrinking lc. Otherwise a
	/// flagged axis is set to exactly the offer plus extras. Example: an offer of x 4 with no
	/// extras and lc.cwidth 5 gives _dwidth 1. Because the test includes the current _dwidth, it
	/// only rises, up to the largest overflow.
	/// </summary>
	bool _updateChild (GSLayoutV2 lc, bool isx, float x, bool isy, float y)
	{
		bool extended = false;
		
		bool rectanim = (lc.changeRect || lc.dAnchor.getActual () == enAnchor.fill);
		if (rectanim && lc.cwidth > x + lc.extraLeft + lc.extraRight + _dwidth + 0.000001f)
		{
			_dwidth = (lc.cwidth - x) - lc.extraLeft - lc.extraRight;
			extended = true;
		}
		else
		if (isx)
		{
			lc.cwidth = (x + lc.extraLeft + lc.extraRight);
		}
		
		if (rectanim && lc.cheight > y + lc.extraTop + lc.extraBottom + _dheight + 0.000001f)
		{
			_dheight = (lc.cheight - y) - lc.extraTop - lc.extraBottom;
			extended = true;
		}
		else
		if (isy)
		{
			lc.cheight = (y + lc.extraTop + lc.extraBottom);
		}
		
		return extended;
	}
	
	/// <summary>
	/// Ties cwidth to cheight through cwRatio by docking edge. Top/bottom derive height from width,
	/// and left/right derive width from height. For fill, the larger side shrinks, e.g. cwRatio 2
	/// with 10 by 4 gives 4*2 = 8 &lt; 10, so cwidth becomes 8. Other anchors are unchanged.
	/// </summary>
	void _ratio ()
	{
		if (isRatio == true) {		
			switch (dAnchor.getActual ()) {
			case enAnchor.top:
			case enAnchor.bottom:
				cheight = cwidth * cwRatio;
				
				break;
				
			case enAnchor.left:
			case enAnchor.right:
				cwidth = cheight * cwRatio;
				
				break;
				
			case enAnchor.fill:
				if (cheight * cwRatio < cwidth)
				{
					cwidth = cheight * cwRatio;
				}
				else if (cwidth * cwRatio < cheight)
				{
					cheight = cwidth * cwRatio;
				}
				
				break;
			}
		}
	}
	
	/// <summary>
	/// Packs direct children in transform order, so earlier siblings claim space first. allow_loop
	/// permits exactly one repack after growing to fit overflow, which bounds the recursion.
	/// </summary>
	void _layoutChilds (bool allow_loop)
	{					
		// x0 and remainw are the free area's left and right edges measured from this layout's left
		// side, so remainw - x0 is the free width; y0 and remainh do the same vertically.
		float x0 = 0.0f;
		float remainw = this.cwidth;
		
		float y0 = 0.0f;
		float remainh = this.cheight;
		
		foreach (Transform t in transform) {
			GSLayoutV2 lc = t.GetComponent<GSLayoutV2>();
			if (lc != null)
			{			
				if (lc.isBreak)
				{
					lc.layoutChilds ();
					continue;
				}
				
				// The child's own children are packed first, so its content-driven size, including
				// any growth, is known before it is fitted here.
				lc._layoutChilds (true);
				
				enAnchor lcAnchor = lc.dAnchor.getActual ();
				if (GSUtils.rightToLeft)
				{
					if (lcAnchor == enAnchor.left)
					{
						lcAnchor = enAnchor.right;
					}
					else if (lcAnchor == enAnchor.right)
					{
						lcAnchor = enAnchor.left;
					}
				}
				
				switch (lcAnchor)
				{
				// Example: with this layout at 10 by 6, both anchor points at 0.5 and a child 2
				// high, the child gets width 10 and remainh drops to 4. Its y is 6 - 2 - 3 + 1 =
				// 2, so its top edge meets the parent's top edge.
				case enAnchor.top:

					_updateChild (lc, true, remainw - x0, false, remainh - y0);
					lc._ratio ();
					float py_top = remainh;
					
					if (lc.changeRect)
					{
						remainh -= lc.cheight;
					}
					
					if (lc.isSkipPosition == false)
					{
						Vector2 va = dAnchorPoint.getActual ();
						Vector2 vb = lc.dAnchorPoint.getActual ();
	
						lc.transform.localPosition = new Vector3 (
							x0 - this.cwidth * rlanchor (va.x) + lc.cwidth * rlanchor (vb.x) - lc.extraLeft,
							py_top - lc.cheight - this.cheight * va.y + lc.cheight * vb.y - lc.extraBottom,
							lc.transform.localPosition.z);
					}
										
					break;
					
				case enAnchor.bottom:
					
					_updateChild (lc, true, remainw - x0, false, remainh - y0);
					lc._ratio ();
					float py_bottom = y0;
					
					if (lc.changeRect)
					{
						y0 += lc.cheight;
					}
					
					if (lc.isSkipPosition == false)
					{
						Vector2 va = dAnchorPoint.getActual ();
						Vector2 vb = lc.dAnchorPoint.getActual ();
					
						lc.transform.localPosition = new Vector3 (
							x0 - this.cwidth * rlanchor (va.x) + lc.cwidth * rlanchor (vb.x) - lc.extraLeft,
							py_bottom - (this.cheight) * va.y + (lc.cheight) * vb.y - lc.extraBottom,
							lc.transform.localPosition.z);
					}
					
					break;
					
				case enAnchor.right:
					
					_updateChild (lc, false, remainw - x0, true, remainh - y0);
					lc._ratio ();
					float px_right = remainw;
					
					if (lc.changeRect)
					{
						remainw -= lc.cwidth;
					}
	
					if (lc.isSkipPosition == false)
					{	
						Vector2 va = dAnchorPoint.getActual ();
						Vector2 vb = lc.dAnchorPoint.getActual ();
							
						lc.transform.localPosition = new Vector3 (
							px_right - (lc.cwidth) - this.cwidth * rlanchor (va.x) + (lc.cwidth) * rlanchor (vb.x) - lc.extraLeft,
							y0 - (this.cheight) * va.y + (lc.cheight) * vb.y - lc.extraBottom,
							lc.transform.localPosition.z);
					}					
					break;
					
				case enAnchor.left:
					
					_updateChild (lc, false, remainw - x0, true, remainh - y0);
					lc._ratio ();
					float px_left = x0;
					
					if (lc.changeRect)
					{
						x0 += lc.cwidth;
					}
	
					if (lc.isSkipPosition == false)
					{	
						Vector2 va = dAnchorPoint.getActual ();
						Vector2 vb = lc.dAnchorPoint.getActual ();
							
						lc.transform.localPosition = new Vector3 (
							px_left - this.cwidth * rlanchor (va.x) + lc.cwidth * rlanchor (vb.x) - lc.extraLeft,
							y0 - (this.cheight) * va.y + (lc.cheight) * vb.y - lc.extraBottom,
							lc.transform.localPosition.z);
					}					
					break;					
					
				// Takes the whole free area without consuming it, positioned from the free area's
				// bottom-left corner.
				case enAnchor.fill:
					
					_updateChild (lc, true, remainw - x0, true, remainh - y0);
					
					if (lc.isSkipPosition == false)
					{					
						Vector2 va = dAnchorPoint.getActual ();
						Vector2 vb = lc.dAnchorPoint.getActual ();
							
						lc.transform.localPosition = new Vector3 (
							x0 - (this.cwidth) * rlanchor (va.x) + (lc.cwidth) * rlanchor (vb.x) - lc.extraLeft,
							y0 - (this.cheight) * va.y + (lc.cheight) * vb.y - lc.extraBottom,
							lc.transform.localPosition.z);
					}
	
					lc._ratio ();
					break;
					
				// Covers the full parent rectangle, ignoring strips already taken, and consumes
				// nothing.
				case enAnchor.fillOver:
					
					_updateChild (lc, true, this.cwidth, true, this.cheight);
					
					if (lc.isSkipPosition == false)
					{					
						Vector2 va = dAnchorPoint.getActual ();
						Vector2 vb = lc.dAnchorPoint.getActual ();
							
						lc.transform.localPosition = new Vector3 (
							0.0f - (this.cwidth) * rlanchor (va.x) + (lc.cwidth) * rlanchor (vb.x) - lc.extraLeft,
							0.0f - (this.cheight) * va.y + (lc.cheight) * vb.y - lc.extraBottom,
							lc.transform.localPosition.z);
					}
				
					break;
					
				// The child gets zero size and sits at the middle of the free area; in the empty
				// 10 by 6 example with anchor points 0.5 it lands at (0, 0).
				case enAnchor.center:
					
					lc.cwidth = 0.0f;
					lc.cheight = 0.0f;
					
					if (lc.isSkipPosition == false)
					{				
						Vector2 va = dAnchorPoint.getActual ();
						Vector2 vb = lc.dAnchorPoint.getActual ();
						
						lc.transform.localPosition = new Vector3 (
							x0 + (remainw - x0 - lc.cwidth) * 0.5f - (this.cwidth) * rlanchor (va.x) + (lc.cwidth) * rlanchor (vb.x) - lc.extraLeft,
							y0 + (remainh - y0 - lc.cheight) * 0.5f - (this.cheight) * va.y + (lc.cheight) * vb.y - lc.extraBottom,
							lc.transform.localPosition.z);
					}
					
					break;
				}
				
				// Repacks the child's children with the size just assigned here, since the earlier
				// pass used its pre-fit size.
				lc._layoutChilds (true);
			}
		}
		
		// The rerun passes false, so overflow found during it is recorded but not added.
		if (isStrongSize == false)
		{
			if (_dwidth > 0.000001f || _dheight > 0.000001f)
			{
				if (allow_loop)
				{
					this.cwidth += _dwidth;
					this.cheight += _dheight;
					
					_dwidth = 0.0f;
					_dheight = 0.0f;
					
					_layoutChilds (false);
				}
			}
		}
		else
		{
			// A strong size discards any growth and returns to the editor size, without retina
			// padding.
			this.cwidth = dWidth.getActual ();
			this.cheight = dHeight.getActual ();
		}
	}
	
	/// <summary>
	/// Pushes the final size into each attached component that is set. Listeners are then notified
	/// in order: each handlers entry that implements IHandler, then handler, then
	/// LayoutUpdatedEventHandler.
	/// </summary>
	void _apply ()
	{
		if (touchPerformer != null)
		{
			touchPerformer.boxCenter = Vector2.zero;
			touchPerformer.boxSize = new Vector2 (cwidth, cheight);
		}
		
		if (colorMesh != null)
		{
			colorMesh.size = new Vector2 (cwidth, cheight);
		}
		
		if (spriteScale != null)
		{
			// Scale is the target size over the picture size, e.g. a 2 by 1 picture fitted to 4 by
			// 1 gives scale (2, 1).
			Vector2 ss = GSUtils.pictureSize (spriteScale);
			spriteScale.scale = new Vector2 (cwidth / ss.x, cheight / ss.y);
		}
		
		if (spriteSliced != null)
		{
			spriteSliced.dimensions = new Vector2 (cwidth * 100.0f, cheight * 100.0f);
		}

		if (gsSprite != null)
		{
			gsSprite.size = new Vector2 (cwidth, cheight);
		}
		
		if (tTextLimit != null)
		{
			// A non-positive width is passed as 0.
			tTextLimit.limitWidth = cwidth > 0.000001f ? cwidth : 0.0f;
			tTextLimit.RebuildMesh ();
		}
		
		if (rtlSprite != null)
		{
			if (rtlSpriteScaleX == true)
			{
				// Right-to-left flips the sprite by negating one scale axis.
				rtlSprite.scale = GSUtils.vec3x (rtlSprite.scale, GSUtils.rightToLeft ? -rtlSpriteScale : rtlSpriteScale);
			}
			else
			{
				rtlSprite.scale = GSUtils.vec3y (rtlSprite.scale, GSUtils.rightToLeft ? -rtlSpriteScale : rtlSpriteScale);
			}
		}
		
		if (handlers != null)
		{
			foreach (var b in handlers)
			{
				var h = b as IHandler;
				if (h != null)
				{
					h.layoutUpdated (this);
				}
			}
		}
		
		if (handler != null)
		{
			handler.layoutUpdated (this);
		}
		
		if (LayoutUpdatedEventHandler != null)
		{
			LayoutUpdatedEventHandler (this);
		}
	}
	
	/// <summary>
	/// Treats the rectangle as centred on the local origin with inclusive edges, e.g. cwidth 4
	/// accepts x from -2 to 2.
	/// </summary>
	public bool isInRegion (Vector2 localpoint)
	{
        if (localpoint.x >= -cwidth * 0.5f &&
            localpoint.x <= cwidth * 0.5f &&
            localpoint.y >= -cheight * 0.5f &&
            localpoint.y <= cheight * 0.5f)
        {
            return true;
        }
        return false;
	}
}

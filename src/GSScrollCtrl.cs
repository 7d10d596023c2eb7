/*
 * Scrolls a row of items along one axis by moving a single child transform (the mover) that holds
 * them. Touch events come from the required GSTouchPerformer. touchBegan records where the mover
 * started, touchMoved drags it with rubber-band resistance past the ends, and touchEnded passes
 * the release velocity to _reposition. _reposition precomputes a piecewise motion that Update
 * plays back frame by frame. addItem and refreshItems build up _activeSize and the first/last half
 * sizes that the bounds and offset maths read. After every move, _onScrolling wraps loop mode,
 * re-parents items in or out of the visible band, stores the last offset and notifies the optional
 * handler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

[AddComponentMenu("[GS]/GS Scroll Control")]
[RequireComponent(typeof(GSTouchPerformer))]
public class GSScrollCtrl: MonoBehaviour, GSTouchPerformer.IHandler, GSLayoutV2.IHandler
{
	/// <summary>
	/// Float modes bound the mover by the viewport edges against the total content size. Strong
	/// modes bound it by the first and last item half sizes instead.
	/// </summary>
	public enum enDirection
	{
		FloatX			= 0,
		FloatY,
		StrongX,
		StrongY
	};
	[SerializeField] public enDirection direction= enDirection.FloatY;
	/// <summary>
	/// When true, touchBegan rejects a touch unless another cast performer, not on this GameObject,
	/// is a descendant of this transform.
	/// </summary>
	[SerializeField] public bool beganOnlyWithOthers= false;
	
	// interface
    public interface IHandler
	{
        void scrollCtrlScrolling(GSScrollCtrl ctrl, Item item, bool user, bool ended);
        bool scrollCtrlTouchBegan(GSScrollCtrl ctrl, GSTouch touch, ReadOnlyCollection<GSTouchPerformer> casted);
		/// <summary>
		/// _limitPosition calls this on every drag step with isend false, and once for the end
		/// target with isend true. Returning true replaces the position with the value written to
		/// the ref argument.
		/// </summary>
		bool scrollCtrlLimitPosition(GSScrollCtrl ctrl, ref float position, bool isend, enLimitFlags lflags);
		void scrollCtrlOnReordered(GSScrollCtrl ctrl);
    }
    
	private Transform		_mover;
	[SerializeField] public Transform		_transformInactive;
	public Transform mover {
		get {return _mover;}
	}
	/// <summary>
	/// Strong modes return 0 here, even though their mover also moves.
	/// </summary>
	public float moverPosition {
		get {
			switch (direction)
			{
				case enDirection.FloatX: return _mover.localPosition.x;
				case enDirection.FloatY: return _mover.localPosition.y;
                default: return 0;
			}
		}
	}
	
	// inernally 
	[SerializeField] public bool cutChildButtons= true;
	[NonSerialized] public int flags= 0;
	public enum FLAGS
	{
		SNAP		= 1
	};
	
	// core
	private bool _wasActionAtBegan= false;
	[SerializeField] private GSInstantiatePool _poolItems= null;
	public GSInstantiatePool poolItems {
		get {return _poolItems;}
		set {_poolItems = value;}
	}
	private List<Item>		_items= new List<Item>();
	public ReadOnlyCollection<Item> items {
		get {return _items.AsReadOnly();}
	}
	public Item[] itemsArray {
		get {return _items.ToArray();}
	}
	public int itemsCount {
		get {return _items.Count;}
	}
	/// <summary>
	/// Sum of the sizes of all items, spacers included, in the order they were positioned. It is
	/// the content length that every bound, offset and loop-wrap formula uses.
	/// </summary>
	private float			_activeSize= 0;
	public float activeSize {
		get {return _activeSize;}
	}
	private Item			_strongSelectedItem= null;
	public Item strongSelectedItem {
		get {return _strongSelectedItem;}
	}
	/// <summary>
	/// Set to the first and last items found active during the most recent auto-activation pass in
	/// _onScrolling.
	/// </summary>
	private Item			_scrollingFirstActive= null;
	public Item scrollingFirstActive {
		get {return _scrollingFirstActive;}
	}
	private Item			_scrollingLastActive= null;
	public Item scrollingLastActive {
		get {return _scrollingLastActive;}
	}
    
	
	// publics
	[SerializeField] public float correctSize = 0;
	[SerializeField] public bool moveOnlyAfterDirection= false;
	[SerializeField] public bool autoActivateItems= true;
	/// <summary>
	/// Multiplier on half the viewport that sets the activation band. A value of 0 or less makes
	/// every item count as in bounds.
	/// </summary>
	[SerializeField] public float autoActivateSize= 1;
    
    // size
    public Vector2 size {
		// Example: a box of 400x300 in FloatY with correctSize 10 gives (400, 280). The cross axis
		// is left unchanged.
		get {
			Vector2     s= _touchPerformer.boxSize;
			switch (direction)
			{
				case enDirection.FloatX: 	case enDirection.StrongX: 
					s.x -= 2 * correctSize;
					break;
				case enDirection.FloatY: 	case enDirection.StrongY:
					s.y -= 2 * correctSize;
					break;
			}
			return s;
		}
	}
    
	// handler
	[SerializeField] private MonoBehaviour _handler= null;
	public IHandler handler {
		get {return _handler as IHandler;}
		set {_handler = value as MonoBehaviour;}
	}

	// moving params
	[SerializeField] public bool     bMoveBrakeMode= true;
	[SerializeField] public bool     bLoopMode= false;
	// readonly
	private bool 			_isTouched= false;
	public bool	isTouched {
		get {return _isTouched;}
	}
	
	// calcs
	private	float _offsetForPosition(Vector2 position)
	{
		Vector2     s= size;
		switch (direction)
		{
			case enDirection.FloatX:
				return (_activeSize == s.x) ? 0 : (GSUtils.rtlNegative(-position.x) - s.x/2)/(_activeSize - s.x);
			case enDirection.FloatY:
				return (_activeSize == s.y) ? 0 : (position.y - s.y/2)/(_activeSize - s.y);
			case enDirection.StrongX:
				float w= (_activeSize - _firstHalfSize - _lastHalfSize);
				return (w == 0) ? 0 : (-(position.x - _firstHalfSize))/w;
			case enDirection.StrongY:
				float h= (_activeSize - _firstHalfSize - _lastHalfSize);
				return (h == 0) ? 0 : (position.y - _firstHalfSize)/h;
		}
		return 0;
	}
	public float offset {
		get {
			if (_mover == null)
				return 0;
			return _offsetForPosition(_mover.localPosition);				
		}
	}
	
	/// <summary>
	/// Inverse of _offsetForPosition. It keeps the current z, zeroes the cross axis, and does not
	/// clamp, so fractions outside 0..1 place the mover beyond the bounds.
	/// </summary>
	private Vector2 _positionForOffset(float offset)
	{
		Vector3     pos= _mover.localPosition;
		Vector2     s= size;
		switch (direction)
		{
			case enDirection.FloatX:
				pos.x = GSUtils.rtlNegative(-offset*(_activeSize - s.x) - s.x/2);
				break;
			case enDirection.FloatY:
				pos.y = offset*(_activeSize - s.y) + s.y/2;
				break;
			case enDirection.StrongX:
				pos.x = -(offset*(_activeSize - _firstHalfSize - _lastHalfSize) - _firstHalfSize);
				break;
			case enDirection.StrongY:
				pos.y = offset*(_activeSize - _firstHalfSize - _lastHalfSize) + _firstHalfSize;
				break;
		}
		switch (direction)
		{
			case enDirection.FloatX:
				pos.y = 0;
				break;
			case enDirection.FloatY:
				pos.x = 0;
				break;
			case enDirection.StrongX:
				pos.y = 0;
				break;
			case enDirection.StrongY:
				pos.x = 0;
				break;
		}
		return pos;
	}
	/// <summary>
	/// Jumps without animation to the start bound. In FloatY that is s.y/2, the same value
	/// _reposition uses as min, so the first item's top edge meets the viewport's top.
	/// </summary>
	public void scrollToFloatFirstItem()
	{
		float position= 0;
		Vector2     s= size;
		switch (direction)
		{
			case enDirection.FloatX: 	case enDirection.StrongX:	
				position = GSUtils.rtlNegative(-s.x/2);
				break;
			case enDirection.FloatY: 	case enDirection.StrongY: 
				position = s.y/2;
				break;
		}
		_reposition(false, false, true, position, 0);
	}
	/// <summary>
	/// Inverts the formulas that _onScrolling uses to store _lastScrolledOffset, restoring the same
	/// scroll distance after the viewport size changes. Strong modes do nothing here.
	/// </summary>
	public void scrollToLastOffset() {
		switch (direction)
		{
			case enDirection.FloatX:
				scrollToPosition(size.x/2 - _lastScrolledOffset, false);
				break;
			case enDirection.FloatY:
				scrollToPosition(_lastScrolledOffset + size.y/2, false);
				break;
		}
	}
	public void scrollToPosition(float position, bool animated)
	{
		_reposition(animated, false, true, position, 0);
	}
	/// <summary>
	/// Stops any animation and sets the mover directly. It bypasses _reposition, so neither
	/// clamping nor the handler's limit applies.
	/// </summary>
	public void scrollToOffset(float offset)
	{
		if (_mover == null)
			return;
		_animation = false;
		Vector2     position= _positionForOffset(offset);
		_mover.localPosition = position;
		_onScrolling(null, false, true);
	}
	public Item firstItem {
		get {return (_items.Count > 0) ? _items[0] : null;}
	}
	public Item lastItem {
		get {return (_items.Count > 0) ? _items[_items.Count - 1] : null;}
	}
	
	// life
	void Awake() 
	{
		// Cached here because size, and through it most of the maths, reads boxSize from this
		// performer.
		_touchPerformer = GetComponent<GSTouchPerformer>();
		
		// The mover is the only transform that scrolling moves. Items are parented under it, so
		// one position change shifts them all.
		GameObject  content= new GameObject();
		content.name = "GSScrollCtrl.mover";
		_mover = content.transform;
		_mover.parent = transform;	// НЕ _mover.SetParent(transform);  !!! может быть DontDestroy объект !!!
		_mover.localPosition = Vector3.zero;
	}
	void Start()
	{
		_touchPerformer.handler = this;
	}
	/// <summary>
	/// Plays back the motion prepared by _reposition. Phase 1 (_t1) runs at constant _animation_v0,
	/// and phase 2 (_t2) decelerates at _a2. The back phases 3 and 4 run only when _needBack is
	/// set. Each branch evaluates a closed form from _animation_start rather than adding per-frame
	/// steps, so frame timing adds no drift. The final branch clears _animation and lands exactly
	/// on the end value.
	/// </summary>
	void Update()
	{
		if (_animation)
		{
			Vector2     pos= _mover.localPosition;
			_animationTime += Time.deltaTime;
			// calc time
			float position= 0;
			switch (direction)
			{
				case enDirection.FloatX: 	case enDirection.StrongX:	position = pos.x;	break;
				case enDirection.FloatY: 	case enDirection.StrongY:	position = pos.y;	break;
			}
			if (_animationTime <= _t1)
			{
				position = _animation_start + _animation_v0 * _animationTime;
			}
			else if (_animationTime <= _t1 + _t2)
			{
				float t= _animationTime - _t1;
				position = _animation_start + _animation_v0 * _t1 + _animation_v0 * t + _a2*t*t/2;
			}
			else if (_needBack == true)
			{
				if (_animationTime <= _t1 + _t2 + _t3)
				{
					float t= _animationTime - _t1 - _t2;
					position = _animation_start + _animation_v0 * _t1 + _animation_v0 * _t2 + _a2*_t2*_t2/2 + _v03 * t + _a3*t*t/2;
				}
				else if (_animationTime <= _t1 + _t2 + _t3 + _t4)
				{
					float t= _animationTime - _t1 - _t2 - _t3;
					position = _animation_start + _animation_v0 * _t1 + _animation_v0 * _t2 + _a2*_t2*_t2/2 + _v03 * _t3 + _a3*_t3*_t3/2 + _v04 * t + _a4*t*t/2;
				}
				else
				{
					_animation = false;
					position = _animation_start + _animation_v0 * _t1 + _animation_v0 * _t2 + _a2*_t2*_t2/2 + _v03 * _t3 + _a3*_t3*_t3/2 + _v04 * _t4 + _a4*_t4*_t4/2;
				}
			}
			else
			{
				_animation = false;
				position = _animation_start + _animation_v0 * _t1 + _animation_v0 * _t2 + _a2*_t2*_t2/2;
			}
			// set position
			switch (direction)
			{
				case enDirection.FloatX: 	case enDirection.StrongX:	pos.x = position;	break;
				case enDirection.FloatY: 	case enDirection.StrongY:	pos.y = position;	break;
			}
			_mover.localPosition = new Vector3(pos.x, pos.y, _mover.localPosition.z);
			// The last frame reports ended true, which lets loop mode wrap the mover and lets the
			// handler see the end of the scroll.
			_onScrolling(null, _actionUser, !_animation);
		}
	}

	/// <summary>
	/// Re-runs activation and the handler callback after the layout changes the box size. It
	/// reports ended only when no animation is running.
	/// </summary>
	public virtual void layoutUpdated (GSLayoutV2 layout) {
		_onScrolling(null, false, !_animation);
	}
	
	// touch
	private Vector2		_moverStartPosition= Vector2.zero;
	/// <summary>
	/// Refuses a second touch, and refuses when a non-descendant cast handler also lies on this
	/// touch's performer path. It also refuses when the handler declines or when
	/// beganOnlyWithOthers is not met. On acceptance it stops the animation at its current position
	/// and records the mover start used by touchMoved.
	/// </summary>
	public virtual bool touchBegan(GSTouchPerformer touchPerformer_, GSTouch touch, ReadOnlyCollection<GSTouchPerformer> casted)
	{
		if (_isTouched)
			return false;
		foreach (GSTouchPerformer cast in casted) {
			// Handlers under this transform, such as nested scroll controls, skip this check, so
			// they can still take part in the touch.
			MonoBehaviour    m= cast.handler as MonoBehaviour;		// child GSScrollCtrl is ok to make braking
			if ((m != null) && (m.transform.IsChildOf(transform) == false)) 
			{
				if (touch.containsPerformer(m.transform)) {	// hidden scrollCtrl in other don't get away with fictive touch
					return false;
				}
			}
		}
		
		if ((handler != null) && (handler.scrollCtrlTouchBegan(this, touch, casted) == false))
			return false;
		if (beganOnlyWithOthers)
		{
			bool        others= false;
			foreach (GSTouchPerformer cast in casted)
			{
				if (cast.gameObject == gameObject)
					continue;
				if (cast.transform.IsChildOf(transform))
				{
					others = true;
					break;
				}
			}
			if (others == false)
				return false;
		}
		_isTouched = true;
		_wasActionAtBegan = _animation;
		_animation = false;
		_moverStartPosition = _mover.localPosition;
		_enteredMove = false;
		// cancel other touches
		if (_wasActionAtBegan) {
			foreach (var j in touch.joins) {
				if (j.performer.handler != this)
					GSTouchManager.shared.cancelTouches(touch, j.performer.handler);
			}
		}
		return true;
	}
	
	bool	_enteredMove= false;
	public virtual void touchMoved(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
	{
		Vector3     position= _mover.localPosition;
		
		// New position = start position + finger displacement, both converted into this
		// transform's local space. Example: start y 100 and the finger moved 30 local units up
		// gives c.y = 130.
		Vector2     c= _moverStartPosition + (Vector2)transform.InverseTransformPoint(touch.positionWorld(null)) - (Vector2)transform.InverseTransformPoint(touch.beganPositionWorld(null));

		float       dragged= 0;
		switch (direction)
		{
			case enDirection.FloatX: 	dragged = c.x - _moverStartPosition.x;	position.x = c.x;	break;
			case enDirection.FloatY:	dragged = c.y - _moverStartPosition.y;	position.y = c.y;	break;
			case enDirection.StrongX:	dragged = c.x - _moverStartPosition.x;	position.x = c.x;	break;
			case enDirection.StrongY:	dragged = c.y - _moverStartPosition.y;	position.y = c.y;	break;
		}
		// In this mode, nothing moves until the drag along the axis reaches 0.15 local units in
		// either direction. After that, _enteredMove keeps the drag live for the rest of the
		// touch.
		if (moveOnlyAfterDirection && (_wasActionAtBegan == false) && (_enteredMove == false))
		{
			if ((dragged >= 0.15f) || (dragged <= -0.15f))
			{
				_enteredMove = true;
			}
			else
				return;
		}
		// Past either bound, only a fraction OverMove of the extra distance is applied. FloatY
		// example: size 200 and _activeSize 600 give min 100 and max 500. A drag to 540 becomes
		// 500 + 40*0.15 = 506.
		if (bLoopMode == false && bMoveBrakeMode )
		{
			Vector2 size_local= size;
			switch (direction)
			{
				case enDirection.FloatX: 	case enDirection.StrongX: 
					float        min;
					float        max;
					if (GSUtils.rightToLeft) {
						min = size_local.x/2;
						max = Mathf.Max(size_local.x/2, -size_local.x/2 + _activeSize);
					}
					else {
						min = Mathf.Min(-size_local.x/2, -(-size_local.x/2 + _activeSize));
						max = -size_local.x/2;
					}
					position.y = 0;
					if (position.x > max)
						position.x = max + (position.x - max) * OverMove.x;
					else if (position.x < min)
						position.x = min + (position.x - min) * OverMove.x;
					break;
				case enDirection.FloatY:	case enDirection.StrongY:
					position.x = 0;
					float       min_y = size_local.y/2;
					float       max_y = -size_local.y/2 + Mathf.Max(_activeSize, size_local.y);
					if (position.y < min_y)
						position.y = min_y + (position.y - min_y) * OverMove.y;
					else if (position.y > max_y)
						position.y = max_y + (position.y - max_y) * OverMove.y;
					break;
			}
		}
		// Every drag step goes through the handler's limit with isend false, and the cross axis is
		// forced to 0.
		switch (direction)
		{
			case enDirection.FloatX: 	case enDirection.StrongX:	
				position.x = _limitPosition(position.x, false, 0);
				position.y = 0;
				break;
			case enDirection.FloatY: 	case enDirection.StrongY: 
				position.y = _limitPosition(position.y, false, 0);
				position.x = 0;
				break;
		}
		// setup
		_mover.localPosition = position;
		_onScrolling(null, true, false);
		// cancel other touches
		if (
			GSUtils.contains<GSTouchPerformer.Join>(touch.joins, (GSTouchPerformer.Join join)=>{return (join.performer == touchPerformer) ? true : false;})
		)
		{
			foreach (var j in touch.joins) {
				if (j.performer.handler != this) {
					GSTouchManager.shared.cancelTouches(touch, j.performer.handler);
				}
			}
		}
	}
	/// <summary>
	/// T1 and T2 are the durations in seconds of the constant and decelerating phases. T3 and T4
	/// are the back phases, OverMove is the drag resistance per axis, and T5 scales release
	/// velocity into scroll speed.
	/// </summary>
	public float T1= 0.3f;
	public float T2= 0.9f;
	public Vector2 OverMove= new Vector2(0.35f, 0.15f);
	public float T3= 0.2f;
	public float T4= 1.0f;
	public float T5= 0.01f;		// speed 
	/// <summary>
	/// Only FloatX and FloatY use the release velocity. Strong modes and non-raycast endings pass
	/// v0 = 0, so _reposition only settles the mover inside the bounds or back to them.
	/// </summary>
	public virtual void touchEnded(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
	{
		_isTouched = false;
		float        v0= 0;
		if (isRayCast)
		{
			switch (direction)
			{
				case enDirection.FloatX:	v0 = touch.v0().x*T5;	break;
				case enDirection.FloatY:	v0 = touch.v0().y*T5;	break;
			}
		}
		_reposition(true, true, false, 0, v0);
	}
    
	/// <summary>
	/// Vetoes duplicating the touch to another handler unless that handler is a button under this
	/// transform. A target that is a scroll control is allowed only when no animation was running
	/// at touch start.
	/// </summary>
	public virtual void touchDuplicate(GSTouchPerformer from, GSTouchPerformer to, GSTouchPerformer.enTouchDuplicate mode, ref bool canDuplicate) {
		if (to != null && to.handler != null) {
			if (to.handler as GSScrollCtrl == null || _wasActionAtBegan) {
				if (!GSButton.isButtonClass(to.handler) || !(to.handler as MonoBehaviour).transform.IsChildOf(transform)) {
					canDuplicate = false;
				}
			}
		}
	}
	
	// internals
	private float _firstHalfSize;
	private float _lastHalfSize;
	// detect of asActive for item
	void _positionItem(Item item)
	{
		if (item.gobj != null)
		{
			item.z = item.gobj.transform.localPosition.z;
			item.gobj.transform.parent = _mover;
			switch (direction)
			{
				case enDirection.FloatX: 	item.offsetFromMover = _activeSize + item.size*0.5f;	
					item.gobj.transform.localPosition = new Vector3(GSUtils.rtlNegative(item.offsetFromMover), 0, item.z);
					break;
				case enDirection.FloatY:	item.gobj.transform.localPosition = new Vector3(0, item.offsetFromMover = -_activeSize-item.size*0.5f, item.z);		break;
				case enDirection.StrongX:	item.offsetFromMover = _activeSize + item.size*0.5f;	
					item.gobj.transform.localPosition = new Vector3(GSUtils.rtlNegative(item.offsetFromMover), 0, item.z);
					break;
				case enDirection.StrongY:	item.gobj.transform.localPosition = new Vector3(0, item.offsetFromMover = -_activeSize-item.size*0.5f, item.z);		break;
			}
		}
		else
		{
			switch (direction)
			{
				case enDirection.FloatX: 	item.offsetFromMover = _activeSize + item.size*0.5f;	break;
				case enDirection.FloatY:	item.offsetFromMover = -_activeSize-item.size*0.5f;		break;
				case enDirection.StrongX: 	item.offsetFromMover = _activeSize + item.size*0.5f;	break;
				case enDirection.StrongY:	item.offsetFromMover = -_activeSize-item.size*0.5f;		break;
			}
		}
	}
	/// <summary>
	/// Takes an object from the pool and registers its pool item on the new Item, so that removing
	/// the Item later returns the object to the pool.
	/// </summary>
	public Item addInstantiateItem(float size) {
		GameObject       o= _poolItems.instantiatePool();
		o.transform.parent = _mover;
		o.transform.localPosition = Vector3.zero;
		Item          itm= addItem(o, size);
		itm.addPooledItem(o.GetComponent<GSInstantiatePoolItem>());
		return itm;
	}
	/// <summary>
	/// A null gobj makes a spacer. A spacer takes up size but is skipped by itemNearOffset and by
	/// loop selection. The order matters: append, position at the old _activeSize, then grow
	/// _activeSize.
	/// </summary>
	public Item addItem(GameObject gobj, float sizeNew)
	{
		Item	 item= new Item();
		
        item.isSpace = (gobj == null);
		item.size = sizeNew;
		item.gobj = gobj;
		
		_items.Add(item);
		_positionItem(item);
		_activeSize += sizeNew;
		// The first and last items' half sizes are used by the strong-mode offset maths.
		_firstHalfSize = _items[0].size/2;
		_lastHalfSize = sizeNew/2;
		_onScrolling(item, false, true);
        
        return item;
	}

	/// <summary>
	/// Returns every pooled object attached to the item to its parent pool. It does not touch the
	/// item's GameObject parent.
	/// </summary>
	private void     _onRemoveItem(Item item)
	{
		if (item.pooledItems != null)
		{
			foreach (GSInstantiatePoolItem pi in item.pooledItems)
			{
				pi.parentPool.unUseItem(pi);
			}
		}
	}
	/// <summary>
	/// Removal is followed by a full refreshItems, which closes the gap by repositioning every
	/// remaining item from zero.
	/// </summary>
	public void removeItem(Item item)
	{
		if (_items.Remove(item))
		{
			_onRemoveItem(item);
			refreshItems(false);
		}
	}
	public void removeItems(IEnumerable<Item> toRemove)
	{
		GSUtils.removeItems(ref _items, toRemove, (Item item)=>{_onRemoveItem(item);});
		refreshItems(false);
	}
	
	// moving
	private bool _animation= false;
	private float _animationTime= 0;
	private float _animation_v0= 0;
	private float _animation_start= 0;
	private bool _actionUser= false;
	private float _t1= 0;
	private float _t2= 0;
	private float _a2= 0;
	private bool _needBack= false;
	private float _a3= 0;
	private float _t3= 0;
	private float _v03= 0;
	private float _a4= 0;
	private float _t4= 0;
	private float _v04= 0;
	[NonSerialized] public float _lastScrolledOffset= 0; // for keeping a scroll position after Reinit
	/// <summary>
	/// Computes the axis bounds, then a two-phase travel whose distance is v0*T1 + v0*T2/2. When
	/// isPosition is set, v0 is solved so that this distance reaches the target. Example: viewport
	/// 100 and position 400 give v0 = 300/0.75 = 400, t1 = 120 and t2 = 180. Travel past a bound is
	/// trimmed and sets _needBack. The result is either animated by Update or applied at once.
	/// </summary>
	private void _reposition(bool animated, bool user, bool isPosition, float position, float v0)
	{
		if (_mover == null)
			return;
		Vector2         s= size;
		enLimitFlags    lflags= 0;
		float           viewport= 0;
		float           min= 0;
		float           max= 0;
		switch (direction)
		{
			case enDirection.FloatX:
				viewport = _mover.localPosition.x;
				if (GSUtils.rightToLeft) {
					min = s.x / 2;
					max = Mathf.Max(s.x / 2, -s.x / 2 + _activeSize);
					if (_items.Count > 0 && _items[0] != null) {
						Item item = _items[0];
						// In right-to-left mode the upper limit is extended by one item size
						// unless the count is 1 more than a multiple of 3.
						if (_items.Count % 3 != 1) {
							max = Mathf.Max(s.x / 2, -s.x / 2 + _activeSize + item.size);
						}
					}
				}
				else {
					// In left-to-right FloatX the content lies at positive x under the mover, so
					// the mover travels negative. min covers content that is shorter than the
					// viewport.
					min = Mathf.Min(-s.x / 2, s.x / 2 - _activeSize);
					max = -s.x / 2;
				}
				break;
			case enDirection.FloatY:
				viewport = _mover.localPosition.y;
				min = s.y / 2;
				max = Mathf.Max(s.y / 2, _activeSize - s.y / 2);
				break;
			// Strong modes stop with an item centred, from the first item to the last.
			case enDirection.StrongX:
				viewport = _mover.localPosition.x;
				min = GSUtils.rightToLeft ? _firstHalfSize : _lastHalfSize - _activeSize;
				max = GSUtils.rightToLeft ? _activeSize - _lastHalfSize : -_firstHalfSize;
				break;
			case enDirection.StrongY:
				viewport = _mover.localPosition.y;
				min = _firstHalfSize;
				max = _activeSize - _lastHalfSize;
				break;
		}
		_needBack = false;
		_animation_start = viewport;
		if (isPosition)
			v0 = (position - viewport)/(T1 + T2/2);
		float       t1= v0*T1;
		float       t2= v0*T2/2;
		// These flags tell the handler which bound the target touches; exact equality also counts.
		if (viewport + t1 + t2 == max)
			lflags |= enLimitFlags.max;
		if (viewport + t1 + t2 == min)
			lflags |= enLimitFlags.min;
		// Overshoot trims the phase-2 distance so the travel stops at the bound. If phase 1 alone
		// already passes the bound, phase 1 is cut too. The remaining gap is handled by the back
		// phases.
		if (viewport + t1 + t2 > max)
		{
			_needBack = true;
			lflags |= enLimitFlags.max;
			t2 = max - viewport - t1;
			if (t2 < 0)
			{
				t2 = 0;
				if (viewport + t1 > max)
				{
					t1 = max - viewport;
					if (t1 < 0)
						t1 = 0;
				}
			}
		}
		else if (viewport + t1 + t2 < min)
		{
			_needBack = true;
			lflags |= enLimitFlags.min;
			t2 = min - viewport - t1;
			if (t2 > 0)
			{
				t2 = 0;
				if (viewport + t1 < min)
				{
					t1 = min - viewport;
					if (t1 > 0)
						t1 = 0;
				}
			}
		}
		// The target is clamped to the bounds and then passed to the handler with isend true. The
		// handler may move it, for example to snap.
		float       position2= Mathf.Clamp(viewport + t1 + t2, min, max);
		
		position2 = _limitPosition(position2, true, lflags);
		// Without back phases, speed is re-derived from the real distance. A speed below 1 unit
		// per second is raised to 1 and both durations are scaled by k. Example: distance 0.3
		// gives v0 0.4 and k 0.4, so the durations are 0.12 s and 0.36 s instead of 0.3 s and 0.9
		// s.
		if (_needBack == false)
		{
			v0 = (position2 - viewport)/(T1 + T2/2);
			float        k= 1;
			if (v0 > 0  &&  v0 < 1)
			{
				k = v0/1;
				v0 = 1;
			}
			else if (v0 < 0  &&  v0 > -1)
			{
				k = v0/-1;
				v0 = -1;
			}
			t1 = v0*T1*k;
			t2 = v0*T2*k/2;
		}
		// Converts the phase distances into durations. _a2 works out to -v0/_t2, so the velocity
		// reaches zero exactly when phase 2 ends.
		_t1 = (v0 != 0) ? t1/v0 : 0;
		_t2 = (t2 != 0  &&  v0 != 0) ? t2*2/v0 : 0;
		_a2 = (_t2 != 0) ? 2*(t2 - v0*_t2)/(_t2*_t2) : 0;
		if (_needBack)
		{
			// _v03 is the velocity left at the end of phase 2, and S is the distance between where
			// the trimmed phases stop and the clamped target.
			_v03 = v0 + _a2*_t2;
			float    S= -(position2 - viewport - (t1 + t2));
			_t3 = T3;
			if (t1 + t2 == 0)
				_t3 = 0;
			_t4 = T4;
			// _v04 is solved so that phases 3 and 4 together cover S. A value below 1 in magnitude
			// is raised to ±1 and _t4 is recomputed to match.
			_v04 = (_v03*_t3 - 2*S - 2*_v03*_t3)/(_t3 + _t4);
			if (_v04 == 0)
				_t4 = 0;
			else if (_v04 > 0  &&  _v04 < 1)
			{
				_v04 = 1;
				_t4 = (_v03*_t3 - 2*S - 2*_v03*_t3)/_v04 - _t3;
			}
			else if (_v04 < 0  &&  _v04 > -1)
			{
				_v04 = -1;
				_t4 = (_v03*_t3 - 2*S - 2*_v03*_t3)/_v04 - _t3;
			}
			// A non-positive _t4 drops phase 4, leaving phase 3 to end at velocity _v03.
			if (_t4 <= 0)
			{
				_t4 = 0;
				_a4 = 0;
				_v04 = _v03;
			}
			else
				_a4 = -_v04/_t4;
			_a3 = (_t3 != 0) ? (_v04 - _v03)/_t3 : 0;
		}
		_animation_v0 = v0;
		_animation = false;
		if (animated)
		{
			_animation = true;
			_animationTime = 0;
			_actionUser = user;
		}
		else
		{
			// Without animation, the same closed form is evaluated at the end of every phase, so
			// an immediate jump lands exactly where the animation would stop.
			if (_needBack)
				viewport = _animation_start + _animation_v0 * _t1 + _animation_v0 * _t2 + _a2*_t2*_t2/2 + _v03 * _t3 + _a3*_t3*_t3/2 + _v04 * _t4 + _a4*_t4*_t4/2;
			else
				viewport = _animation_start + _animation_v0 * _t1 + _animation_v0 * _t2 + _a2*_t2*_t2/2;
			
			Vector2     pos2= Vector2.zero;
			switch (direction)
			{
				case enDirection.FloatX: 	case enDirection.StrongX:	pos2.x = viewport;	break;
				case enDirection.FloatY: 	case enDirection.StrongY:	pos2.y = viewport;	break;
			}
			_mover.localPosition = pos2;
			_onScrolling(null, user, true);
	   }
	}
	
	// additional functions
	public float itemOffset(Item item, bool relative= true)
	{
		if ((item == null) || (_mover == null))
			return 0;
		Vector2         s= size;
		if (relative)
		{
			switch (direction)
			{
				case enDirection.FloatX:	return (_mover.localPosition.x + item.offsetFromMover - item.size*0.5f)/(s.x*0.5f);
				case enDirection.FloatY:	return -(_mover.localPosition.y + item.offsetFromMover + item.size*0.5f)/(s.y*0.5f);
				case enDirection.StrongX:	return (_mover.localPosition.x + item.offsetFromMover)/(s.x*0.5f);
				case enDirection.StrongY:	return -(_mover.localPosition.y + item.offsetFromMover)/(s.y*0.5f);
			}
		}
		else
		{
			switch (direction)
			{
				case enDirection.FloatX:	return _mover.localPosition.x + item.offsetFromMover - item.size*0.5f  + s.x*0.5f;
				case enDirection.FloatY:	return -(_mover.localPosition.y + item.offsetFromMover + item.size*0.5f) + s.y*0.5f;
				case enDirection.StrongX:	return _mover.localPosition.x + item.offsetFromMover - item.size*0.5f;
				case enDirection.StrongY:	return -(_mover.localPosition.y + item.offsetFromMover + item.size*0.5f);
			}
		}
		return 0;
	}
	public void clear()
	{
		_strongSelectedItem = null;
		foreach (var item in _items) {
			_onRemoveItem(item);
		}
		_items.Clear();
		if (_poolItems != null)
			_poolItems.updatePool();
		refreshItems(false);
		_animation = false;
	}
	public void refreshItems(bool reorder)
	{
		if (_poolItems != null)
			_poolItems.updatePool();
		
		// List.Remove drops only the first null entry.
		_items.Remove(null);
		
		// calc size & reorder
		_activeSize = 0;
		_firstHalfSize = 0;
		_lastHalfSize = 0;
		_scrollingFirstActive = null;
		_scrollingLastActive = null;
		if (reorder)
			_items.Sort((a, b)=>{return a.order.CompareTo(b.order);});
        
        if (handler != null)
			handler.scrollCtrlOnReordered(this);

		foreach (var item in _items)
		{
			_positionItem(item);
			_activeSize += item.size;
			_lastHalfSize = item.size/2;
			_onScrolling(item, false, true);
		}
		if (_items.Count != 0)
			_firstHalfSize = _items[0].size/2;
	}
	public void scrollTo(Item item, bool animated)
	{
		_animation = false;
		if (item == null)
			return;
		float        sizeFromBegin= 0;
		foreach (Item i in _items)
		{
			if (i == item)
				break;
			sizeFromBegin += i.size;
		}
		Vector2         s= size;
		switch (direction)
		{
			case enDirection.FloatX: 	_reposition(animated, false, true, GSUtils.rtlNegative(-sizeFromBegin - s.x/2), 0);				break;
			case enDirection.FloatY:	_reposition(animated, false, true, +sizeFromBegin + s.y/2, 0);				break;
			case enDirection.StrongX: 	_reposition(animated, false, true, GSUtils.rtlNegative(-sizeFromBegin - item.size*0.5f), 0);		break;
			case enDirection.StrongY:	_reposition(animated, false, true, +sizeFromBegin + item.size*0.5f, 0);		break;
		}
	}
	public void scrollToIndex(int index, bool animated)
	{
		_animation = false;
		if (index < 0)
			return;
		float	     sizeFromBegin= 0;
		Item	item= null;
		foreach (Item i in _items)
		{
			item = i;
			if (index == 0)
				break;
			--index;
			sizeFromBegin += i.size;
		}
		if (item == null)
			return;
		Vector2         s= size;
		switch (direction)
		{
			case enDirection.FloatX: 	_reposition(animated, false, true, GSUtils.rtlNegative(-sizeFromBegin - s.x/2), 0);				break;
			case enDirection.FloatY:	_reposition(animated, false, true, +sizeFromBegin + s.y/2, 0);				break;
			case enDirection.StrongX: 	_reposition(animated, false, true, GSUtils.rtlNegative(-sizeFromBegin - item.size*0.5f), 0);	break;
			case enDirection.StrongY:	_reposition(animated, false, true, +sizeFromBegin + item.size*0.5f, 0);	break;
		}
	}
	public Item itemNearOffset(float offset, bool relative= true)
	{
		Item    nearest= null;
		float   dist= 0;
		foreach (Item i in _items)
		{
			float       d= Mathf.Abs(offset - itemOffset(i, relative));
			if (i.isSpace == false)
				if ((nearest == null) || (d < dist))
				{
					nearest = i;
					dist = d;
				}
		}
		return nearest;
	}
    
    	
	[Flags]
	public enum enLimitFlags
	{
		min		= 1,
		max		= 2
	};
	private float _limitPosition(float position, bool isend, enLimitFlags lflags)
	{
		if (handler != null)
		{
			float        pos= position;
			if (handler.scrollCtrlLimitPosition(this, ref pos, isend, lflags))
			{
				position = pos;
			}
		}
		return position;
	}
	
	// AUTO ACTIVATION
	public bool isItemInAutoActivateBounds(Item item)
	{
		if (autoActivateSize <= 0)
			return true;
		if (item.allowAutoActivate == false)
			return true;
		Vector2         s= size;
		float           size_local= 0;
		float           position= 0;
		switch (direction)
		{
			case enDirection.FloatX: 	case enDirection.StrongX:
				size_local = s.x;
				position = GSUtils.rtlNegative(_mover.localPosition.x);
				break;
			case enDirection.FloatY: 	case enDirection.StrongY:
				size_local = s.y;
				position = _mover.localPosition.y;
				break;
		}
		if (
			position + item.offsetFromMover + item.size*0.5f + _activeSize * item.nLoop < -size_local*0.5f*autoActivateSize ||
			position + item.offsetFromMover - item.size*0.5f + _activeSize * item.nLoop >  size_local*0.5f*autoActivateSize
		)
		{
			return false;
		}
		return true;
	}
	void _autoActivateItem(Item item, bool strong)
	{
		bool       inBounds= isItemInAutoActivateBounds(item);
		if ((strong == true) || (item.isAutoActive != inBounds))
		{
			if (inBounds == false)
			{
				item.gobj.transform.parent = _transformInactive;
			}
			else
			{
				item.gobj.transform.parent = _mover;
				switch (direction)
				{
					case enDirection.FloatX: 	item.gobj.transform.localPosition = new Vector3(GSUtils.rtlNegative(item.offsetFromMover), 0, item.z);		break;
					case enDirection.FloatY:	item.gobj.transform.localPosition = new Vector3(0, item.offsetFromMover, item.z);							break;
					case enDirection.StrongX:	item.gobj.transform.localPosition = new Vector3(GSUtils.rtlNegative(item.offsetFromMover), 0, item.z);		break;
					case enDirection.StrongY:	item.gobj.transform.localPosition = new Vector3(0, item.offsetFromMover, item.z);							break;
				}
			}
			item.isAutoActive = inBounds;
		}
	}
	// HANDLER
	void _onScrolling(Item item, bool user, bool ended)
	{
		if (bLoopMode) {
			if (ended) {
				Vector3     pos= _mover.transform.localPosition;
				switch (direction)
				{
					// Truncating division keeps the mover within one content length of zero.
					// Example: _activeSize 600 and y 1450 give 1450 - 2*600 = 250.
					case enDirection.FloatX: 	pos.x -= (int)(pos.x / _activeSize) * _activeSize;	break;
					case enDirection.FloatY: 	pos.y -= (int)(pos.y / _activeSize) * _activeSize;	break;
					case enDirection.StrongX: 	pos.x -= (int)(pos.x / _activeSize) * _activeSize;	break;
					case enDirection.StrongY: 	pos.y -= (int)(pos.y / _activeSize) * _activeSize;	break;
				}
				_mover.transform.localPosition = pos;
			}
			float       x= 0;
			switch (direction)
			{
				case enDirection.FloatX: 	x = _mover.transform.localPosition.x;	break;
				case enDirection.FloatY: 	x = _mover.transform.localPosition.y;	break;
				case enDirection.StrongX: 	x = _mover.transform.localPosition.x;	break;
				case enDirection.StrongY: 	x = _mover.transform.localPosition.y;	break;
			}
			// For each non-spacer item, three repeat indices around nx are tried. The one whose
			// copy lies nearest the mover's parent origin is kept, and the item is moved there.
			// Spacers keep nx - 1.
			int 	nx= (int)(-x/ _activeSize) + ((x > 0) ? -1 : 0);
			const int nm= 1;
			foreach (Item i in (item == null)  ?  _items  :  new List<Item>{item})
			{
				bool        itemArrived= false;
				int         nLoopSelected= nx - nm;
				float       minOffset= 0;
				for (int j= nx - nm;  j <= nx + nm;  ++j)
				{
					float       viewportPosition= x + j*_activeSize;
					if (i.isSpace)
						continue;
					float       offset= Mathf.Abs(i.offsetFromMover + viewportPosition);
					if ((itemArrived == false)  ||  (minOffset > offset))
					{
						itemArrived = true;
						nLoopSelected = j;
						minOffset = offset;
					}
				}
				i.nLoop = nLoopSelected;
				if (i.gobj != null)
				{
					switch (direction)
					{
						case enDirection.FloatX: 	i.gobj.transform.localPosition = new Vector3(i.offsetFromMover + nLoopSelected*_activeSize, 0, i.z);		break;
						case enDirection.FloatY:	i.gobj.transform.localPosition = new Vector3(0, i.offsetFromMover + nLoopSelected*_activeSize, i.z);	break;
						case enDirection.StrongX: 	i.gobj.transform.localPosition = new Vector3(i.offsetFromMover + nLoopSelected*_activeSize, 0, i.z);	break;
						case enDirection.StrongY:	i.gobj.transform.localPosition = new Vector3(0, i.offsetFromMover + nLoopSelected*_activeSize, i.z);	break;
					}
				}
			}
		}
		if (autoActivateItems)
		{
			if (item != null)
			{
				if (item.gobj != null)
				{
					_autoActivateItem(item, true);
					if (item.isAutoActive)
					{
						if (_scrollingFirstActive == null)
							_scrollingFirstActive = item;
						_scrollingLastActive = item;
					}
				}
			}
			else
			{
				_scrollingFirstActive = null;
				_scrollingLastActive = null;
				foreach (Item i in _items)
				{
					if (i.gobj != null)
					{
						_autoActivateItem(i, false);
						if (i.isAutoActive)
						{
							if (_scrollingFirstActive == null)
								_scrollingFirstActive = i;
							_scrollingLastActive = i;
						}
					}
				}
			}
		}
		// n sclroll size correction
		switch (direction)
		{
			// Stores the scroll distance from the start edge for scrollToLastOffset. Strong modes
			// leave the previous value.
			case enDirection.FloatX:	_lastScrolledOffset = size.x/2 - _mover.localPosition.x;	break;
			case enDirection.FloatY:
				_lastScrolledOffset = _mover.localPosition.y - size.y/2;	break;
		}
		// handler
		if (handler != null)
			handler.scrollCtrlScrolling(this, item, user, ended);
	}
	
	// internals
	private GSTouchPerformer		_touchPerformer;
	//
	public class Item: GSUtils.IRemovableItem
	{
		[NonSerialized] public bool				isSpace= false;
		[NonSerialized] public float			size= 0;
		[NonSerialized] public GameObject		gobj= null;				// you must set a link to the item GO. ONLY if direction is SELECT of STRONG, else can be null

		[NonSerialized] public bool allowAutoActivate= true;
		/// <summary>
		/// Centre of the item along the scroll axis, as written into the GameObject's localPosition
		/// under the mover. It is negative for the Y modes.
		/// </summary>
		[NonSerialized] public float offsetFromMover= 0;				// not offset to mover, but to mover.parent
		/// <summary>
		/// Index of the repeated copy that loop mode selected. The bounds test adds nLoop times
		/// _activeSize to the offset.
		/// </summary>
		[NonSerialized] public int	nLoop= 0;
		/// <summary>
		/// Taken from the GameObject before its first re-parent and reused on every placement, so
		/// only the axis coordinates change.
		/// </summary>
		[NonSerialized] public float z;
		[NonSerialized] public bool				isAutoActive= false;
		/// <summary>
		/// Sort key that refreshItems(true) uses. Ties keep no guaranteed order under List.Sort.
		/// </summary>
		[NonSerialized] public int order= 0;
		[NonSerialized] public EBRJson jContent;
		[NonSerialized] public GSValues values= null;
		
		public int _tmpRemoveIndex {get;set;}
		/// <summary>
		/// Filled by addInstantiateItem. _onRemoveItem returns these objects to their pools when
		/// the item is removed or cleared.
		/// </summary>
		[NonSerialized] public List<GSInstantiatePoolItem>	pooledItems= null;
		[NonSerialized] public int _tmp1;

		public void addPooledItem(GSInstantiatePoolItem item)
		{
			if (pooledItems == null)
			    pooledItems = new List<GSInstantiatePoolItem>();
			pooledItems.Add(item);
		}
	};
}

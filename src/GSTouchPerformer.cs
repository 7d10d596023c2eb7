/*
 * Gives a GameObject a rectangular touch region in its local space, plus the handler contract
 * GSTouchManager calls for began, moved, ended and duplicate checks. Join ties a touch to one
 * performer with the camera mask and z it was hit with.
 */
using System.Collections.ObjectModel;
using UnityEngine;

[RequireComponent(typeof(GSPauseObject))]
public class GSTouchPerformer : MonoBehaviour
{
	public class Join
	{
		[System.NonSerialized]
		public GSTouchPerformer performer;

		[System.NonSerialized]
		public float z;
		
		[System.NonSerialized]
		public bool isCanceled;

		[System.NonSerialized]
		public LayerMask cullingMask = 0;

		public Join(GSTouchPerformer _performer, LayerMask _cullingMask, float _z)
		{
			performer   = _performer;
			cullingMask = _cullingMask;
			z           = _z;
			isCanceled  = false;
		}
	}

	public enum enTouchDuplicate
	{
		Same=1,
		Other,
	}

	public interface IHandler
	{
		bool touchBegan(GSTouchPerformer touchPerformer, GSTouch touch, ReadOnlyCollection<GSTouchPerformer> casted);
		void touchMoved(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast);
		void touchEnded(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast);
		/// <summary>
		/// Exactly one of from or to is non-null on each call; clearing canDuplicate blocks the new
		/// join.
		/// </summary>
		void touchDuplicate(GSTouchPerformer from, GSTouchPerformer to, enTouchDuplicate mode, ref bool canDuplicate);
	}

	[SerializeField]
	public bool rayCastMoved = false;
	[System.NonSerialized]
	public IHandler handler;
	
	[SerializeField]
	public bool rayCastEnded = true;
	
	[SerializeField]
	private Vector2 _boxSize = new Vector2(1, 1);
	  
	[SerializeField]
	private Vector2 _boxCenter = Vector2.zero;
	
	[SerializeField]
	private bool _isActive = true;
	
	public Vector2 boxSize
	{
		get { return _boxSize; }
		set { _boxSize = value; }
	}

	public Vector2 boxCenter
	{
		get { return _boxCenter; }
		set { _boxCenter = value; }
	}
	
	public bool isActive
	{
		get { return _isActive; }
		// Every assignment, even to the same value, cancels all current touches of this handler
		// through the shared manager.
		set
		{
			_isActive = value;
			if (handler != null)
			{
				GSTouchManager.shared.cancelTouches(null, this.handler);
			}
		}
	}

	/// <summary>
	/// Inclusive axis-aligned box; with center (0,0) and size (1,1), x and y in [-0.5, 0.5] count
	/// as inside.
	/// </summary>
	public bool isInTouchRegion(Vector2 point)
	{
		if (
			point.x >= _boxCenter.x - _boxSize.x * 0.5f && point.x <= _boxCenter.x + _boxSize.x * 0.5f &&
			point.y >= _boxCenter.y - _boxSize.y * 0.5f && point.y <= _boxCenter.y + _boxSize.y * 0.5f
		)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Scales the half-size only; multiplier 2 with size (1,1) and center (0,0) accepts [-1, 1] on
	/// each axis.
	/// </summary>
	public bool isInTouchRegion(Vector2 point, float multiplier)
	{
		if (
			point.x >= _boxCenter.x - _boxSize.x * 0.5f * multiplier && point.x <= _boxCenter.x + _boxSize.x * 0.5f * multiplier &&
			point.y >= _boxCenter.y - _boxSize.y * 0.5f * multiplier && point.y <= _boxCenter.y + _boxSize.y * 0.5f * multiplier
		)
		{
			return true;
		}
		return false;
	}

}

/*
 * Turns Unity touches, or the left mouse button when no finger is down, into GSTouch records every
 * frame and routes them to GSTouchPerformer handlers. A Began touch is hit-tested against
 * performers under the visible popup's root, once per camera. The hits are sorted by z, the
 * registered performers list is added after them, and each candidate must pass touchDuplicate
 * vetoes and touchBegan before it becomes a join. Moved and Ended touches are matched to stored
 * touches by fingerId and sent to each live join's handler. Canceled joins and touches left with
 * no joins are pruned after each pass, and reassign or cancelTouches end joins from outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Object = System.Object;

public class GSTouchManager : MonoBehaviour
{
	/// <summary>
	/// Outside this scene, a finger over Unity UI (when IsUnityUI is set) makes Update skip touch
	/// processing for the frame.
	/// </summary>
	private const string GAME_SCENE = "3_GameScene";

	/// <summary>
	/// Set by OnEnable and cleared by any OnDisable, so only the most recently enabled instance is
	/// reachable, and disabling it leaves null.
	/// </summary>
	private static GSTouchManager _shared = null;
	[NonSerialized]
	public LayerMask raycastLayerMask = -1;
	/// <summary>
	/// Only consulted by Update, together with the scene-name check and the mobile UI test.
	/// </summary>
	public static bool IsUnityUI { get; set; } = false;
	/// <summary>
	/// Time.time of the last mouse press, compared against a 0.3 second window to count repeated
	/// clicks.
	/// </summary>
	private float mouseLastBeganTime;
	/// <summary>
	/// Synthetic tapCount for mouse touches; it is 0 only before the first click and restarts at 1
	/// when a click falls outside the window.
	/// </summary>
	private int   mouseTapCount      = 0;
	private Vector2 mouseLastPosition  = Vector2.zero;

	public MonoBehaviour defaultButtonHandler;
	public int touchesCount
	{
		get { return _touches.Count; }
	}

	void OnEnable()
	{
		_shared = this;
	}
	
	void OnDisable()
	{
		_shared = null;
	}

	public static GSTouchManager shared
	{
		get { return _shared; }
	}
	
	private bool _touchEnabled = true;
	private List<GSTouch> _touches = new List<GSTouch>();
	public List<GSTouchPerformer> performers = new List<GSTouchPerformer>();

	public bool touchEnabled
	{
		get { return _touchEnabled; }
		set {

			// Switching from enabled to disabled runs one pass at once; with the flag already
			// false, that pass cancels every join and prunes all touches.
			if (_touchEnabled && !value)
			{
				_touchEnabled = value;
				_processTouches();
			}
			else
			{
				_touchEnabled = value;
			}
		}
	}

	void Update()
	{
		if (SceneManager.GetActiveScene().name != GAME_SCENE && IsUnityUI && IsUnityUIMobile())
		{
			return;
		}
		if (_touchEnabled)
		{
			_processTouches();
		}
	}


	private bool IsUnityUIEditor()
	{
		if (EventSystem.current.IsPointerOverGameObject())
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Only the finger with fingerId 0 is tested, so other fingers over UI do not block input.
	/// </summary>
	private bool IsUnityUIMobile()
	{
		if (Input.touchCount == 0)
		{
			return false;
		}

		foreach (Touch touch in Input.touches)
		{
			if (touch.fingerId == 0 && EventSystem.current.IsPointerOverGameObject(touch.fingerId))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns null when there is no active popup, it is not fully Visible, or it has no root; then
	/// Began touches reach only the registered performers list.
	/// </summary>
	private Transform _getActiveRoot()
	{
		var popupHandler =  GSPopupManager.shared.activeHandler;
		if (popupHandler == null)
		{
			return null;
		}
		if (GSPopupManager.shared.visibilityOf(popupHandler) != GSPopupManager.VisibilityState.Visible)
		{
			return null;
		}
		var root = popupHandler.popupGetRoot();
		if (root == null)
		{
			return null;
		}
		return root.transform;
	}
	private void _processTouches()
	{
		if (_touchEnabled)
		{
			List<GSTouch> touches = new List<GSTouch>() {};
			foreach(Touch t in Input.touches)
			{
				
				touches.Add(new GSTouch(
					t.phase,
					t.fingerId,
					t.position,
					false,
					t.tapCount,
					t.deltaPosition,
					t.deltaTime
				));
			}
			// The mouse is read only when there are no real touches, and it always uses fingerId
			// -1 so later frames can find it in _touches.
			if (Input.touches.Length == 0)
			{
				// Mouse
				if (Input.GetMouseButtonDown(0))
				{// Began

					if (mouseTapCount == 0)
					{
						mouseTapCount = 1;
						mouseLastPosition = Input.mousePosition;
					}
					else
					{
						// A new press counts as a repeat if it is within 0.3 s and 5 pixels of the
						// last position (squared distance 25); for example (100,100) then
						// (103,104) gives 9+16=25, so the count rises to 2.
						if ((Time.time - mouseLastBeganTime) <= 0.3f && (Input.mousePosition - (Vector3)mouseLastPosition).sqrMagnitude <= 25)
						{
							mouseTapCount++;
						}
						else
						{
							mouseTapCount = 1;
							mouseLastPosition = Input.mousePosition;
						}
					}
					mouseLastBeganTime = Time.time;
					touches.Add(new GSTouch(
						TouchPhase.Began,
						-1,
						Input.mousePosition,
						false,
						mouseTapCount,
						Vector2.zero,
						Time.deltaTime
					));
				}
				else if (Input.GetMouseButton(0))
				{// Moved
					// checkMovePosition is true only for mouse moves, which lets the Moved branch
					// drop frames where the button is held but the pointer has not moved.
					touches.Add(new GSTouch(
						TouchPhase.Moved,
						-1,
						Input.mousePosition,
						true,
						mouseTapCount,
						Input.mousePosition - (Vector3)mouseLastPosition,
						Time.deltaTime
					));
					mouseLastPosition = Input.mousePosition;
				}
				else if (Input.GetMouseButtonUp(0))
				{// Ended
					touches.Add(new GSTouch(
						TouchPhase.Ended,
						-1,
						Input.mousePosition,
						false,
						mouseTapCount,
						Input.mousePosition - (Vector3)mouseLastPosition,
						Time.deltaTime
					));
					mouseLastPosition = Input.mousePosition;
				}
			}

			// Computed once per pass and shared by the Began, Moved and Ended branches.
			var activeRoot = _getActiveRoot();

			foreach(GSTouch t in touches)
			{
				if (t.phase == TouchPhase.Began)
				{// Began
					List<GSTouchPerformer.Join> joins = new List<GSTouchPerformer.Join>();
					var castedPerformers = new List<GSTouchPerformer>();
					foreach(Camera cam in Camera.allCameras)
					{
						Vector3 pointWorld = cam.ScreenToWorldPoint(t.beganPositionTouch);
                        if (activeRoot != null)
                        {
                            // The callback returns false for inactive or paused children and true
                            // otherwise.
                            GSUtils.enumChilds(activeRoot, child =>
                            {
                                if (!child.gameObject.activeSelf)
                                {
                                    return false;
                                }

                                GSPauseObject pause = child.GetComponent<GSPauseObject>();
                                if (pause != null && pause.isPaused)
                                {
                                    return false;
                                }

                                GSTouchPerformer p = child.GetComponent<GSTouchPerformer>();
                                if (p != null)
                                {
                                    Vector3 localPoint = child.InverseTransformPoint(pointWorld);
                                    // castedPerformers records every performer under the point,
                                    // even inactive or handlerless ones. Only active performers
                                    // with a handler get a join, carrying this camera's culling
                                    // mask and the child's world z.
                                    if (p.isInTouchRegion(localPoint))
                                    {
                                        if (p.isActive && p.handler != null)
                                        {
                                            joins.Add(new GSTouchPerformer.Join(p, cam.cullingMask, child.position.z));
                                        }

                                        castedPerformers.Add(p);
                                    }
                                }

                                return true;
                            });
                        }
                    }

					// Ascending z, so the hit with the smallest z is offered touchBegan first and
					// sees the fewest earlier joins in the Same checks.
					joins.Sort(delegate(GSTouchPerformer.Join a, GSTouchPerformer.Join b){
						return a.z.CompareTo(b.z);
					});
					// Registered performers are added after the sorted hits without any hit test,
					// with mask 0 and z 0. This makes them receive touches anywhere, driven later
					// by the zero-mask loops.
					foreach(GSTouchPerformer p in performers)
					{
						if (p.isActive && !GSUtils.isTransformPaused(p.transform))
						{
							joins.Add(new GSTouchPerformer.Join(p, 0, 0));
						}
					}

					

					foreach(GSTouchPerformer.Join j in joins)
					{
						// Starts true and may be cleared through ref by any handler. Other mode
						// checks joins of touches already stored, while Same checks joins this
						// touch has already accepted. Each pair is asked in both directions, with
						// from or to left null.
						bool canDuplicate = true;
						foreach(GSTouch t2 in _touches)
						{
							foreach(GSTouchPerformer.Join join2 in t2.joins)
							{
								join2.performer.handler.touchDuplicate(null, j.performer, GSTouchPerformer.enTouchDuplicate.Other, ref canDuplicate);
								j.performer.handler.touchDuplicate(join2.performer, null, GSTouchPerformer.enTouchDuplicate.Other, ref canDuplicate);
							}
						}
						foreach(GSTouchPerformer.Join join2 in t.joins)
						{
							join2.performer.handler.touchDuplicate(null, j.performer, GSTouchPerformer.enTouchDuplicate.Same, ref canDuplicate);
							j.performer.handler.touchDuplicate(join2.performer, null, GSTouchPerformer.enTouchDuplicate.Same, ref canDuplicate);
						}
						if (canDuplicate && j.performer.handler.touchBegan(j.performer, t, castedPerformers.AsReadOnly()))
						{
							t.joins.Add(j);
						}
					}
					
					// A touch with no accepted join is never stored, so its later Moved and Ended
					// events find no fingerId match and are ignored.
					if (t.joins.Count > 0)
					{
						_touches.Add(t);
					}
				}
				else if (t.phase == TouchPhase.Stationary)
				{
					
				}
				else if (t.phase == TouchPhase.Moved)
				{// Moved
					
					foreach(GSTouch t2 in _touches)
					{
						if (t2.fingerId == t.fingerId)
						{
							// wasMoved latches once any camera sees the world-space distance from
							// the start reach about 0.07 units (squared 4.9e-3). Before that,
							// Moved events are not delivered at all.
							bool wasMoved = t2.wasMoved;
							if (!wasMoved)
							{
								foreach( Camera cam in Camera.allCameras)
								{
									Vector2 beganPositionWorld = cam.ScreenToWorldPoint(t2.beganPositionTouch);
									Vector2 positionWorld = cam.ScreenToWorldPoint(t.positionTouch);
									if ((positionWorld - beganPositionWorld).sqrMagnitude >= 4.9e-3f)
									{
										wasMoved = true;
										break;
									}
								}
								t2.wasMoved = wasMoved;
							}
							if (t2.wasMoved)
							{
								if (!t.checkMovePosition || t.positionTouch != t2.positionTouch)
								{
									t2.assign(t);
									
									foreach( Camera cam in Camera.allCameras)
									{
										// Built lazily at most once per camera, only when some
										// join on that camera wants rayCastMoved, and then reused
										// for the remaining joins. The hit test uses
										// t.beganPositionTouch.
										List<GSTouchPerformer> castedPerformers = null;
										foreach(GSTouchPerformer.Join join in t2.joins)
										{
                                            if (join.isCanceled) continue;
											
											// A join is notified for every camera whose culling
											// mask shares a bit with its own, so overlapping
											// cameras can call touchMoved more than once.
											if ((join.cullingMask & cam.cullingMask) != 0)
											{
												if (join.performer.rayCastMoved && castedPerformers == null)
												{
													castedPerformers = new List<GSTouchPerformer>();
													Vector3 pointWorld = cam.ScreenToWorldPoint(t.beganPositionTouch);
                                                    if (activeRoot != null)
                                                    {
                                                        GSUtils.enumChilds(activeRoot, child =>
                                                        {
                                                            if (!child.gameObject.activeSelf)
                                                            {
                                                                return false;
                                                            }

                                                            GSPauseObject pause =
                                                                child.GetComponent<GSPauseObject>();
                                                            if (pause != null && pause.isPaused)
                                                            {
                                                                return false;
                                                            }

                                                            GSTouchPerformer p =
                                                                child.GetComponent<GSTouchPerformer>();
                                                            if (p != null)
                                                            {
                                                                Vector3 localPoint = child.InverseTransformPoint(pointWorld);
                                                                if (p.isInTouchRegion(localPoint))
                                                                {
                                                                    castedPerformers.Add(p);
                                                                }
                                                            }

                                                            return true;
                                                        });
                                                    }
                                                }
												// Stays false unless some join on this camera built
												// the list; once it is built, every later join on
												// that camera is checked against it.
												bool isRayCast = false;
												if (castedPerformers != null)
												{
													isRayCast = castedPerformers.Contains(join.performer);
												}
												join.performer.handler.touchMoved(join.performer, t2, isRayCast);
											}
										}
									}
									// Zero-mask joins, such as those of registered performers,
									// never match a camera, so they get exactly one touchMoved per
									// pass here, with isRayCast false.
									foreach(GSTouchPerformer.Join join in t2.joins)
									{
                                        if (join.isCanceled) continue;

                                        if ((int)join.cullingMask == 0)
										{
											join.performer.handler.touchMoved(join.performer, t2, false);
										}
									}
								}
							}
						}
					}
				}
				else
				{// Ended
					// This branch takes every phase other than Began, Stationary and Moved, so a
					// Canceled touch is ended the same way as an Ended one.
					foreach(GSTouch t2 in _touches)
					{
						if (t2.fingerId == t.fingerId)
						{
							t2.assign(t);
							foreach( Camera cam in Camera.allCameras)
							{
								List<GSTouchPerformer> castedPerformers = null;
								foreach(GSTouchPerformer.Join join in t2.joins)
								{
                                    if (join.isCanceled) continue;

                                    if ((join.cullingMask & cam.cullingMask) != 0)
									{
										if (join.performer.rayCastEnded && castedPerformers == null)
										{
											castedPerformers = new List<GSTouchPerformer>();
											Vector3 pointWorld = cam.ScreenToWorldPoint(t.beganPositionTouch);
                                            if (activeRoot != null)
                                            {
                                                GSUtils.enumChilds(activeRoot, child =>
                                                {
                                                    if (!child.gameObject.activeSelf)
                                                    {
                                                        return false;
                                                    }

                                                    GSPauseObject pause = child.GetComponent<GSPauseObject>();
                                                    if (pause != null && pause.isPaused)
                                                    {
                                                        return false;
                                                    }

                                                    GSTouchPerformer p = child.GetComponent<GSTouchPerformer>();
                                                    if (p != null)
                                                    {
                                                        Vector3 localPoint = child.InverseTransformPoint(pointWorld);
                                                        if (p.isInTouchRegion(localPoint))
                                                        {
                                                            castedPerformers.Add(p);
                                                        }
                                                    }

                                                    return true;
                                                });
                                            }
                                        }
										bool isRayCast = false;
										if (castedPerformers != null)
										{
											isRayCast = castedPerformers.Contains(join.performer);
										}
										// Marking the join canceled before touchEnded means a
										// second matching camera skips it, and the prune below
										// then drops the join.
										join.isCanceled = true;
										join.performer.handler.touchEnded(join.performer, t2, isRayCast);
									}
								}
							}
							// Ends zero-mask joins once, after the camera loop, without a hit
							// test.
							foreach(GSTouchPerformer.Join join in t2.joins)
							{
                                if (join.isCanceled) continue;

                                if ((int)join.cullingMask == 0)
								{
									join.isCanceled = true;
									join.performer.handler.touchEnded(join.performer, t2, false);
								}
							}
						}
					}
				}
			}
		}
		else
		{
			// While touch input is disabled, every pass ends all remaining joins through reassign.
			this.cancelTouches(null, null);
		}
		
		// The index steps back after each RemoveAt so the element shifted into that slot is still
		// checked.
		for (int i = 0; i < _touches.Count; i++)
		{
			GSTouch t = _touches[i];
			for (int j = 0; j < t.joins.Count; j++)
			{
				if (t.joins[j].isCanceled)
				{
					t.joins.RemoveAt(j);
					j--;
				}
			}
			if (t.joins.Count <= 0)
			{
				_touches.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// Ends live joins whose performer is under parent and marks them canceled, so the next pass
	/// prunes them.
	/// </summary>
	public void cancelTouchesForParent(Transform parent)
	{
		foreach(GSTouch t in _touches)
		{
			foreach(GSTouchPerformer.Join join in t.joins)
			{
                if (join.isCanceled) continue;

                if (join.performer.transform.IsChildOf(parent))
				{
					join.isCanceled = true;
					join.performer.handler.touchEnded(join.performer, t, false);
				}
			}
		}
	}

	/// <summary>
	/// Ends every live join that matches the touch and handler filters, where null means any, and
	/// returns how many were ended. A touch not in _touches is still processed on its own. With no
	/// toPerformer the joins are canceled; otherwise each is handed over.
	/// </summary>
	public uint reassign(GSTouch touchReAssign, GSTouchPerformer.IHandler performerReAssign, GSTouchPerformer toPerformer)
	{
		uint count = 0;

		List<GSTouch> touches = touchReAssign == null || _touches.Contains(touchReAssign)
			? _touches
			: new List<GSTouch>(){touchReAssign};
		
		foreach(GSTouch t in touches)
		{
			foreach(GSTouchPerformer.Join join in t.joins)
			{
				if (join.isCanceled) continue;

				if (touchReAssign == null || t == touchReAssign)
				{
					if ((performerReAssign == null || join.performer.handler == performerReAssign))
					{
						if (toPerformer == null)
						{
							join.isCanceled = true;
						}
						// The old performer's handler is told first, before the join is pointed at
						// the new performer.
						join.performer.handler.touchEnded(
							join.performer,
							t,
							false
						);
						count++;
						if (toPerformer != null)
						{
							// The join keeps its old culling mask but takes the new performer's z.
							// The new handler gets touchBegan with an empty casted list, and the
							// join is canceled if it refuses.
							join.performer = toPerformer;
							join.z = toPerformer.transform.position.z;
							t._setReassign(t.positionTouch, 1);
							if (!join.performer.handler.touchBegan(
								toPerformer,
								t, 
								new List<GSTouchPerformer>().AsReadOnly()))
							{
								join.isCanceled = true;
							}
						}
					}

				}
			}
		}
		
		return count;
	}


	/// <summary>
	/// With both arguments null, every live join of every stored touch is ended and canceled.
	/// </summary>
	public uint cancelTouches(GSTouch touchCancel = null, GSTouchPerformer.IHandler performerHandler = null)
	{
		return this.reassign(touchCancel, performerHandler, null);
	}

	/// <summary>
	/// Matches on any join with this performer, including canceled joins that have not yet been
	/// pruned.
	/// </summary>
	public List<GSTouch> touchesForPerformer(GSTouchPerformer performer)
	{
		List<GSTouch> out_touches = new List<GSTouch>();
		foreach(GSTouch t in _touches)
		{
			if (GSUtils.contains(t.joins, delegate(GSTouchPerformer.Join join)
			{
				return join.performer == performer ? true : false;
			}))
			{
				out_touches.Add(t);
			}
		}
		return out_touches;
	}


}

/*
 * Moves its GameObject at constant speed toward an object, a position or along waypoints, one step
 * per frame in Update. Each start method replaces the previous target, and actionEndMove fires
 * after arrival.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GSMove : MonoBehaviour {

	[NonSerialized]
	public Action<GSMove> actionEndMove;
	
	[NonSerialized]
	bool isMoving_;
	public bool isMoving
	{
		get
		{
			return isMoving_;
		}
	}
	
	GameObject destinationObject;
	List<Vector3> destinationPath;

	public float speed;
	public bool rotate;
	
	void Update ()
	{
		if (isMoving_)
		{
			// When following an object, a one-point path is rebuilt from its current position
			// every frame.
			List<Vector3> path = destinationPath;
			if (destinationObject != null)
			{
				// A deactivated target ends the move and raises the end callback, after the stop, so
				// the callback can start a new move.
				if (!destinationObject.activeSelf)
				{
					stop ();
					if (actionEndMove != null)
					{
						actionEndMove (this);
					}
				}
				else
				{
					path = new List<Vector3> {
						destinationObject.transform.position
					};
				}
			}
			if (path != null)
			{
				// The frame's travel budget is spent along the path. Each waypoint that is reached
				// is removed and its distance subtracted, e.g. speed 5 and deltaTime 0.1 give 0.5,
				// a point 0.3 away is consumed, and the object then moves 0.2 toward the next. A
				// list given to moveByPath is emptied in place.
				float distance = speed * Time.deltaTime;
				Vector3 prevp = gameObject.transform.position;
				while (path.Count > 0)
				{
					Vector3 np = path[0];
					float mag = (np - prevp).magnitude;
					if (distance < mag)
					{
						transform.position = Vector3.MoveTowards(prevp, np, distance);
						if (rotate)
						{
							float angle = 180/Mathf.PI * Mathf.Atan2(np.y - transform.position.y, np.x - transform.position.x);		
							transform.eulerAngles = new Vector3 (0, 0, angle);   		
						}
						break;					
					}
					
					prevp = np;
					path.RemoveAt (0);
					distance -= mag;
				}
				
				if (path.Count == 0)
				{
					// Arrival snaps exactly onto the last waypoint reached.
					transform.position = prevp;
					stop ();
					if (actionEndMove != null)
					{
						actionEndMove (this);
					}
				}
			}
		}
	}
	
	public void moveToObject (GameObject gobject)
	{
		isMoving_ = true;
		destinationObject = gobject;
		destinationPath = null;
	}
	
	public void moveToPosition (Vector3 position)
	{
		isMoving_ = true;
		destinationObject = null;
		destinationPath = new List<Vector3> {
			position
		};
	}
	
	public void moveByPath (List<Vector3> path)
	{
		isMoving_ = true;
		destinationObject = null;
		destinationPath = path;		
	}
	
	public void stop ()
	{
		isMoving_ = false;
		destinationObject = null;
		destinationPath = null;
	}
}

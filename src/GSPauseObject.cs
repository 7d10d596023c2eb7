/*
 * Pauses subtrees with a counter kept only on the paused root; isPaused checks the object's own
 * counter and then every ancestor's, so pauses stack until each has a matching resume.
 */
using System;
using UnityEngine;

public class GSPauseObject : MonoBehaviour {	
	[NonSerialized]
	int pausedCounter;
	
	[SerializeField]
	public bool isSection;
	
	public bool isPaused
	{
		get
		{
			if (pausedCounter > 0)
			{
				return true;
			}
			for (Transform p = transform.parent; p != null; p = p.parent)
			{
				GSPauseObject lc = p.GetComponent<GSPauseObject> ();
				if (lc != null && lc.pausedCounter > 0)
				{
					return true;
				}
			}
			return false;
		}
	}
	
	public static void pause (Transform parent)
	{
		GSUtils.enumChilds (parent, delegate (Transform child) {
			GSPauseObject lc = child.GetComponent<GSPauseObject> ();
			if (lc != null)
			{
				// A nested isSection object returns false before any touch cancelling for it.
				if (lc.isSection && child != parent)
				{
					return false;
				}
				
				// Touches are cancelled only where the object's own counter is still zero.
				if (lc.pausedCounter == 0)				
				{
					GSTouchPerformer ltp = lc.GetComponent<GSTouchPerformer> ();
					if (ltp != null)
					{
						GSTouchManager.shared.cancelTouches (null, ltp.handler);
					}
				}
			}
			return true;
		});
		
		GSPauseObject pauseInParent = parent.GetComponent<GSPauseObject> ();
		if (pauseInParent != null)
		{
			pauseInParent.pausedCounter++;
		}
		else
		{
			Debug.LogError("CODE ERROR", parent.gameObject);				
		}
	}
	
	public static void resume (Transform parent)
	{
		GSPauseObject pauseInParent = parent.GetComponent<GSPauseObject> ();
		if (pauseInParent != null)
		{
			// The decrement has no lower bound, and cancelled touches are not restored.
			pauseInParent.pausedCounter--;
		}
		else
		{
			Debug.LogError("CODE ERROR", parent.gameObject);
		}
	}
}

using UnityEngine;
using GSAction;

//Manages the touch area of the banner
public class GSBanner : MonoBehaviour
{
	//Services
	private GSTouchPerformer _backgroundPerformer;									// touch performer of background
	private bool _isInited;															//banner is inited
	
		//Functions
	public bool IsInited()
	{
		return _isInited;
	}
	
	// Find componets and initialize banner. CALL THIS FUNCTION BEFORE USE ANY OTHER FUNCTIONS!!!
	public void Initialize()
	{
		//find background
		var background = transform.Find("bg");
		if (background != null)
		{
			// Without a touch performer on "bg" the banner stays not inited and the touch area is
			// never set.
			_backgroundPerformer = background.GetComponent<GSTouchPerformer>();
			//if touch performer not null - initialize banner
			if (_backgroundPerformer != null)
			{
				RecalculateTouchAreaSize();								//calculate size of background
				_isInited = true;									//banner is inited
			}
		}
	}
	

	/// <summary>
	/// Needs Initialize to have found the performer; called earlier, _backgroundPerformer is null.
	/// </summary>
	public void RecalculateTouchAreaSize()
	{
		//cast Vector3 from min bounds
		Vector2 bannerMin = _backgroundPerformer.GetComponent<MeshFilter>().sharedMesh.bounds.min;
		//cast Vector3 from max bounds
		Vector2 bannerMax = _backgroundPerformer.GetComponent<MeshFilter>().sharedMesh.bounds.max;
		//get positon of touch area
		_backgroundPerformer.boxCenter = Vector2.Lerp(bannerMin, bannerMax, 0.5f);
		//get size of the mesh
		_backgroundPerformer.boxSize = new Vector2(bannerMax.x - bannerMin.x, bannerMax.y - bannerMin.y);
	}
}

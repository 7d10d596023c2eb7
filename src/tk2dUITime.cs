using UnityEngine;

public static class tk2dUITime
{
	/// <summary>
	/// Holds 1/60 s until Init replaces it with Time.maximumDeltaTime.
	/// </summary>
	private static float _deltaTime = 1.0f / 60;
	private static double lastRealTime;
	
	public static float deltaTime {
		get {
			return _deltaTime;
		}
	}
	
	/// Initialize the class
	public static void Init() {
		lastRealTime = Time.realtimeSinceStartup;
		_deltaTime = Time.maximumDeltaTime;
	}
	
	/// Update is called once per frame, must be called from Update ()
	public static void Update()
	{
		float realTime = Time.realtimeSinceStartup;
		
		// This indicates we're in an editor only situation where Time.timeScale is false
		if (Time.timeScale < 0.001f) {
			// Paused clock: uses real time since the previous Update, at most 1/15 s (about
			// 0.067).
			_deltaTime = // Cap deltaTime to a framerate of 15 in the case of editor pauses
				Mathf.Min (1.0f / 15, (float)(realTime - lastRealTime));
		} else {
			// Undoes scaling, e.g. Time.deltaTime 0.01 at timeScale 0.5 gives 0.02.
			_deltaTime = Time.deltaTime / Time.timeScale;
		}
		lastRealTime = realTime;
	}
}

/*
 * Scene transitions are coordinated through shared static state. sceneLoad records the target
 * scene, marks the ending scene's popup as hiding, pauses it and fades its color mesh to opaque
 * before loading an intermediate scene. A GSSceneLoader component's Update then loads the recorded
 * target asynchronously and shows progress on a clipped sprite. The new scene calls sceneLoaded,
 * which fades its mesh out and marks it visible. A pending load blocks further sceneLoad calls
 * until a loader component is destroyed.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

public class GSSceneIdentifier
{
	public readonly string sceneName;
	public GSSceneIdentifier(string sceneName)
	{
		this.sceneName = sceneName;
	}
}

public class GSSceneLoader : MonoBehaviour {

	public interface IHandler : GSPopupManager.IHandler
	{
		GSColorMesh sceneLoaderColorMesh();
	}

	public const float fadeTime = 0.3f;

	/// <summary>
	/// Set by sceneLoaded and cleared by sceneLoad, so a second sceneLoaded without a sceneLoad in
	/// between is rejected.
	/// </summary>
	static GSSceneLoader.IHandler _activeScene;

	/// <summary>
	/// Non-null from sceneLoad until a loader component's OnDestroy, and Update reads its name.
	/// </summary>
	static GSSceneIdentifier _loadingScene = null;

	public static bool isEndingOrLoading
	{
		get {
			return _loadingScene != null;
		}
	}

	public static void sceneLoaded(GSSceneLoader.IHandler scene)
	{
		if (_activeScene != null)
		{
			Debug.LogWarning("not plan while loading scene");
			return;
		}
		
		_activeScene = scene;
		
		if (scene != null)
		{
			GSColorMesh cmesh = scene.sceneLoaderColorMesh();
			if (cmesh != null)
			{
				cmesh.gameObject.SetActive(true);
				GSPopupManager.shared.setVisibilityOf(scene, GSPopupManager.VisibilityState.Opening);
				
				AdsManagerOld.updateBannerVisible(true, false, false);
				
				// Alpha falls from 1 to 0 over fadeTime; at time01 0.25 it is 0.75.
				GSActionHelper.RunAction(scene.popupGetRoot(), new GSAction.Delegate(fadeTime, (GSAction.Delegate action,GameObject target) => {
					var color = cmesh.color;
					color.a = 1.0f - action.time01;
					cmesh.color = color;

					if (action.completed)
					{
						cmesh.gameObject.SetActive(false);
						GSPopupManager.shared.setVisibilityOf(scene, GSPopupManager.VisibilityState.Visible);
						
						AdsManagerOld.updateBannerVisible(true, false, false);
					}
				}, null));
			}
		}
	}
	
	public static void sceneLoad(	GSSceneIdentifier sceneIdentifier,
									string loadSceneName = "1_Load",
									GSSceneLoader.IHandler activeScene = null)
	{
		if (_loadingScene != null)
		{
			Debug.LogWarning(string.Format("actualy loading some other scene '{0}'", _loadingScene.sceneName));
			return;
		}

		// The registered scene wins; the parameter is used only when none is registered.
		var toEndScene = _activeScene == null ? activeScene : _activeScene;
		_activeScene = null;

		_loadingScene = sceneIdentifier;

		if (toEndScene != null)
		{
			GSPopupManager.shared.setVisibilityOf(toEndScene, GSPopupManager.VisibilityState.Hiding);
			
			AdsManagerOld.updateBannerVisible(true, false, false);
			
			GSPauseObject.pause(toEndScene.popupGetRoot().transform);
			
			var cmesh = toEndScene.sceneLoaderColorMesh();
			if (cmesh != null)
			{
				GSPauseObject.pause(GSPopupManager.shared.activeHandler.popupGetRoot().transform);
				
				cmesh.gameObject.SetActive(true);
				
				GSActionHelper.RunAction(toEndScene.popupGetRoot(), new GSAction.Delegate(fadeTime, (GSAction.Delegate action,GameObject target) => {
					var color = cmesh.color;
					// Alpha rises from 0 to 1, so the next scene loads only when the screen is
					// fully covered.
					color.a = action.time01;
					cmesh.color = color;
					
					if (action.completed)
					{
						SceneManager.LoadScene(loadSceneName);
					}
				}, null));
			}
			else
			{
				SceneManager.LoadScene(loadSceneName);
			}
		}
		else
		{
			// With no scene to end, the load happens at once with no fade.
			SceneManager.LoadScene(loadSceneName);
		}
	}

	AsyncOperation _asyncOperation;
	float _timer;
	bool _calctimer = true;

	[SerializeField]
	tk2dClippedSprite _clippedProgressSprite;
	[SerializeField]
	GameObject _sectionRoot;

	void OnDestroy()
	{
		// Clearing this lets the next sceneLoad proceed.
		_loadingScene = null;
	}

	// Update is called once per frame
	void Update ()
	{
		// The first frame starts the async load and needs _loadingScene set beforehand.
		if (null == _asyncOperation)
		{
			_asyncOperation = SceneManager.LoadSceneAsync(_loadingScene.sceneName);
		}

		if (_calctimer)
		{
			_timer += Time.deltaTime;

			// The section root appears once the timer has passed fadeTime while progress is still
			// below 0.2; until both hold, this is checked every frame.
			if (_timer >= fadeTime && _asyncOperation.progress < 0.2f)
			{
				if (_sectionRoot != null)
				{
					_sectionRoot.SetActive(true);
				}
				_calctimer = false;
			}
		}
			
		if (_clippedProgressSprite != null)
		{
			// Clip width follows progress, so 0.5 shows the left half of the sprite.
			_clippedProgressSprite.ClipRect = new Rect(0, 0, _asyncOperation.progress, 1.0f);
		}
	}
}

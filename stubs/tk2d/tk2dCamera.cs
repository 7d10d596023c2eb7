// Stand-in for 2D Toolkit's camera, its settings, resolution override and camera anchor (the asset
// is not available): sets the UnityEngine Camera beside it to an orthographic view of
// orthographicPixelsPerMeter pixels per unit, scaled from the native resolution to the screen.
using UnityEngine;

[System.Serializable]
public class tk2dCameraSettings
{
    public float orthographicPixelsPerMeter = 100;
}

[System.Serializable]
public class tk2dCameraResolutionOverride
{
    // XFill (this game's own mode): between fitting the whole native area and filling the screen, by fillConvergence.
    public enum AutoScaleMode { None = 0, FitWidth = 1, Fill = 7, XFill = 100 }

    public AutoScaleMode autoScaleMode = AutoScaleMode.None;
    public float fillConvergence;
}

public class tk2dCamera : MonoBehaviour
{
    public int nativeResolutionWidth = 960;
    public int nativeResolutionHeight = 640;
    [SerializeField] tk2dCameraSettings cameraSettings = new tk2dCameraSettings();
    [SerializeField] tk2dCameraResolutionOverride resolutionOverride = new tk2dCameraResolutionOverride();
    [SerializeField] float zoomFactor = 1;
    Rect _screenExtents;

    public tk2dCameraSettings CameraSettings { get { return cameraSettings; } }
    public tk2dCameraResolutionOverride CurrentResolutionOverride { get { return resolutionOverride; } }
    public float ZoomFactor { get { return zoomFactor; } set { zoomFactor = Mathf.Max(0.01f, value); } }

    // The visible area in world units, relative to the camera's position.
    public Rect ScreenExtents { get { return _screenExtents; } }

    // Screen pixels per native pixel.
    float Scale(float width, float height)
    {
        float sx = width / nativeResolutionWidth, sy = height / nativeResolutionHeight;
        switch (resolutionOverride.autoScaleMode)
        {
            case tk2dCameraResolutionOverride.AutoScaleMode.FitWidth: return sx;
            case tk2dCameraResolutionOverride.AutoScaleMode.Fill: return Mathf.Max(sx, sy);
            case tk2dCameraResolutionOverride.AutoScaleMode.XFill: return Mathf.Lerp(Mathf.Min(sx, sy), Mathf.Max(sx, sy), resolutionOverride.fillConvergence);
            default: return 1;
        }
    }

    public void UpdateCameraMatrix()
    {
        float width = Screen.width, height = Screen.height;
        float unitsPerPixel = 1 / (Scale(width, height) * cameraSettings.orthographicPixelsPerMeter * zoomFactor);
        _screenExtents = new Rect(-width * unitsPerPixel / 2, -height * unitsPerPixel / 2, width * unitsPerPixel, height * unitsPerPixel);
        Camera cam = GetComponent<Camera>();
        if (cam != null)
        {
            cam.orthographic = true;
            cam.orthographicSize = _screenExtents.height / 2;
        }
    }

    void OnEnable()
    {
        UpdateCameraMatrix();
    }

    // Unity's tk2dCamera does this before each frame is drawn (OnPreCull).
    void LateUpdate()
    {
        UpdateCameraMatrix();
    }
}

public class tk2dCameraAnchor : MonoBehaviour
{
    public tk2dBaseSprite.Anchor AnchorPoint = tk2dBaseSprite.Anchor.UpperLeft;
    public Vector2 AnchorOffsetPixels;
    public Camera AnchorCamera;

    // Places the object at its anchor point of the camera's visible area, plus the offset in native pixels.
    public void ForceUpdateTransform()
    {
        tk2dCamera cam = AnchorCamera == null ? null : AnchorCamera.GetComponent<tk2dCamera>();
        if (cam == null)
        {
            return;
        }
        Rect r = cam.ScreenExtents;
        int a = (int)AnchorPoint;
        float x = a % 3 == 0 ? r.xMin : a % 3 == 1 ? r.center.x : r.xMax;
        float y = a / 3 == 0 ? r.yMin : a / 3 == 1 ? r.center.y : r.yMax;
        float ppm = cam.CameraSettings.orthographicPixelsPerMeter;
        Vector3 c = AnchorCamera.transform.position;
        transform.position = new Vector3(c.x + x + AnchorOffsetPixels.x / ppm, c.y + y + AnchorOffsetPixels.y / ppm, transform.position.z);
    }
}

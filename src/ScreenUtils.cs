/*
 * Screen queries for orientation, safe area and aspect ratio; Init works out the aspect once and
 * caches it in static fields.
 */
using UnityEngine;

public static class ScreenUtils
{
    public enum TypeOfMobileDevice
    {
        Phone = 0,
        Phone16x9,
        LongPhone,
        Tablet,
        Phone5
    }

    public static bool IsLandscape
    {
        get { return Screen.width > Screen.height; }
    }

    /// <summary>
    /// Returns only Phone16x9 or Tablet, depending on whether GameUtils reports "phone". It asks
    /// again on every call instead of reading _deviceType.
    /// </summary>
    public static TypeOfMobileDevice DeviceType
    {
        get
        {
            Init();
            return GameUtils.GetDeviceType() == "phone" ? TypeOfMobileDevice.Phone16x9 : TypeOfMobileDevice.Tablet;
        }
    }

    public static float Aspect
    {
        get 
        {
            Init();
            return _screenAspect; 
        }
    }

    public static bool IsSafeArea
    {
        get { return (Screen.safeArea.x > 0.01f || Screen.safeArea.y > 0.01f); }
    }

    /// <summary>
    /// Returns the larger of the safe area's x and y offsets.
    /// </summary>
    public static float BottomSafeArea
    {
        get
        {
            Rect safe = Screen.safeArea;
            return safe.x > safe.y ? safe.x : safe.y;
        }
    }

    #region Private part

    static ScreenUtils.TypeOfMobileDevice _deviceType;
    /// <summary>
    /// -1 means not yet computed; Init does its work only while this is not positive.
    /// </summary>
    static float _screenAspect = -1f;

    static void Init()
    {
        if (_screenAspect > 0f)
            return;

        // The result is at least 1 in either orientation: 1080x1920 and 1920x1080 both give about
        // 1.78.
        _screenAspect = Screen.height / (float)Screen.width;
        if(_screenAspect < 1f) _screenAspect = 1f / _screenAspect;

        _deviceType = GameUtils.GetDeviceType() == "phone" ? TypeOfMobileDevice.Phone16x9 : TypeOfMobileDevice.Tablet;
    }

    #endregion
}

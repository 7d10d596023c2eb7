/*
 * Receives ad callbacks through public methods named after the events. While an interstitial is
 * open it sets the static BlockInput flag. The other callbacks only write to the log.
 */
using System;
using UnityEngine;
using CalroRex;

public class AdvtAndroidPlugin : MonoBehaviour {
    [NonSerialized]
    public bool showLog= false;

    /// <summary>
    /// True between OnInterstitialOpen and OnInterstitialClose. If the close callback never comes,
    /// it stays true.
    /// </summary>
    public static bool BlockInput = false;

    private void Awake()
    {
        UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
    }

    public void OnInterstitialOpen()
    {
        BlockInput = true;
        Debug.Log("Ad opened");
    }

    public void OnInterstitialClose()
    {
        BlockInput = false;
        Debug.Log("Ad closed");
    }

    public void OnBannerShow()
    {
        Debug.Log("banner show");
    }

    public void OnBannerHide()
    {
        Debug.Log("banner hide");
    }

    public void OnBannerFsClosed()
    {
        Debug.Log("OnBannerFsClosed");
    }

    public void OnBannerFsOpened()
    {
        Debug.Log("OnBannerFsOpened");
    }

    public void OnNoInterstitialAvailable()
    {
        Debug.Log("OnNoInterstitialAvailable");
    }

    /// <summary>
    /// NonSerialized keeps showLog out of the inspector, so it stays false unless code sets it.
    /// </summary>
    public void LogMessage(string msg)
    {
        if (showLog)
        {
            Debug.Log(msg);
        }
    }
}

/*
 * Tracks whether a subscription is owned and which subscription test group the player is in,
 * keeping both in static fields backed by PlayerPrefs. The owned flag is read lazily on first
 * access and counts only when the stored value is 1 and the group is one of the two subscription
 * groups. Setting the flag persists it, then either turns off the banner through the scene's
 * Processor or re-caches rewarded ads. In both cases it raises SubsStateChanged with the new
 * value.
 */
using System;
using UnityEngine;

public class PuzzlesAbSubscriptionManager
{
    public static event Action<bool> SubsStateChanged;
    
    public static AbSubscribtionKey SubsGroup { get { return _subsGroup;  } set { _subsGroup = value; } }
    public static bool IsSubsGroup { get { return SubsGroup == AbSubscribtionKey.ab_subs_1screen || SubsGroup == AbSubscribtionKey.ab_subs_2screens; } }

    public static bool IsSubsBought
    {
        get
        {
            // -1 means the value has not been loaded yet, so the first read loads it and also
            // notifies listeners.
            if (_subsValue == -1)
            {
                _subsValue = PlayerPrefs.GetInt(SUBS_KEY, 0);
                // For example, a stored value of 1 with SubsGroup set to ab_subs_off yields false.
                _isSubsBought = _subsValue == 1 && IsSubsGroup;
                OnSubsStateChanged();
            }
            return _isSubsBought;
        }

        set
        {
            // Assigning the current value returns without saving or raising the event.
            if (_isSubsBought == value)
            {
                return;
            }
            _isSubsBought = value;
            
            _subsValue = _isSubsBought ? 1 : 0;
            PlayerPrefs.SetInt(SUBS_KEY, _subsValue);

            if (_isSubsBought)
            {
                var processor = GameObject.FindObjectOfType<MainScene.Processor>();
                if (processor != null)
                {
                    processor.CheckBanner(false);
                }
            }
            if (!_isSubsBought)
            {
                if (AdsManagerOld.shared != null)
                {
                    AdsManagerOld.shared.rewardedCache();
                }
                AdsManagerSingleton.adsManager.CacheRewarded();
            }

            OnSubsStateChanged();
        }
    }
    
    private static string CurrentGroup
    {
        get
        {
            // Null marks the value as not yet loaded. After the first read it is cached, and it is
            // an empty string when nothing was saved.
            if (_currentGroup == null)
            {
                _currentGroup = PlayerPrefs.GetString(SUB_TEST_KEY, string.Empty);
            }
            return _currentGroup;
        }

        set
        {
            _currentGroup = value;
            PlayerPrefs.SetString(SUB_TEST_KEY, _currentGroup);
        }
    }

    private static string PossibleGroup
    {
        get
        {
            if (_possibleGroup == null)
            {
                _possibleGroup = PlayerPrefs.GetString(SUB_TEST_POSSIBLE_KEY, string.Empty);
            }
            return _possibleGroup;
        }

        set
        {
            _possibleGroup = value;
            PlayerPrefs.SetString(SUB_TEST_POSSIBLE_KEY, _possibleGroup);
        }
    }

    public static void InitAbGroup()
    {
        // Runs at most once per process.
        if (_isInited)
        {
            return;
        }

        _isInited = true;
        
        var ab = AdsManagerOld.shared.getABGroup(SUB_TEST);
        var currentGroup = CurrentGroup;

        // After this call the player is in ab_subs_off, so IsSubsGroup is false.
        SubsGroup = AbSubscribtionKey.ab_subs_off;
    }

    private static void OnSubsStateChanged()
    {
        // The event is null when it has no subscribers.
        if (SubsStateChanged != null)
        {
            SubsStateChanged(_isSubsBought);
        }
    }

    private const string SUBS_KEY = "Subs_Generated";
    private static int _subsValue = -1;
    
    private const string SUB_TEST_KEY = "subs_test_group";
    private const string SUB_TEST_POSSIBLE_KEY = "subs_test_possible_group";
    private const string SUB_TEST = "subs_test";

    private static string _currentGroup;
    private static string _possibleGroup;

    private static bool _isInited = false;

    private static bool _isSubsBought = false;

    private static AbSubscribtionKey _subsGroup;
}

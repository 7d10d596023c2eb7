/*
 * Shared constants and enums. PlayerPrefsKeys holds string keys, and the enums cover picture state
 * and type, audio sub-item picking, the ab_subs variants and puzzle events.
 */
using System;
using UnityEngine;
using Assets.SimpleAndroidNotifications.Enums;

/// <summary>
/// The string values, not the constant names, are what gets looked up, so changing a value loses
/// access to data saved under the old string.
/// </summary>
public static class PlayerPrefsKeys
{
    public const string backgroundNumber = "background_number";
    public const string TimesUnlockedInner = "times_unlocked_inner";
    public const string IS_TRIAL_USED = "IsTrialUsed";
    public const string START_SUBS_SCRENN_SHOWN = "StartSubsScreenShown";
    public const string TIMES_UNLOCKED_REWARDED = "times_unlocked_rewarded";
    public const string APP_DID_ENTER_BACKGROUND = "applicationDidEnterBackground";
} 

public enum enPictureState
{
    /// <summary>
    /// Numbering starts at 1, so downloaded is 2, active 3 and fails 4, and no member has the value
    /// 0.
    /// </summary>
    none = 1,
    downloaded,
    active,
    fails
}

public enum AudioPickSubItemMode
{
    Disabled,
    Random,
    RandomNotSameTwice,
    Sequence,
    SequenceWithRandomStart,
    AllSimultaneously,
    TwoSimultaneously,
    StartLoopSequenceWithFirst,
    RandomNotSameTwiceOddsEvens
}
public enum enPictureType
{
    picture = 1,
    camera,
    library,
    facebook,
    daily,
    picture_inapp
}
public enum AbSubscribtionKey
{
    ab_subs_off,
    ab_subs_1screen, 
    ab_subs_2screens, 
    ab_subs_unlim,
    ab_subs_out
}

public enum GPuzzleEvent
{
    g_puzzle_match = 0,
    g_puzzle_dragOut,
    g_puzzle_inPlace
}

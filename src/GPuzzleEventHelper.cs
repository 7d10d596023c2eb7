/*
 * Logs a puzzle event at most once per save id, remembering that it was sent with a PlayerPrefs
 * flag keyed by the event name and save id.
 */
using UnityEngine;

public static class GPuzzleEventHelper
{
    public static void TryToSendEventIfItsAvailable(int saveId, GPuzzleEvent gPuzzleEvent)
    {
        var key = gPuzzleEvent + "_" + saveId;
        var logged = PlayerPrefs.GetInt(key) == 1;

        if (logged)
        {
            return;
        }
        
        TALNOZOEvent.create(gPuzzleEvent.ToString()).log();
        
        PlayerPrefs.SetInt(key, 1);
        PlayerPrefs.Save();
    }
}

// Stand-in for the Audio Toolkit's AudioController and AudioObject (the asset is not available):
// there are no clips, so a sound is written to the log and its AudioObject ends with the frame.
using System.Collections.Generic;
using UnityEngine;

public class AudioObject : MonoBehaviour
{
    internal static readonly List<AudioObject> playing = new List<AudioObject>();

    public string audioID { get; internal set; }

    void OnDestroy()
    {
        playing.Remove(this);
    }
}

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    static AudioObject Begin(string audioID, string how)
    {
        Debug.Log("[Audio] play " + audioID + how);
        AudioObject audio = new GameObject("AudioObject " + audioID).AddComponent<AudioObject>();
        audio.audioID = audioID;
        AudioObject.playing.Add(audio);
        Object.Destroy(audio.gameObject);
        return audio;
    }

    public static AudioObject Play(string audioID)
    {
        return Begin(audioID, "");
    }

    public static AudioObject PlayAfter(string audioID, AudioObject playingAudio, float deltaDelay, float volume, float startTime)
    {
        return Begin(audioID, " after " + playingAudio.audioID + " +" + deltaDelay + "s, volume " + volume + ", from " + startTime + "s");
    }

    // True when a sound with this id was playing.
    public static bool Stop(string audioID, float fadeOutLength)
    {
        bool found = false;
        foreach (AudioObject audio in AudioObject.playing.ToArray())
        {
            if (audio.audioID == audioID)
            {
                found = true;
                AudioObject.playing.Remove(audio);
                Object.Destroy(audio.gameObject);
            }
        }
        if (found)
        {
            Debug.Log("[Audio] stop " + audioID);
        }
        return found;
    }
}

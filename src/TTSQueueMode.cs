/*
 * Declares two queue modes: Flush as 0 and Add as 1.
 */
using UnityEngine; 
 
public enum TTSQueueMode 
{ 
    Flush = 0, 
    Add 
} 

/*
 * Holds the state of one finger's touch across frames: phase, screen positions, tap count, the
 * performers joined to it and a short history of movement deltas. A fresh GSTouch carrying one
 * delta is merged into the stored one through assign. assign keeps only recent deltas, so v0
 * reports recent velocity. World positions are converted on demand through the given camera or
 * Camera.main.
 */
using UnityEngine;
using System.Collections.Generic;
using GSActionTargets;

public class GSTouch
{
    public TouchPhase phase    { get; private set; }
    public int fingerId        { get; private set; }
    public int tapCount        { get; private set; }
    public bool checkMovePosition { get; private set; }

    public Vector2 beganPositionTouch { get; private set; }
    public Vector2 positionTouch { get; private set; }

    public Vector3 beganPositionWorld(Camera cam = null)
    {
        return (cam == null ? Camera.main : cam).ScreenToWorldPoint(beganPositionTouch);
    }

    public Vector3 positionWorld(Camera cam = null)
    {
        return (cam == null ? Camera.main : cam).ScreenToWorldPoint(positionTouch);
    }
    
    struct DeltaItem
    {
        public Vector2 position;
        public float time;
    }
    /// <summary>
    /// Delta samples, oldest first; assign trims them so the retained time stays below 0.2 s.
    /// </summary>
    List<DeltaItem> _deltas = new List<DeltaItem>();
    public float deltaTime;
    public bool wasMoved;
    
    /// <summary>
    /// Overrides the start position and tap count; assign changes the tap count but leaves the
    /// start position alone.
    /// </summary>
    public void _setReassign(Vector2 beganPositionTouch, int tapCount)
    {
        this.beganPositionTouch = beganPositionTouch;
        this.tapCount = tapCount;
    }

    public readonly List<GSTouchPerformer.Join> joins = new List<GSTouchPerformer.Join>();

    public GSTouch(TouchPhase phase, int fingerId, Vector2 positionTouch, bool checkMovePosition, int tapCount, Vector2 deltaPosition, float deltaTime)
    {
        this.phase = phase;
        this.checkMovePosition = checkMovePosition;
        // The start position is the first position seen and is kept by assign.
        this.beganPositionTouch = positionTouch;
        this.positionTouch = positionTouch;
        this.fingerId = fingerId;
        this.tapCount = tapCount;        

        this.deltaTime = deltaTime;
        _deltas.Add(new DeltaItem() { position = deltaPosition, time = deltaTime });
    }

    public void assign(GSTouch touch)
    {
        phase       = touch.phase;
        checkMovePosition = touch.checkMovePosition;
        this.positionTouch = touch.positionTouch;
        tapCount    = touch.tapCount;

        // deltaTime keeps growing for the whole touch, even when the delta merge below is skipped.
        deltaTime += touch.deltaTime;
        if (touch._deltas.Count == 1)
        {
            _deltas.Add(new DeltaItem() { position = touch._deltas[0].position, time = touch._deltas[0].time });
            float curTime = 0;
            // Walks from newest to oldest summing times; at the first sample where the sum reaches
            // 0.2, that sample and every older one are dropped. Example: times 0.1, 0.1, 0.1, 0.05
            // sum to 0.05, 0.15, 0.25 from the end, so the first two are removed, leaving 0.15 s.
            for (int i = _deltas.Count - 1; i >= 0; --i)
            {
                curTime += _deltas[i].time;
                if (i < _deltas.Count && curTime >= 0.2f )
                {
                    _deltas.RemoveRange(0, i + 1);
                    break;
                }
            }
        }
        else
        {
            Debug.LogError("ERROR: assign touch");
        }
    }

    public bool containsPerformer(Transform tr)
    {
        foreach (var j in joins)
        {
            if (j.performer.transform == tr)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Average velocity over the retained window: summed deltas divided by summed time. Example:
    /// (3, 0) over 0.1 s and (2, 0) over 0.05 s give about (33.3, 0); zero total time yields zero.
    /// </summary>
    public Vector2 v0()
    {
        Vector2 result = Vector2.zero;
        float time = 0.0f;
        foreach(var item in _deltas)
        {
            result += item.position;
            time += item.time;
        }

        if (time <= 0)
        {
            return Vector2.zero;
        }
        return result / time;
    }
}

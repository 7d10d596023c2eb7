using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One finger pans transformPinch, two fingers zoom it about their midpoint.
/// Scale and position are local to its parent and pass the handler's limit before they are set.
/// </summary>
public class TouchPincher
{
    public interface IHandler
    {
        void pincherLimit(TouchPincher pincher, ref float scale, ref Vector2 position);
        void pincherPositioned(TouchPincher pincher, float scale, Vector2 position);
        void pincherFailedStartZoom(TouchPincher pincher);
    }

    public IHandler handler;
    public Transform transformPinch;
    public bool isPanEnabled = true;
    public bool isZoomEnabled = true;

    private readonly List<GSTouch> _touches = new List<GSTouch>();
    private readonly Vector2[] _startPoints = new Vector2[2];
    private float _startScale;
    private Vector2 _startPosition;

    /// <summary>
    /// Takes at most two fingers; a second one while zoom is off is refused and reported.
    /// </summary>
    public bool touchBegan(GSTouch touch)
    {
        if (_touches.Count >= 2) return false;
        if (_touches.Count == 1 && !isZoomEnabled)
        {
            if (handler != null) handler.pincherFailedStartZoom(this);
            return false;
        }
        _touches.Add(touch);
        refresh();
        return true;
    }

    public void touchMoved(GSTouch touch)
    {
        if (!_touches.Contains(touch)) return;
        float scale = _startScale;
        Vector2 position = _startPosition;
        if (_touches.Count == 1)
        {
            if (!isPanEnabled) return;
            position += _point(_touches[0]) - _startPoints[0];
        }
        else
        {
            Vector2 a = _point(_touches[0]), b = _point(_touches[1]);
            float d0 = (_startPoints[1] - _startPoints[0]).magnitude;
            if (d0 > 0) scale *= (b - a).magnitude / d0;
            // The content point under the starting midpoint stays under the current midpoint.
            Vector2 m0 = (_startPoints[0] + _startPoints[1]) * 0.5f;
            position = (a + b) * 0.5f - (m0 - _startPosition) * (scale / _startScale);
        }
        if (handler != null) handler.pincherLimit(this, ref scale, ref position);
        transformPinch.localScale = new Vector3(scale, scale, transformPinch.localScale.z);
        transformPinch.localPosition = new Vector3(position.x, position.y, transformPinch.localPosition.z);
        if (handler != null) handler.pincherPositioned(this, scale, position);
    }

    public void touchEnded(GSTouch touch)
    {
        if (_touches.Remove(touch)) refresh();
    }

    /// <summary>
    /// Starts the gesture again from the transform's present scale and position.
    /// </summary>
    public void refresh()
    {
        _startScale = transformPinch.localScale.x;
        _startPosition = transformPinch.localPosition;
        for (int i = 0; i < _touches.Count; i++) _startPoints[i] = _point(_touches[i]);
    }

    private Vector2 _point(GSTouch touch)
    {
        Vector3 world = touch.positionWorld(null);
        Transform parent = transformPinch.parent;
        return parent != null ? (Vector2)parent.InverseTransformPoint(world) : (Vector2)world;
    }
}

/*
 * Spins the referenced transform about Z each frame at _speed degrees per second; the angle
 * decreases over time and is wrapped into the range 0 to 360.
 */
using UnityEngine;

public class RotateComponent : MonoBehaviour
{
    [SerializeField]
    private Transform _trRotate;

    private float _angle;

    [SerializeField]    
    private float _speed = 360f;

    private void Update()
    {
        _angle -= Time.deltaTime * _speed;
        while (_angle >= 360f) _angle -= 360f;
        while (_angle < 0f) _angle += 360f;

        _trRotate.localEulerAngles = new Vector3(0f, 0f, _angle);
    }
}

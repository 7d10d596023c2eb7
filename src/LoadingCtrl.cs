/*
 * Spins a transform in discrete 30-degree steps, advancing the angle by _speed degrees per second
 * and wrapping it into the range 0 to 360.
 */
using UnityEngine;

public class LoadingCtrl : MonoBehaviour 
{
    [SerializeField]
    private Transform _trRotate;
    
    private float _angle;
    [SerializeField]
    private float _speed = 360f;

    private void Update()
    {
        _angle += Time.deltaTime * _speed;

        while (_angle >= 360f)
        {
            _angle -= 360f;
        }

        // Snaps to whole 30-degree steps; for example, an angle of 75 gives step 2 and a z
        // rotation of -60.
        _trRotate.localEulerAngles = new Vector3(0, 0, -(int)(_angle / 30) * 30);
    }
}

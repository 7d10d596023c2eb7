/*
 * Animates one Vector3 property of a game object over time: position, local scale, or Euler
 * rotation. Transform handles the timing through the base process and update, while each subclass
 * only reads and writes its property through getCurrentState and setCurrentState. In Absolute
 * mode, each step moves the current value toward _direction as a target. In Relative mode, it adds
 * the share of _direction that matches this step's deltaTime01. A mask limits which axes change,
 * and reinit captures a start value, which Rotation uses.
 */
using System;
using UnityEngine;

namespace GSAction
{
    public abstract class Transform : Action
    {
        /// <summary>
        /// The target value in Absolute mode, and the total change in Relative mode.
        /// </summary>
        public Vector3 _direction;
        protected Vector3 _start = Vector3.zero;
        protected bool _local;

        /// <summary>
        /// Axes whose bit is clear are left as they are.
        /// </summary>
        protected DirectionMask _mask;
        protected DirectionMode _mode;

        public Transform(float duration, DirectionMode mode, Vector3 direction, bool local)
        {
            _duration = duration;
            _mode = mode;
            _direction = direction;
            _local = local;
            // The Vector3 form affects all three axes.
            _mask = DirectionMask.XYZ;
        }

        public Transform(float duration, DirectionMode mode, Vector2 directionXY, bool local)
        {
            _duration = duration;
            _mode = mode;
            _direction = new Vector3(directionXY.x, directionXY.y, 0);
            _local = local;
            // The Vector2 form leaves z out of the mask, so z never changes.
            _mask = DirectionMask.XY;
        }

        public Transform(float duration, DirectionMode mode, float direction, DirectionMask mask, bool local)
        {
            _duration = duration;
            _mode = mode;
            // One scalar copied to every axis, with the mask choosing which axes it applies to, as
            // in a uniform scale.
            _direction = new Vector3(direction, direction, direction);
            _local = local;
            _mask = mask;
        }

        override public void reinit(GameObject target)
        {
            base.reinit(target);
            // Passing asis as true makes Rotation return raw angles, because its adjustment step
            // uses _start, which is being set here.
            _start = getCurrentState(target, true);
        }

        override public void update(GameObject target)
        {
            switch (_mode)
            {
                case DirectionMode.Absolute:
                    Vector3 current = getCurrentState(target, false);
                    // Reads the live value each step and closes the remaining gap in proportion to
                    // the remaining time. With duration 2, last modified time 0.5, modified time
                    // now 1.0, current x 1 and target x 4, the result is 1 + 3 / 1.5 × 0.5 = 2.
                    // When the previous step already reached the duration, the target is used
                    // directly, which avoids dividing by zero.
                    Vector3 to = (_lastModifiedProgressedTime == _duration) ? _direction : (current + (_direction - current) / (_duration - _lastModifiedProgressedTime) * (_modifiedProgressedTime - _lastModifiedProgressedTime));
                    // Axes that are masked off keep their current value.
                    if ((_mask & DirectionMask.X) != DirectionMask.X)
                    {
                        to.x = current.x;
                    }
                    if ((_mask & DirectionMask.Y) != DirectionMask.Y)
                    {
                        to.y = current.y;
                    }
                    if ((_mask & DirectionMask.Z) != DirectionMask.Z)
                    {
                        to.z = current.z;
                    }
                    setCurrentState(target, to);
                    break;
                case DirectionMode.Relative:
                    Vector3 delta = Vector3.zero;
                    if ((_mask & DirectionMask.X) == DirectionMask.X)
                    {
                        delta.x = _direction.x;
                    }
                    if ((_mask & DirectionMask.Y) == DirectionMask.Y)
                    {
                        delta.y = _direction.y;
                    }
                    if ((_mask & DirectionMask.Z) == DirectionMask.Z)
                    {
                        delta.z = _direction.z;
                    }
                    // Adds only this step's share of the change. For example, a total x change of
                    // 6 with deltaTime01 0.25 adds 1.5 onto the live value.
                    setCurrentState(target, getCurrentState(target, false) + delta * deltaTime01);
                    break;
            }
        }

        /// <summary>
        /// asis matters only to Rotation; Position and Scale ignore it.
        /// </summary>
        abstract protected Vector3 getCurrentState(GameObject target, bool asis);
        abstract protected void setCurrentState(GameObject target, Vector3 value);
    }

    /// <summary>
    /// Moves localPosition or world position, depending on local.
    /// </summary>
    public class Position : Transform
    {
        public Position(float duration, DirectionMode mode, Vector3 direction, bool local) : base(duration, mode, direction, local)
        {
        }

        public Position(float duration, DirectionMode mode, Vector2 directionXY, bool local) : base(duration, mode, directionXY, local)
        {
        }

        public Position(float duration, DirectionMode mode, float direction, DirectionMask mask, bool local) : base(duration, mode, direction, mask, local)
        {
        }

        protected override Vector3 getCurrentState(GameObject target, bool asis)
        {
            return _local ? target.transform.localPosition : target.transform.position;
        }

        protected override void setCurrentState(GameObject target, Vector3 value)
        {
            if (_local)
            {
                target.transform.localPosition = value;
            }
            else
            {
                target.transform.position = value;
            }
        }
    }

    /// <summary>
    /// Always works on localScale, so its constructors pass local as true.
    /// </summary>
    public class Scale : Transform
    {
        public Scale(float duration, DirectionMode mode, Vector3 direction) : base(duration, mode, direction, true)
        {
        }

        public Scale(float duration, DirectionMode mode, Vector2 directionXY) : base(duration, mode, directionXY, true)
        {
        }

        public Scale(float duration, DirectionMode mode, float direction, DirectionMask mask) : base(duration, mode, direction, mask, true)
        {
        }

        protected override Vector3 getCurrentState(GameObject target, bool asis)
        {
            return target.transform.localScale;
        }

        protected override void setCurrentState(GameObject target, Vector3 value)
        {
            target.transform.localScale = value;
        }
    }

    /// <summary>
    /// Animates local or world Euler angles.
    /// </summary>
    public class Rotation : Transform
    {
        public Rotation(float duration, DirectionMode mode, Vector3 direction, bool local) : base(duration, mode, direction, local)
        {
        }

        public Rotation(float duration, DirectionMode mode, Vector2 directionXY, bool local) : base(duration, mode, directionXY, local)
        {
        }

        public Rotation(float duration, DirectionMode mode, float direction, DirectionMask mask, bool local) : base(duration, mode, direction, mask, local)
        {
        }

        protected override Vector3 getCurrentState(GameObject target, bool asis)
        {
            Vector3 euler = _local ? target.transform.localEulerAngles : target.transform.eulerAngles;
            if (asis)
            {
                // Raw angles are returned for the start capture in reinit.
                return euler;
            }

            // Each axis goes through GSUtils.normalizeAngle with the start and direction values,
            // both when reading here and when writing in setCurrentState.
            euler.x = GSUtils.normalizeAngle(euler.x, _start.x, _direction.x);
            euler.y = GSUtils.normalizeAngle(euler.y, _start.y, _direction.y);
            euler.z = GSUtils.normalizeAngle(euler.z, _start.z, _direction.z);

            return euler;
        }

        protected override void setCurrentState(GameObject target, Vector3 value)
        {
            value.x = GSUtils.normalizeAngle(value.x, _start.x, _direction.x);
            value.y = GSUtils.normalizeAngle(value.y, _start.y, _direction.y);
            value.z = GSUtils.normalizeAngle(value.z, _start.z, _direction.z);

            if (_local)
            {
                target.transform.localEulerAngles = value;
            }
            else
            {
                target.transform.eulerAngles = value;
            }
        }
    }
}

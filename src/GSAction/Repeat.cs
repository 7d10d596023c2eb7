/*
 * Runs one child action a fixed number of times, or endlessly when times is FOREVER, by driving
 * the child's clock directly instead of going through the base update. The duration is the child's
 * duration times the count, or 0 for FOREVER. Each finished loop steps the child to its end and
 * then reinit restarts it.
 */
using System;
using UnityEngine;

namespace GSAction
{
    public class Repeat : Action
    {
        public static readonly uint FOREVER = uint.MaxValue;

        Action _action;
        uint _times;
        uint _loop;

        public Repeat(Action action, uint times)
        {
            _action = action;
            _times = times;

            _duration = (_times == FOREVER) ? 0 : action.duration * _times;
        }

        override public void reinit(GameObject target)
        {
            base.reinit(target);
            _action.reinit(target);
            _loop = 0;
        }

        override public void update(GameObject target)
        {
        }

        /// <summary>
        /// This override applies neither Repeat's own modifiers nor delegateActionUpdated;
        /// delegateActionEnded fires only when the last loop completes.
        /// </summary>
        override public void process(GameObject target, float dTime, bool autoReinit)
        {
            if (canceled)
            {
                return;
            }

            if (!_inited)
            {
                if (autoReinit)
                {
                    reinit(target);
                }
                else
                {
                    return;
                }
            }

            if (!_completed)
            {
                _lastRealProgressedTime = _realProgressedTime;
                _lastModifiedProgressedTime = _modifiedProgressedTime;

                _realProgressedTime += dTime;
                // Time inside the current loop. With child duration 2, loop 1 and total 5.5, it is
                // 3.5; the while loop finishes loop 2 and leaves 1.5.
                float timeInLoop = (_realProgressedTime - _action.duration * _loop);
                while (timeInLoop >= _action.duration)
                {
                    _loop++;
                    timeInLoop -= _action.duration;
                    // Steps the child exactly to its end, so it runs its final update and ended
                    // delegate before restarting.
                    _action.process(target, _action.duration - _action.realProgressedTime, true);
                    if (_times != FOREVER && _loop >= _times)
                    {
                        _completed = true;
                        if (delegateActionEnded != null)
                            delegateActionEnded(this);
                        return;
                    }
                    else
                    {
                        // Restarting resets the child's clock, so the leftover timeInLoop is then
                        // measured from zero.
                        _action.reinit(target);
                    }
                }
                // Passes only the difference from the child's current real time, because process
                // adds dTime onto that time.
                _action.process(target, timeInLoop - _action.realProgressedTime, true);
            }
        }
    }
}

/*
 * Runs child actions one after another; its duration is the sum of theirs. On each step, update
 * forwards the modified deltaTime to the current child. When a child completes, the time it did
 * not need carries over to the next child within the same step. On the step where the Sequence
 * itself completes, every unfinished child is run to its end.
 */
using System;
using UnityEngine;

namespace GSAction
{
    public class Sequence : Action
    {
        Action[] _actions;
        int _iAction;

        public Sequence(params Action[] actions)
        {
            _actions = actions;

            _duration = 0;
            for (int i = 0; i < _actions.Length; i++)
            {
                _duration += _actions[i].duration;
            }
        }

        override public void reinit(GameObject target)
        {
            foreach (Action action in _actions)
            {
                // Every child is reinit at once, so each one captures its start state from the
                // target as it is now, not when its turn comes.
                action.reinit(target);
            }

            _iAction = 0;

            base.reinit(target);
        }

        override public void update(GameObject target)
        {
            if (_completed)
            {
                while (_iAction < _actions.Length)
                {
                    // Passing the full duration makes each remaining child clamp to its end state.
                    _actions[_iAction].process(target, _actions[_iAction].duration, true);
                    _iAction++;
                }
            }
            else
            {
                float dtime = deltaTime;
                while (_iAction < _actions.Length)
                {
                    // Measured before processing, so the leftover is dtime minus what the child
                    // still needed. For example, dtime 0.5 with a child needing 0.2 leaves 0.3 for
                    // the next child.
                    float childTimeLeft = _actions[_iAction].duration - _actions[_iAction].realProgressedTime;
                    _actions[_iAction].process(target, dtime, true);
                    if (_actions[_iAction].completed)
                    {
                        dtime -= childTimeLeft;
                        _iAction += 1;

                        if (_iAction > _actions.Length)
                        {
                            _completed = true;
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
    }
}

/*
 * Runs all child actions at the same time; its duration is the longest child's. Each step forwards
 * the same deltaTime to every child that has not completed, so shorter children finish early and
 * then stop receiving time. reinit resets every child.
 */
using System;
using UnityEngine;

namespace GSAction
{
    public class Spawn : Action
    {
        Action[] _actions;

        public Spawn(params Action[] actions)
        {
            _actions = actions;

            _duration = 0;
            for (int i = 0; i < _actions.Length; i++)
            {
                if (_duration < _actions[i].duration)
                {
                    _duration = _actions[i].duration;
                }
            }
        }

        override public void reinit(GameObject target)
        {
            base.reinit(target);
            foreach (Action action in _actions)
            {
                action.reinit(target);
            }
        }

        override public void update(GameObject target)
        {
            for (int i = 0; i < _actions.Length; i++)
            {
                if (!_actions[i].completed)
                {
                    // A completed child is skipped, so it is not stepped again after it finishes.
                    _actions[i].process(target, deltaTime, true);
                }
            }
        }
    }
}

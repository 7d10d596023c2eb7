/*
 * Turns caller callbacks into an action. The optional start callback runs in reinit, before the
 * base clocks are reset. The update callback runs on every process step and receives the action
 * itself, so it can read time01 or deltaTime.
 */
using System;
using UnityEngine;

namespace GSAction
{
    public class Delegate : Action
    {
        public delegate void ActionDelegate(Delegate action, GameObject target);

        ActionDelegate _actionStart;
        ActionDelegate _actionUpdate;

        public Delegate(float duration, ActionDelegate actionUpdate, ActionDelegate actionStart = null)
        {
            _duration = duration;
            _actionStart = actionStart;
            _actionUpdate = actionUpdate;
        }

        override public void reinit(GameObject target)
        {
            if (_actionStart != null)
            {
                // Runs on every reinit, including each loop restart when wrapped in a Repeat.
                _actionStart(this, target);
            }
            base.reinit(target);
        }

        override public void update(GameObject target)
        {
            if (_actionUpdate != null)
            {
                _actionUpdate(this, target);
            }
        }
    }
}

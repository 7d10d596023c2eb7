/*
 * Waits for a fixed duration while changing nothing, for example as the spacer before an action in
 * a Sequence.
 */
using System;
using UnityEngine;

namespace GSAction
{
    public class Delay : Action
    {
        float _delayed;

        public Delay(float duration)
        {
            _duration = duration;
        }

        override public void reinit(GameObject target)
        {
            // Cleared on each reinit, so a reused Delay counts from zero again.
            _delayed = 0;
            base.reinit(target);
        }

        override public void update(GameObject target)
        {
            _delayed += deltaTime;

            if (_delayed >= _duration)
            {
                _completed = true;
            }
        }
    }
}

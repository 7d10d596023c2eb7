/*
 * Defines a time-driven action that advances a clock by time steps the caller supplies, reshapes
 * that clock through an optional chain of easing functions, and passes the result to a subclass's
 * update. A driver calls reinit, or passes autoReinit, and then calls process each frame. process
 * adds up real time, clamps it at the duration, runs the modifiers in insertion order to get the
 * modified time, calls update, and then fires the updated and ended delegates. Subclasses read
 * time, time01, deltaTime and deltaTime01, all of which come from the modified time. Modifiers
 * supplies reusable easing curves, plus overloads that attach a curve to an action and return the
 * action for chaining.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GSAction
{
    /// The delegate for when the action updated or ended
    public delegate void DelegateActionUpdated(Action action);
    public delegate void DelegateActionEnded(Action action);

    /// <summary>
    /// Maps a progress ratio, normally 0 to 1, to a new ratio. process multiplies the result by the
    /// duration, so a result outside 0..1 moves the modified time outside 0..duration.
    /// </summary>
    public delegate float Modifier(float time01);

    /// <summary>
    /// Each curve has two overloads. The float one computes the curve. The Action one appends that
    /// curve's cached delegate to the action and returns the same action, so calls can be nested:
    /// sin1(onem(a)) applies onem first, then sin1.
    /// </summary>
    public static class Modifiers
    {
        /// <summary>
        /// One delegate instance is created per curve and shared by every action it is attached to.
        /// </summary>
        static Modifier onemModifier = new Modifier(onem);
        public static float onem(float time01)
        {
            // Reverses progress: 0.25 becomes 0.75, and at completion (1) the modified time
            // becomes 0.
            return 1 - time01;
        }
        public static Action onem(Action action)
        {
            action.addModifier(onemModifier);
            return action;
        }

        static Modifier moneModifier = new Modifier(mone);
        public static float mone(float time01)
        {
            // Yields values from -1 up to 0, so the modified time runs from minus the duration up
            // to zero.
            return time01 - 1;
        }
        public static Action mone(Action action)
        {
            action.addModifier(moneModifier);
            return action;
        }

        static Modifier sin1Modifier = new Modifier(sin1);
        public static float sin1(float time01)
        {
            // Quarter sine wave that rises from 0 to 1 and slows near the end; at 0.5 it gives
            // about 0.707.
            return Mathf.Sin(time01 * Mathf.PI * 0.5f);
        }
        public static Action sin1(Action action)
        {
            action.addModifier(sin1Modifier);
            return action;
        }

        static Modifier sin2Modifier = new Modifier(sin2);
        public static float sin2(float time01)
        {
            // Half sine wave that reaches 1 at the midpoint and returns to 0 at the end, so the
            // modified time finishes where it started.
            return Mathf.Sin(time01 * Mathf.PI);
        }
        public static Action sin2(Action action)
        {
            action.addModifier(sin2Modifier);
            return action;
        }

        static Modifier sin4Modifier = new Modifier(sin4);
        public static float sin4(float time01)
        {
            // Full sine wave: 1 at 0.25, -1 at 0.75 and 0 again at the end.
            return Mathf.Sin(time01 * Mathf.PI * 2);
        }
        public static Action sin4(Action action)
        {
            action.addModifier(sin4Modifier);
            return action;
        }

        static Modifier cos1Modifier = new Modifier(cos1);
        public static float cos1(float time01)
        {
            // Quarter cosine that falls from 1 to 0, so the modified time runs backwards from the
            // full duration.
            return Mathf.Cos(time01 * Mathf.PI * 0.5f);
        }
        public static Action cos1(Action action)
        {
            action.addModifier(cos1Modifier);
            return action;
        }

        static Modifier cos2Modifier = new Modifier(cos2);
        public static float cos2(float time01)
        {
            // Half cosine running from 1 to -1, passing 0 at the midpoint.
            return Mathf.Cos(time01 * Mathf.PI);
        }
        public static Action cos2(Action action)
        {
            action.addModifier(cos2Modifier);
            return action;
        }

        static Modifier cos4Modifier = new Modifier(cos4);
        public static float cos4(float time01)
        {
            // Full cosine: 1 at both ends and -1 at the midpoint.
            return Mathf.Cos(time01 * Mathf.PI * 2);
        }
        public static Action cos4(Action action)
        {
            action.addModifier(cos4Modifier);
            return action;
        }

        static Modifier expoutModifier = new Modifier(expout);
        public static float expout(float time01)
        {
            // Exponential ease-out, 1 - 2^(-10t); for example t = 0.5 gives 0.96875. The t >= 1
            // branch returns exactly 1, because the formula alone would give about 0.999.
            return time01 >= 1 ? 1 : -Mathf.Pow(2, -10 * time01 / 1) + 1;
        }
        public static Action expout(Action action)
        {
            action.addModifier(expoutModifier);
            return action;
        }
    }

    /// The base class of all the action
    public abstract class Action
    {
        /// <summary>
        /// Length in seconds. Subclass constructors set it, and the duration property exposes it
        /// read-only. Sequence, Spawn and Repeat read their children's durations once, in their own
        /// constructors.
        /// </summary>
        public float _duration;

        /// <summary>
        /// Unmodified accumulated time; process clamps it to _duration.
        /// </summary>
        protected float _realProgressedTime;
        /// <summary>
        /// Real time after the modifier chain, in seconds; it equals the real time when there are
        /// no modifiers.
        /// </summary>
        protected float _modifiedProgressedTime;

        /// <summary>
        /// Values from before the latest process step, kept so that deltaTime reports the change
        /// across a single step.
        /// </summary>
        protected float _lastRealProgressedTime;
        protected float _lastModifiedProgressedTime;

        /// <summary>
        /// Set on reaching the duration or by cancel; _inited is set only by reinit, and _canceled
        /// makes process return at once.
        /// </summary>
        protected bool _completed;
        protected bool _inited;
        protected bool _canceled;

        /// The delegate
        public DelegateActionUpdated delegateActionUpdated;
        /// <summary>
        /// Invoked after delegateActionUpdated on the step that completes the action, and also from
        /// cancel.
        /// </summary>
        public DelegateActionEnded delegateActionEnded;

        /// <summary>
        /// Applied in list order, each modifier taking the previous one's result; stays null until
        /// the first addModifier.
        /// </summary>
        public List<Modifier> modifiers;

        protected Action()
        {
        }

        /// read-only
        public bool inited
        {
            get
            {
                return _inited;
            }
        }

        /// read-only
        public bool canceled
        {
            get
            {
                return _canceled;
            }
        }

        /// cancel the action
        public void cancel()
        {
            // Setting _completed as well lets code that polls completed treat a canceled action as
            // finished.
            _canceled = true;
            _completed = true;
            if (delegateActionEnded != null)
                delegateActionEnded(this);
        }

        /// read-only
        public float duration
        {
            get
            {
                return _duration;
            }
        }

        /// read-only, in seconds
        public float realProgressedTime
        {
            get
            {
                return _realProgressedTime;
            }
        }

        /// read-only
        public bool completed
        {
            get
            {
                return _completed;
            }
        }

        /// Add a modifier for this action
        public void addModifier(Modifier modifier)
        {
            // The list is created on first use; adding the same modifier twice applies it twice.
            if (modifiers == null)
            {
                modifiers = new List<Modifier>();
            }
            modifiers.Add(modifier);
        }

        /// When the action is added to a object,
        /// the action will be reinit automaticlly.
        /// The implement can reinit the states like the following example
        /// 
        /// Example: 
        ///     override public void reinit(GameObject target)
        ///     {
        ///       base.reinit(target);
        ///       _start = getCurrentState(target);
        ///     }
        public virtual void reinit(GameObject target = null)
        {
            // Resetting every clock and flag lets the same instance run again from the start;
            // overriding subclasses call this and capture their own start state around it.
            _realProgressedTime = 0;
            _modifiedProgressedTime = 0;
            _lastRealProgressedTime = 0;
            _lastModifiedProgressedTime = 0;
            _completed = false;
            _inited = true;
            _canceled = false;
        }

        /// Update a action
        public virtual void process(GameObject target, float dTime, bool autoReinit = false)
        {
            // A canceled action ignores every step until reinit clears the flag.
            if (_canceled)
            {
                return;
            }

            // Without autoReinit, an action that was never reinit does nothing, so callers that
            // drive process themselves must call reinit first.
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
                // Snapshot taken before advancing, so that deltaTime and deltaTime01 measure only
                // this step.
                _lastRealProgressedTime = _realProgressedTime;
                _lastModifiedProgressedTime = _modifiedProgressedTime;

                _realProgressedTime += dTime;
                // An overshooting step is cut off here. With duration 1, time 0.9 and dTime 0.3,
                // real time becomes 1.0 rather than 1.2, and the action completes.
                if (_realProgressedTime >= _duration)
                {
                    _realProgressedTime = _duration;
                    _modifiedProgressedTime = _realProgressedTime;
                    if (modifiers != null)
                    {
                        foreach (Modifier modifier in modifiers)
                        {
                            // Each modifier gets the current ratio and its output is scaled back
                            // to seconds. For example, with duration 2, real time 0.5 and onem,
                            // the ratio 0.25 becomes 0.75, which gives 1.5 seconds.
                            _modifiedProgressedTime = modifier(_modifiedProgressedTime / _duration) * _duration;
                        }
                    }
                    // Completion is flagged before update, so a subclass can see it inside update;
                    // Sequence relies on this to finish its remaining children.
                    _completed = true;
                    update(target);
                }
                else
                {
                    _modifiedProgressedTime = _realProgressedTime;
                    if (modifiers != null)
                    {
                        foreach (Modifier modifier in modifiers)
                        {
                            _modifiedProgressedTime = modifier(_modifiedProgressedTime / _duration) * _duration;
                        }
                    }
                    update(target);
                }

                // The delegates run after update, so they observe the state that update has just
                // applied.
                if (delegateActionUpdated != null)
                    delegateActionUpdated(this);

                if (_completed && delegateActionEnded != null)
                    delegateActionEnded(this);
            }
        }

        /// implemnt must be call update in process()
        public abstract void update(GameObject target);

        /// read-only, in seconds
        /// <para>
        /// The time already passed after last call to process().
        /// The return value maybe negative
        /// </para>
        public float deltaTime
        {
            get
            {
                // With onem and duration 2, each step lowers the modified time, so this value
                // comes out negative.
                return _modifiedProgressedTime - _lastModifiedProgressedTime;
            }
        }

        /// read-only, in ratio to _duration
        /// <para>
        /// The time already passed after last call to process().
        /// The return value maybe negative
        /// </para>
        public float deltaTime01
        {
            get
            {
                // A zero duration reports 1 instead of dividing by zero.
                return (_duration == 0) ? 1 : (_modifiedProgressedTime - _lastModifiedProgressedTime) / _duration;
            }
        }

        /// read-only, in seconds
        /// <para>
        /// The time already passed
        /// </para>
        public float time
        {
            get
            {
                return _modifiedProgressedTime;
            }
        }

        /// read-only, in ratio to _duration
        /// <para>
        /// The time already passed
        /// </para>
        public float time01
        {
            get
            {
                // A zero duration reports full progress, so interpolating subclasses go straight
                // to their end value.
                return (_duration == 0) ? 1 : _modifiedProgressedTime / _duration;
            }
        }
    }
}

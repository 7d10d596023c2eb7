using GSAction;
using UnityEngine;

/// Extension methods to run and stop actions on a game object.
/// Running an action adds a GSActionComponent to the game object.
public static class GSActionHelper
{
    /// run the action
    public static GSActionComponent RunAction(this GameObject gobj, Action action)
    {
        if (gobj == null)
        {
            return null;
        }

        // Each call adds its own component, so one object can run several actions at once and
        // StopAction can find them by reference.
        GSActionComponent actions = gobj.AddComponent<GSActionComponent>();
        actions.action = action;

        // Reinit before the first process so a transform captures its start state before anything
        // moves.
        action.reinit(gobj);
        // A zero-time step runs one update at time 0 in the same frame; a zero-duration action
        // completes right here.
        action.process(gobj, 0, true);

        return actions;
    }

    /// run the action after delay seconds
    /// delay unit is seconds
    public static GSActionComponent RunActionDelay(this GameObject gobj, float delay, Action action)
    {
        // The delay is just the first step of a Sequence, so StopAction with the original action
        // will not match this wrapper.
        return gobj.RunAction(new Sequence(new Delay(delay), action));
    }

    /// remove the action
    public static bool StopAction(this GameObject gobj, Action action)
    {
        if (gobj == null)
        {
            return false;
        }

        bool removed = false;
        // Every component holding this same action instance is destroyed, so one shared action run
        // twice is removed from both.
        GSActionComponent[] components = gobj.GetComponents<GSActionComponent>();
        for (int i = 0; i < components.Length; i++)
        {
            if (components[i].action == action)
            {
                GSUtils.DestroyObject(components[i], false);
                removed = true;
            }
        }

        return removed;
    }

    /// remove all the action by type
    /// 
    /// Example: remove all actions of type Position
    /// gameObject.StopActions<Position>();
    public static void StopActions<T>(this GameObject gobj)
    {
        if (gobj == null)
        {
            return;
        }

        GSActionComponent[] components = gobj.GetComponents<GSActionComponent>();
        for (int i = 0; i < components.Length; i++)
        {
            // Matches the exact runtime type only; subclasses of T and actions wrapped in
            // Sequence, Spawn or Repeat are not matched.
            if (components[i].action.GetType() == typeof(T))
            {
                GSUtils.DestroyObject(components[i], false);
            }
        }
    }

    /// remove all the action
    public static void StopAllActions(this GameObject gobj)
    {
        if (gobj == null)
        {
            return;
        }

        GSActionComponent[] components = gobj.GetComponents<GSActionComponent>();
        for (int i = 0; i < components.Length; i++)
        {
            GSUtils.DestroyObject(components[i], false);
        }
    }
}

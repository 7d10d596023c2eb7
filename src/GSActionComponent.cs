using UnityEngine;
using GSAction;

/// The component manages the action
public class GSActionComponent : MonoBehaviour
{
    public Action action;

    /// <summary>
    /// Advances the action by the frame time and removes this component once the action reports
    /// completion.
    /// </summary>
    void Update()
    {
        action.process(gameObject, Time.deltaTime, true);
        if (action.completed)
        {
            GSUtils.DestroyObject(this, false);
        }
    }

    /// <summary>
    /// Cancel the action
    /// </summary>
    public void cancelAction()
    {
        // Cancel first so the ended delegate fires before the component goes away.
        action.cancel();
        GSUtils.DestroyObject(this, false);
    }
}

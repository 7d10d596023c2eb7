/*
 * Shows or hides its GameObject through setActive and lays out its children again when it becomes
 * visible.
 */
using System;
using UnityEngine;

public class RetryCtrl : MonoBehaviour
{
    [NonSerialized]
    public String event_placement;

    [SerializeField]
    public GSLayoutV2 layout;
    [SerializeField]
    public TextButton tbtn;


    /// <summary>
    /// Only a change from hidden to shown lays out children and logs "emptyScreen_shown", and the
    /// log needs event_placement set. A call with the current state does nothing.
    /// </summary>
    public void setActive(bool active)
    {
        if (active && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);

            layout.layoutChilds();

            if (event_placement != null)
            {
                TALNOZOEvent.create("emptyScreen_shown").
                    param<String>("placement", event_placement).
                    log();
            }
        }
        else if (active != gameObject.activeSelf)
        {
            gameObject.SetActive(active);
        }
    }
}

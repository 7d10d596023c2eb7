// Stand-in for UnityEngine's Animator (Unity does not run here): no clips are played; Play(state)
// leaves the popup as the clip ends. The uGUI popup clips ("show_popup", "fade_in_out_popup",
// "hide_popup", "fade_out_popup") switch the animated popup, the animator's first child, on or off.
// The settings popups' "stuff<depth>" / "hide_stuff<depth>" clips only slide the popup, whose root
// GSPopupManager switches itself, so they change nothing here.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public void Play(string stateName)
        {
            if (!enabled || !gameObject.activeInHierarchy) return; // an inactive animator plays nothing
            if (!stateName.EndsWith("_popup") || transform.childCount == 0) return;
            bool hide = stateName.StartsWith("hide") || stateName.StartsWith("fade_out");
            transform.GetChild(0).gameObject.SetActive(!hide);
        }
    }
}

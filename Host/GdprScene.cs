// The GDPR splash scene, 0_Gdpr (the program's first scene): the consent screens for phone and tablet under a
// canvas, their controller, and the ads manager kept for the whole run.
using Gdpr;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class GdprScene
    {
        public static void Build()
        {
            Kit.Camera();
            var ads = Kit.Obj("AdsManagerSingleton", null, typeof(CalroRex.Gdpr.GdprController));
            Kit.Set(ads.AddComponent<AdsManagerSingleton>(), "_gdprController", ads.GetComponent<CalroRex.Gdpr.GdprController>());
            Kit.Obj("GdprEvents", null, typeof(GdprEvents));
            var canvas = Kit.Canvas("Canvas").transform;
            var controller = Kit.Obj("GdprScreenController", canvas).AddComponent<GdprScreenController>();
            Kit.Set(controller, "_gdprPhone", Screen(canvas, "gdpr_phone"),
                "_gdprTablet", Screen(canvas, "gdpr_tablet"),
                "_gdprTabletLandscape", Screen(canvas, "gdpr_tablet_landscape"));
        }

        /// A consent screen: the page (title, message, accept, more info) under the splash icon.
        static GdprScreen Screen(Transform canvas, string name)
        {
            var rt = Kit.Rect(canvas, name, 0, 0);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            var screen = rt.gameObject.AddComponent<GdprScreen>();
            Kit.Set(Kit.UText(rt, "title", "", 900, 120, 0, 700).gameObject.AddComponent<LocalizeTextComp>(), "_localizationKey", "gdpr_title_page1");
            Kit.Set(Kit.UText(rt, "message", "", 900, 600, 0, 200).gameObject.AddComponent<LocalizeTextComp>(), "_localizationKey", "gdpr_text_page1");
            Kit.UButton(rt, "accept", "OK", 700, 140, 0, -500).onClick.AddListener(screen.OnAcceptButtonClick);
            Kit.UButton(rt, "more info", "", 700, 100, 0, -700).onClick.AddListener(() => screen.OnLinkClick("popup_1"));
            var icon = Kit.Rect(rt, "icon", 400, 400);
            icon.gameObject.AddComponent<Image>().raycastTarget = false;
            Kit.Set(screen, "_icon", icon);
            return screen;
        }
    }
}

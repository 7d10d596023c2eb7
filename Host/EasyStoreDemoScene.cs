// The store SDK's sample screen, EasyStoreDemo: the demo object with its status and log texts and its
// buttons under a canvas; its config is the SDK's Resources/Configs/IAPs.json (copied beside the program).
using System;
using System.IO;
using CalroRex.EasyStore.Demo;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds the store demo scene by registering the product config, then creating the camera,
        /// the canvas and the EasyStoreDemo object, and filling the demo's fields with its texts
        /// and buttons.
        /// </summary>
        public static void EasyStoreDemo()
        {
            // Registers a builder for the "Configs/IAPs" resource path; the JSON file is read only
            // when that builder runs.
            Engine.ResourceBuilders["Configs/IAPs"] = () =>
                new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configs", "IAPs.json")));
            // A plain Camera tagged MainCamera, without the tk2dCamera that Kit.Camera adds.
            Kit.Obj("Main Camera", null, typeof(Camera)).tag = "MainCamera";
            var canvas = Kit.Canvas("Canvas").transform;
            var demo = Kit.Obj("EasyStoreDemo").AddComponent<EasyStoreDemo>();
            // The status text is 260 px tall centred at y 780, so it spans 650 to 910, above the
            // top button's edge at 600.
            demo.StatusText = Kit.UText(canvas, "StatusText", "", 1000, 260, 0, 780);
            // Each 700x120 button sits 140 px below the last (540, 400, down to -300), leaving a
            // 20 px gap between buttons.
            demo.LoadProducts = Kit.UButton(canvas, "LoadProducts", "Load Products", 700, 120, 0, 540);
            demo.ConsumButton = Kit.UButton(canvas, "ConsumButton", "Buy Consumable", 700, 120, 0, 400);
            demo.NonConsumButton = Kit.UButton(canvas, "NonConsumButton", "Buy Non-Consumable", 700, 120, 0, 260);
            demo.SubscrButton = Kit.UButton(canvas, "SubscrButton", "Buy Subscription", 700, 120, 0, 120);
            demo.RestoreButton = Kit.UButton(canvas, "RestoreButton", "Restore", 700, 120, 0, -20);
            demo.OpenPurchaseScreenButton = Kit.UButton(canvas, "OpenPurchaseScreenButton", "Open Purchase Screen", 700, 120, 0, -160);
            demo.ClearButton = Kit.UButton(canvas, "ClearButton", "Clear Log", 700, 120, 0, -300);
            // The log text is 540 px tall centred at y -650, so it spans -920 to -380, just below
            // the last button's bottom edge at -360.
            demo.LogText = Kit.UText(canvas, "LogText", "", 1000, 540, 0, -650);
        }
    }
}

// The loader scene, 1_Load: a camera and the GSSceneLoader that loads the scene asked for, with its progress
// bar and the "loading" section shown when loading takes a while.
using UnityEngine;

namespace Host
{
    public static class LoadScene
    {
        public static void Build()
        {
            Kit.Camera();
            var loader = Kit.Add<GSSceneLoader>("GSSceneLoader");
            var bar = Kit.Add<tk2dClippedSprite>("progress", loader.transform, 0, -3);
            bar.SetSprite(Kit.Sprites, 0);
            bar.scale = new Vector3(6, 0.2f, 1);
            var section = Kit.Off("section", loader.transform);
            Kit.Text(section.transform, "loading", "Loading...");
            Kit.Set(loader, "_clippedProgressSprite", bar, "_sectionRoot", section);
        }
    }
}

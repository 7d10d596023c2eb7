// The scenes the host can build, by name, and what the screen shows.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        public static readonly Dictionary<string, Action> All = new Dictionary<string, Action>();
    }

    public static class Screens
    {
        public static bool TapNamed(string name)
        {
            return false;
        }

        public static string Describe()
        {
            var sb = new StringBuilder();
            sb.AppendLine("scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            return sb.ToString();
        }
    }
}
